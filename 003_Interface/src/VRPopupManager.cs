using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using GILES;

/// <summary>
/// Simple popup window with a text that can hide itself after a delay
/// </summary>
public class VRPopupManager : pb_MonoBehaviourSingleton<VRPopupManager> {
    [SerializeField] GameObject popupWindow;
    [SerializeField] Text popupText;

    public void ShowPopup()
    {
        popupWindow.SetActive(true);
    }

    public void HideAfter(float seconds)
    {
        // Each call starts its own coroutine, so several calls hide the popup several times and a
        // later ShowPopup can still be hidden by an earlier timer.
        StartCoroutine(DelayAction(HidePopup, seconds));
    }

    public void HidePopup()
    {
        popupWindow.SetActive(false);
    }

    public void SetText(string value)
    {
        popupText.text = value;
    }

    IEnumerator DelayAction(System.Action a, float t)
    {
        yield return new WaitForSeconds(t);
        a();
    }
}
