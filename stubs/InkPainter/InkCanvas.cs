// Stand-in for InkPainter (Es.InkPainter): the paintable-surface component, added to loaded models; nothing paints here.
namespace Es.InkPainter
{
    public class InkCanvas : UnityEngine.MonoBehaviour { }
}
