/*
 * Handles the confirm button of a new-course dialog: it locks the dialog, asks NetworkManager to
 * create a course named by the input field, and loads scene index 1 on success or unlocks the
 * dialog on failure.
 */
using GILES;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class NewCourseHelper : MonoBehaviour
{
    public InputField  coureName;
    public Button      ok;
    public CanvasGroup cg;

    public void OkClicked()
    {
        // Both the button and the canvas group are disabled, so the request cannot be sent twice
        // while it is pending.
        ok.enabled = false;
        cg.interactable = false;
        StartCoroutine(NetworkManager.instance.CreateCurse(coureName.text,
                                                                                       course =>
                                                                                       {
                                                                                           SceneManager
                                                                                              .LoadScene(1);
                                                                                       },
                                                                                       error =>
                                                                                       {
                                                                                           // The request failed, so the window takes a new try.
                                                                                           ok.enabled = true;
                                                                                           cg.interactable = true;
                                                                                       }));
        // The name was already read when the coroutine was created, so clearing it here does not
        // affect the request; a retry after failure starts from an empty field.
        coureName.text = "";
    }
}
