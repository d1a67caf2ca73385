// Stand-in for the Unity engine: UnityEngine.XR's XRSettings, the headset switch as plain state that a run or a test sets.
namespace UnityEngine.XR
{
    public static class XRSettings
    {
        public static bool enabled { get; set; }
    }
}
