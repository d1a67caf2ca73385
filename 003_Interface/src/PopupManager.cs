using UnityEngine;
using UnityEngine.UI;
using GILES;

/// <summary>
/// Message popup of the desktop UI. Title and text may be translation keys or plain text.
/// </summary>
public class PopupManager : pb_MonoBehaviourSingleton<PopupManager>
{
    public Text titleUi;
    public Text textUi;
    public GameObject popupWindow;

    public void ShowPopup(string title, string text)
    {
        // Without a Localization_SOURCE the texts are shown as given.
        titleUi.text = Macro.T(title) ?? title;
        textUi.text = Macro.T(text) ?? text;
        popupWindow.SetActive(true);
    }
}
