using System.Diagnostics;
using System.IO;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// Uses the UnityTTSHelper executable from the streaming assets
/// to speak a text or list the installed languages.
/// </summary>
public class VoiceTTS : MonoBehaviour
{
    /// <summary>
    /// Cache filled by InstalledLanguages; once set it is never refreshed.
    /// </summary>
    static string[] languages;
    /// <summary>
    /// Starts the helper process once with elevated rights
    /// </summary>
    public static void Initialize()
    {
        ProcessStartInfo pinfo = new ProcessStartInfo();
        pinfo.FileName = Path.Combine(UnityEngine.Application.streamingAssetsPath, "UnityTTSHelper.exe");
        pinfo.Arguments = "-L";
        pinfo.CreateNoWindow = true;
        // The runas verb asks Windows for elevation; the process is not waited on or read.
        pinfo.Verb = "runas";
        Process.Start(pinfo)?.Dispose();
    }

    public static void Speak(string text, string language= "hu-HU")
    {
        ProcessStartInfo pinfo = new ProcessStartInfo();
        pinfo.FileName = Path.Combine(UnityEngine.Application.streamingAssetsPath, "UnityTTSHelper.exe");
        // Text and language are each wrapped in quotes so spaces stay in one argument.
        pinfo.Arguments = "-l " + QuoteArgument(language) + " " + QuoteArgument(text);
        pinfo.CreateNoWindow = true;
        Process.Start(pinfo)?.Dispose();
    }

    static string QuoteArgument(string value)
    {
        // Backslashes and quotes are removed rather than escaped, so they cannot end the quoted
        // argument early; a null becomes an empty quoted argument.
        return "\"" + (value ?? "").Replace("\\", "").Replace("\"", "") + "\"";
    }

    /// <summary>
    /// returns a string array of all the installed languages
    /// </summary>
    /// <returns>returns all the available languages (you can choose one of the actives with handle parsing)</returns>
    public static string[] InstalledLanguages()
    {
        if (languages != null) 
            return languages;

        ProcessStartInfo pinfo = new ProcessStartInfo();
        pinfo.FileName = Path.Combine(UnityEngine.Application.streamingAssetsPath, "UnityTTSHelper.exe");
        pinfo.Arguments = "-L";
        pinfo.CreateNoWindow = true;
        pinfo.RedirectStandardOutput = true;
        pinfo.RedirectStandardError = true;
        // UseShellExecute must be false for output redirection to work.
        pinfo.UseShellExecute = false;

        Process p = Process.Start(pinfo);
        // Waits at most 2.5 seconds, then ends the process and reads whatever it has written.
        if (!p.WaitForExit(2500))
        {
            p.Kill();
        }
        string output = p.StandardOutput.ReadToEnd();
        string error = p.StandardError.ReadToEnd();
        p.Dispose();
        if(!string.IsNullOrEmpty(error))
            Debug.LogError(error);

        //example "hu-HU; en-US; en-GB;"
        if (string.IsNullOrEmpty(output))
            return new string[0];

        if (output.Contains(";"))
        {
            // Empty entries, such as after a trailing ';' as in the example, and spaces are dropped.
            languages = output.Split(new[] { ';', ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
            return languages;
        }
        else
        {
            languages = new string[] { output };
            return languages;
        }

    }
}
