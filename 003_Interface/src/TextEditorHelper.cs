/*
 * Toggles bold, italic and underline rich-text tags around the selection of a TextMesh Pro input
 * field, and copies colors from two color pickers onto the field and its swatches. Each style
 * button reads the selection as string indices and widens it to take in a matching tag just
 * outside it. It then removes a tag pair, merges spans or wraps the selection in a new pair, and
 * finally collapses the selection. The three style methods repeat the same steps and differ only
 * in the tag letter.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TextEditorHelper : MonoBehaviour
{
    /// <summary>
    /// Field whose text carries the rich-text tags; its selection is read through the string
    /// positions rather than the caret positions.
    /// </summary>
    public TMP_InputField inField;
    /// <summary>
    /// TextColor and TextColorBGHelper both receive the text color in SetTextColor; BackgroundColor
    /// receives the background color in SetBGColor.
    /// </summary>
    public Image TextColor;
    public Image TextColorBGHelper;
    public Image BackgroundColor;
    /// <summary>
    /// colorPicker supplies the text color and colorPickerBG the background color.
    /// </summary>
    public ColorPicker colorPicker, colorPickerBG;

    // Use this for initialization
    void Start()
    {

    }
    /// <summary>
    /// Toggles &lt;b&gt; tags around the selection. Example: in "&lt;b&gt;abc&lt;/b&gt;def",
    /// selecting "abc" (3 to 6) widens to 0 to 10 because both tags sit just outside, the pair is
    /// stripped and the text becomes "abcdef". In "abcdef", selecting "cd" (2 to 4) finds no tags
    /// and gives "ab&lt;b&gt;cd&lt;/b&gt;ef".
    /// </summary>
    public void BUTTON_Bold()
    {
        int a = inField.selectionStringAnchorPosition;
        int b = inField.stringPosition;
        // The anchor lies after the focus when selecting backwards, so the two are ordered into
        // start and end.
        int selectionstart = a < b ? a : b;
        int selectionend = a > b ? a : b;

        // An empty selection leaves the text untouched.
        if (selectionstart == selectionend)
            return;

        string txt = inField.text;


        string selection = inField.text;
        try
        {
            // Takes the characters from start up to end; String.Remove(int) throws when end equals
            // the text length, so the catch takes everything from start onward instead.
            selection = selection.Remove(selectionend).Remove(0, selectionstart);
        }
        catch (System.ArgumentOutOfRangeException)
        {
            selection = selection.Remove(0, selectionstart);
        }

        bool contOpen = selection.Contains("<b>");
        bool contClose = selection.Contains("</b>");

        if (!contOpen)
        {
            try
            {
                // Looks three characters before the start for an opening tag; when start is below
                // 3 the negative index throws and contOpen stays false. On a match, start moves
                // back over the tag.
                contOpen = txt.Remove(selectionend).Remove(0, selectionstart - 3).Contains("<b>");
                if (contOpen)
                    selectionstart -= 3;
            }
            catch (System.Exception){}
        }
        if (!contClose)
        {
            try
            {
                // Looks four characters past the end for a closing tag, using the start as
                // possibly moved above; if end plus 4 reaches the text length, Remove throws and
                // contClose stays false.
                contClose = txt.Remove(selectionend + 4).Remove(0, selectionstart).Contains("</b>");
                if (contClose)
                    selectionend += 4;
            }
            catch (System.Exception){}
        }

        try
        {
            // Re-reads the selection with the widened bounds, so the tag tests below see any tags
            // just taken in.
            selection = txt.Remove(selectionend).Remove(0, selectionstart);
        }
        catch (System.ArgumentOutOfRangeException)
        {
            selection = txt.Remove(0, selectionstart);
        }

        // A full pair in order inside the selection is removed, which unbolds that span. A
        // selection from inside one bold span into the next loses the tags between them, which
        // joins the two spans.
        if (contOpen && contClose && (selection.IndexOf("<b>") < selection.IndexOf("</b>") || selection.LastIndexOf("<b>") > selection.LastIndexOf("</b>")))
        {
            //inside another - closing pair
            selection = selection.Replace("<b>", "").Replace("</b>", "");
            // Splices the stripped selection between the untouched text before start and after
            // end.
            inField.text = txt.Remove(selectionstart) + selection + txt.Remove(0, selectionend);
        }

        // Drops the opening tags inside the selection and the first closing tag after it, which
        // unbolds everything from the selection up to where that span ended.
        if (contOpen && !contClose)
        {
            //open at start - closing after selection
            inField.text = txt.Remove(selectionstart) + selection.Replace("<b>", "") + txt.Remove(0, selectionend).Remove(txt.Remove(0, selectionend).IndexOf("</b>"), 4);
        }
        // Drops the closing tags inside the selection and the last opening tag before its end,
        // which unbolds the span from that opening tag through the selection.
        if (contClose && !contOpen)
        {
            //open before selection - closing at end
            inField.text = txt.Remove(selectionstart).Remove(txt.Remove(selectionend).LastIndexOf("<b>"), 3) + selection.Replace("</b>", "") + txt.Remove(0, selectionend);
        }

        // The closing tag is inserted first, so inserting at the lower start index does not shift
        // the end index.
        if (!contClose && !contOpen)
        {
            //open + close
            inField.text = inField.text.Insert(selectionend, "</b>").Insert(selectionstart, "<b>");
        }

        // Sets the string and caret selection positions to 0 after the text has changed,
        // collapsing the selection.
        inField.selectionStringFocusPosition = 0;
        inField.selectionAnchorPosition = 0;
        inField.selectionFocusPosition = 0;
        inField.selectionStringAnchorPosition = 0;
    }
    /// <summary>
    /// Same steps as BUTTON_Bold with &lt;i&gt; and &lt;/i&gt;; the three-character look-back and
    /// four-character look-ahead match those tag lengths.
    /// </summary>
    public void BUTTON_Italic()
    {
        int a = inField.selectionStringAnchorPosition;
        int b = inField.stringPosition;
        int selectionstart = a < b ? a : b;
        int selectionend = a > b ? a : b;

        if (selectionstart == selectionend)
            return;

        string txt = inField.text;


        string selection = inField.text;
        try
        {
            selection = selection.Remove(selectionend).Remove(0, selectionstart);
        }
        catch (System.ArgumentOutOfRangeException)
        {
            selection = selection.Remove(0, selectionstart);
        }

        bool contOpen = selection.Contains("<i>");
        bool contClose = selection.Contains("</i>");

        if (!contOpen)
        {
            try
            {
                contOpen = txt.Remove(selectionend).Remove(0, selectionstart - 3).Contains("<i>");
                if (contOpen)
                    selectionstart -= 3;
            }
            catch (System.Exception){}
        }
        if (!contClose)
        {
            try
            {
                contClose = txt.Remove(selectionend + 4).Remove(0, selectionstart).Contains("</i>");
                if (contClose)
                    selectionend += 4;
            }
            catch (System.Exception){}
        }

        try
        {
            selection = txt.Remove(selectionend).Remove(0, selectionstart);
        }
        catch (System.ArgumentOutOfRangeException)
        {
            selection = txt.Remove(0, selectionstart);
        }

        // When both tags are present but neither order test holds, no branch below changes the
        // text.
        if (contOpen && contClose && (selection.IndexOf("<i>") < selection.IndexOf("</i>") || selection.LastIndexOf("<i>") > selection.LastIndexOf("</i>")))
        {
            //inside another - closing pair
            selection = selection.Replace("<i>", "").Replace("</i>", "");
            inField.text = txt.Remove(selectionstart) + selection + txt.Remove(0, selectionend);
        }

        if (contOpen && !contClose)
        {
            //open at start - closing after selection
            inField.text = txt.Remove(selectionstart) + selection.Replace("<i>", "") + txt.Remove(0, selectionend).Remove(txt.Remove(0, selectionend).IndexOf("</i>"), 4);
        }
        if (contClose && !contOpen)
        {
            //open before selection - closing at end
            inField.text = txt.Remove(selectionstart).Remove(txt.Remove(selectionend).LastIndexOf("<i>"), 3) + selection.Replace("</i>", "") + txt.Remove(0, selectionend);
        }

        if (!contClose && !contOpen)
        {
            //open + close
            inField.text = inField.text.Insert(selectionend, "</i>").Insert(selectionstart, "<i>");
        }

        inField.selectionStringFocusPosition = 0;
        inField.selectionAnchorPosition = 0;
        inField.selectionFocusPosition = 0;
        inField.selectionStringAnchorPosition = 0;
    }
    /// <summary>
    /// Same steps as BUTTON_Bold with &lt;u&gt; and &lt;/u&gt;.
    /// </summary>
    public void BUTTON_Underline()
    {
        int a = inField.selectionStringAnchorPosition;
        int b = inField.stringPosition;
        int selectionstart = a < b ? a : b;
        int selectionend = a > b ? a : b;

        if (selectionstart == selectionend)
            return;

        string txt = inField.text;


        string selection = inField.text;
        try
        {
            selection = selection.Remove(selectionend).Remove(0, selectionstart);
        }
        catch (System.ArgumentOutOfRangeException)
        {
            selection = selection.Remove(0, selectionstart);
        }

        bool contOpen = selection.Contains("<u>");
        bool contClose = selection.Contains("</u>");

        if (!contOpen)
        {
            try
            {
                contOpen = txt.Remove(selectionend).Remove(0, selectionstart - 3).Contains("<u>");
                if (contOpen)
                    selectionstart -= 3;
            }
            catch (System.Exception){}
        }
        if (!contClose)
        {
            try
            {
                contClose = txt.Remove(selectionend + 4).Remove(0, selectionstart).Contains("</u>");
                if (contClose)
                    selectionend += 4;
            }
            catch (System.Exception){}
        }

        try
        {
            selection = txt.Remove(selectionend).Remove(0, selectionstart);
        }
        catch (System.ArgumentOutOfRangeException)
        {
            selection = txt.Remove(0, selectionstart);
        }

        if (contOpen && contClose && (selection.IndexOf("<u>") < selection.IndexOf("</u>") || selection.LastIndexOf("<u>") > selection.LastIndexOf("</u>")))
        {
            //inside another - closing pair
            selection = selection.Replace("<u>", "").Replace("</u>", "");
            inField.text = txt.Remove(selectionstart) + selection + txt.Remove(0, selectionend);
        }

        if (contOpen && !contClose)
        {
            //open at start - closing after selection
            inField.text = txt.Remove(selectionstart) + selection.Replace("<u>", "") + txt.Remove(0, selectionend).Remove(txt.Remove(0, selectionend).IndexOf("</u>"), 4);
        }
        if (contClose && !contOpen)
        {
            //open before selection - closing at end
            inField.text = txt.Remove(selectionstart).Remove(txt.Remove(selectionend).LastIndexOf("<u>"), 3) + selection.Replace("</u>", "") + txt.Remove(0, selectionend);
        }

        if (!contClose && !contOpen)
        {
            //open + close
            inField.text = inField.text.Insert(selectionend, "</u>").Insert(selectionstart, "<u>");
        }

        inField.selectionStringFocusPosition = 0;
        inField.selectionAnchorPosition = 0;
        inField.selectionFocusPosition = 0;
        inField.selectionStringAnchorPosition = 0;
    }
    /// <summary>
    /// Applies the text picker's current color to the field's text component and to both text-color
    /// swatches.
    /// </summary>
    public void SetTextColor()
    {
        inField.textComponent.color = colorPicker.CurrentColor;
        TextColor.color = colorPicker.CurrentColor;
        TextColorBGHelper.color = colorPicker.CurrentColor;
    }
    /// <summary>
    /// Colors the Image on the input field's own GameObject and the background swatch with the
    /// background picker's color.
    /// </summary>
    public void SetBGColor()
    {
        inField.gameObject.GetComponent<Image>().color = colorPickerBG.CurrentColor;
        BackgroundColor.color = colorPickerBG.CurrentColor;
    }
}
