using System.Reflection;
using Xunit;

public class VoiceTtsTests : EngineTest
{
    static readonly FieldInfo Cache = typeof(VoiceTTS).GetField("languages", BindingFlags.NonPublic | BindingFlags.Static);

    [Fact]
    public void LanguageListHoldsOnlyTheLanguageCodes()
    {
        // Stands in for the Windows-only helper, listing its voices as in the example "hu-HU; en-US; en-GB;".
        string helper = Path.Combine(StreamingPath, "UnityTTSHelper.exe");
        File.WriteAllText(helper, "#!/bin/sh\nprintf 'hu-HU; en-US; en-GB;'\n");
        File.SetUnixFileMode(helper, (UnixFileMode)0x1C0);
        Cache.SetValue(null, null);
        try
        {
            Assert.Equal(new[] { "hu-HU", "en-US", "en-GB" }, VoiceTTS.InstalledLanguages());
        }
        finally { Cache.SetValue(null, null); }
    }
}
