// Stand-in for SFB (StandaloneFileBrowser): 003 only names the namespace in a using, so it holds one empty type.
namespace SFB
{
    public static class StandaloneFileBrowser { }
}
