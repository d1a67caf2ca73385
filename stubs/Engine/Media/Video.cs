// Stand-in for the Unity engine: UnityEngine.Video's VideoPlayer and VideoClip as plain data holders (nothing is decoded or shown).
namespace UnityEngine.Video
{
    public enum VideoRenderMode
    {
        RenderTexture = 2
    }

    public sealed class VideoClip : Object
    {
    }

    public sealed class VideoPlayer : Behaviour
    {
        public string url;
        public VideoClip clip;
        public bool isLooping;
        public bool playOnAwake = true;
        public VideoRenderMode renderMode;
        public RenderTexture targetTexture;
    }
}
