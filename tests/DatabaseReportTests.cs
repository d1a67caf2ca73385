using System.Diagnostics;
using System.Runtime.Serialization.Formatters.Binary;
using Xunit;

public class DatabaseReportTests
{
    static string RunReport(params string[] args)
    {
        var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardInput = true };
        psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ConsoleApp1.dll"));
        foreach (var a in args) psi.ArgumentList.Add(a);
        psi.Environment["HOME"] = Directory.CreateTempSubdirectory().FullName;
        using var p = Process.Start(psi);
        p.StandardInput.Close();
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return output;
    }

    [Fact]
    public void NoArgumentAndNoDatabasePrintsWhereItLooked()
    {
        string output = RunReport();
        Assert.Contains("database file not found", output);
        Assert.Contains("Database.bin", output);
    }
}
