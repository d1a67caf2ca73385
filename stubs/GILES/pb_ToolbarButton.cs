// Stand-in for the GILES level editor: the toolbar button base (tooltip text, the button's Selectable).
using UnityEngine;
using UnityEngine.UI;

namespace GILES
{
    public class pb_ToolbarButton : MonoBehaviour
    {
        public virtual string tooltip { get { return ""; } }

        protected Selectable selectable { get { return GetComponent<Selectable>(); } }
    }
}
