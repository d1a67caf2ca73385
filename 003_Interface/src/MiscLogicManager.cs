/*
 * Scene-wide singleton for VR session logic. Once loading ends and a Player object exists, it
 * hides one hand's objects according to SavedUser.handTracking. It also keeps teleport objects in
 * step with canTeleport, and at level end it shows a popup with the formatted time before raising
 * OnEnded.
 */
using System.Collections;
using GILES;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;

public class MiscLogicManager : pb_MonoBehaviourSingleton<MiscLogicManager>
{

    public CurrentMode mode;

    public GameObject[] right;
    public GameObject[] left;
    public GameObject[] teleport;

    public bool previewLock;

    internal bool canTeleport = true;


    /// <summary>
    /// Waits 0.5 s, then until loading ends, then polls every 0.1 s for an active object named
    /// Player. A handTracking value of 1 hides the left objects, any other positive value hides the
    /// right ones, and zero or below hides none.
    /// </summary>
    IEnumerator Start()
    {
        yield return new WaitForSeconds(.5f);
        while (LoadingManager.instance.isLoading)
        {
            yield return new WaitForEndOfFrame();
        }
        {
            GameObject p = GameObject.Find("Player");
            while (!p)
            {
                yield return new WaitForSeconds(.1f);
                p = GameObject.Find("Player");
            }
        }
        if (SavedUser.instance.handTracking > 0)
        {
            if (SavedUser.instance.handTracking == 1)
            {
                if (left != null)
                    foreach (GameObject h in left)
                    {
                        h.SetActive(false);
                    }
            }
            else
            {
                if (right != null)
                    foreach (GameObject h in right)
                    {
                        h.SetActive(false);
                    }
            }
        }
    }

    /// <summary>
    /// canTeleport and the active state of every teleport object are set together.
    /// </summary>
    public void CanUseTeleport(bool value)
    {
        canTeleport = value;

        if (teleport != null)
            foreach (GameObject g in teleport)
            {
                g.SetActive(value);
            }
    }
    /// <summary>
    /// A time of 75.5 gives "01:15.50": 75.5 / 60 floors to 1, and 75.5 % 60 is 15.5. The comma
    /// replacement keeps '.' in cultures that use ','. A time of 0 adds no time line. This popup
    /// hides after 5 s.
    /// </summary>
    public void LevelFailed(float time=0)
    {
        VRPopupManager.instance.SetText(Macro.T("LEVEL_FAILED") + (time==0?"": "\n"+Macro.T("YOUR_TIME") + ": " + Mathf.FloorToInt(time / 60).ToString("D2") + ":" + (time % 60).ToString("00.00").Replace(',', '.')));
        VRPopupManager.instance.ShowPopup();
        VRPopupManager.instance.HideAfter(5);
        OnEnded?.Invoke();
    }
    [Button]
    public void LevelEnded(float time=0)
    {
        // The ended popup is not hidden automatically and also turns on the replay button.
        VRPopupManager.instance.SetText(Macro.T("LEVEL_ENDED") + (time==0?"": "\n"+Macro.T("YOUR_TIME") + ": " + Mathf.FloorToInt(time / 60).ToString("D2") + ":" + (time % 60).ToString("00.00").Replace(',', '.')));
        VRPopupManager.instance.ShowPopup();
        TurnOnReplayButton();
        OnEnded?.Invoke();
    }

    /// <summary>
    /// Activates every hover component named ReplayPOI under the active iris_position_helper,
    /// inactive ones included. Does nothing if the helper is not found.
    /// </summary>
    private static void TurnOnReplayButton()
    {

        GameObject irisHelper = GameObject.Find("iris_position_helper");
        if (!irisHelper)
            return;
        var hoverEvents = irisHelper.transform.GetComponentsInChildren<Valve.VR.InteractionSystem.InteractableHoverEvents>(true);

        foreach (Valve.VR.InteractionSystem.InteractableHoverEvents t in hoverEvents)
        {
            if (t.name == "ReplayPOI")
            {
                t.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Raised after either popup is shown.
    /// </summary>
    public UnityEvent OnEnded = new UnityEvent();

    public enum CurrentMode
    {
        Training,
        Exam
    }
}
