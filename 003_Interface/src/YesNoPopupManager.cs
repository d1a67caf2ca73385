/*
 * Yes/no dialog singleton: ShowPopup sets the translated texts and opens the window, and
 * InvokeOnYes and InvokeOnNo attach callbacks to the buttons. Whichever wired button is clicked
 * runs its callback, removes both listeners, clears both callbacks and hides the window, so the
 * next popup needs fresh InvokeOnYes or InvokeOnNo calls.
 */
using UnityEngine;
using UnityEngine.UI;
using GILES;

public class YesNoPopupManager : pb_MonoBehaviourSingleton<YesNoPopupManager> {
    [SerializeField] Text titleUi;
    [SerializeField] Text textUi;
    [SerializeField] Button yesButton;
    [SerializeField] Button noButton;

    [SerializeField] GameObject popupWindow;

    System.Action onYes;
    System.Action onNo;

    /// <summary>
    /// shows the popup with the translated title and text
    /// </summary>
    /// <param name="title">title to translate and show</param>
    /// <param name="text">text to translate and show</param>
    public void ShowPopup(string title, string text)
    {
        titleUi.text = Macro.T(title);
        textUi.text = Macro.T(text);
        popupWindow.SetActive(true);
    }

    public void InvokeOnYes(System.Action action)
    {
        onYes = action;
        
        // Without this call the yes button does nothing for the current popup.
        yesButton.onClick.AddListener(invokerYes);
    }

    void invokerYes()
    {
        // The callback runs before the listeners are removed and the window is hidden.
        onYes();
        //remove all
        yesButton.onClick.RemoveListener(invokerYes);
        noButton.onClick.RemoveListener(invokerNo);
        onYes = null;
        onNo = null;
        popupWindow.SetActive(false);
    }

    public void InvokeOnNo(System.Action action)
    {
        onNo = action;
        
        noButton.onClick.AddListener(invokerNo);
    }

    void invokerNo()
    {
        onNo();
        //remove all
        noButton.onClick.RemoveListener(invokerNo);
        yesButton.onClick.RemoveListener(invokerYes);
        onYes = null;
        onNo = null;
        popupWindow.SetActive(false);
    }

}
