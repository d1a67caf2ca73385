/*
 * Runs the built Example.dll as a child process whose persistent data folder comes from an
 * environment variable, and checks what it prints. With no arguments it stops at the licence
 * window. A licence file passed as an argument is refused with a popup, and it is not copied into
 * the data folder.
 */
using System.Diagnostics;
using Xunit;

public class StartTests
{
    static string Start(string dataFolder, params string[] args)
    {
        var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
        psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Example.dll"));
        foreach (var a in args) psi.ArgumentList.Add(a);
        psi.Environment["UNITY_PERSISTENT_DATA_PATH"] = dataFolder;
        // ReadToEnd comes before WaitForExit and returns only once the process closes its output,
        // so the whole printed log comes back as one string.
        using var p = Process.Start(psi);
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return output;
    }

    [Fact]
    public void StartStopsAtTheLicenceWindow()
    {
        string data = Directory.CreateTempSubdirectory().FullName;
        Assert.Contains("Licence window shown: True, login window shown: False", Start(data));
    }

    [Fact]
    public void LoadedLicenceFileIsRefusedAndTheWindowStays()
    {
        string data = Directory.CreateTempSubdirectory().FullName;
        string licence = Path.Combine(Directory.CreateTempSubdirectory().FullName, "License.bin");
        File.WriteAllBytes(licence, new byte[] { 1, 2, 3, 4 });

        string output = Start(data, licence);

        Assert.Contains("Popup: Invalid License:", output);
        // EndsWith shows that the refusal popup comes first and the app still stops at the licence
        // window afterwards.
        Assert.EndsWith("Licence window shown: True, login window shown: False", output.Trim());
        Assert.False(File.Exists(Path.Combine(data, "License.bin")));
    }
}
