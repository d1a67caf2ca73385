// Stand-in for the Unity engine: UnityEngine.Rendering's BlendMode values that materials are given.
namespace UnityEngine.Rendering
{
    public enum BlendMode
    {
        SrcAlpha = 5,
        OneMinusSrcAlpha = 10
    }
}
