// Stand-in for Unity UI Extensions (UnityEngine.UI.Extensions): UILineRenderer holds its points and thickness; nothing is drawn.
namespace UnityEngine.UI.Extensions
{
    public class UILineRenderer : MaskableGraphic
    {
        public Vector2[] Points = new Vector2[2];
        public float LineThickness = 2f;
    }
}
