// Stand-in for TextMesh Pro (TMPro): text components that hold their string, and the input field with its selection indices.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        public string text = "";
    }

    [RequireComponent(typeof(MeshRenderer))]
    public class TextMeshPro : TMP_Text
    {
        public bool autoSizeTextContainer;
        public bool extraPadding;
    }

    public class TMP_InputField : Selectable
    {
        [SerializeField] string m_Text = "";
        public TMP_Text textComponent;
        int m_AnchorPos, m_FocusPos, m_StringAnchorPos, m_StringFocusPos;

        // Setting the text shows it in the text component.
        public string text
        {
            get { return m_Text; }
            set
            {
                m_Text = value ?? "";
                if (textComponent != null) textComponent.text = m_Text;
            }
        }

        int Clamp(int i) { return Mathf.Clamp(i, 0, m_Text.Length); }

        public int selectionAnchorPosition { get { return m_AnchorPos; } set { m_AnchorPos = Clamp(value); } }
        public int selectionFocusPosition { get { return m_FocusPos; } set { m_FocusPos = Clamp(value); } }
        public int selectionStringAnchorPosition { get { return m_StringAnchorPos; } set { m_StringAnchorPos = Clamp(value); } }
        public int selectionStringFocusPosition { get { return m_StringFocusPos; } set { m_StringFocusPos = Clamp(value); } }

        // The caret's index in the string (the focus end of the selection); setting it collapses the selection there.
        public int stringPosition
        {
            get { return m_StringFocusPos; }
            set { selectionStringAnchorPosition = selectionStringFocusPosition = value; }
        }
    }
}
