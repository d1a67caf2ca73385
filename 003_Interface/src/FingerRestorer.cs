using UnityEngine;

public class FingerRestorer : MonoBehaviour
{
    /// <summary>
    /// Hud activity from the previous frame, so a restore or stop fires only on the frame the hud
    /// changes state.
    /// </summary>
    private bool leftLastFrame;
    private bool rightLastFrame;

    public GameObject leftHud; // ha ez bekapcsol
    public GameObject rightHud; // ha ez bekapcsol

    // fingers are restored when actionObjects aren't in control 
    void Update()
    {
        // not displayable in hand - should restore fingers
        if (leftHud.activeSelf == false)
        {
            // if it states that it is not displayable this frame as well
            // but isn't by state (restored), then we try to restore fingers
            if (leftLastFrame == true)
            {
                // Hud just turned off: one restore coroutine is started for the left hand.
                HandHintSystem.instance.RestoreFingers(true);
            }
            // if it's not displayable this frame, we don't do anything
        }
        // displayable
        else {
            // we should tell the system to stop restoring
            if (leftLastFrame == false)
            {
                // StopMovingFinger stops every coroutine on the hint system, so it also halts a
                // restore running for the other hand.
                HandHintSystem.instance.StopMovingFinger();
            }
        }

        if (rightHud.activeSelf == false)
        {
            if (rightLastFrame == true)
            {
                HandHintSystem.instance.RestoreFingers(false);
            }
        }
        else {
            if (rightLastFrame == false)
            {
                HandHintSystem.instance.StopMovingFinger();
            }
        }

        // state set-up
        leftLastFrame = leftHud.activeSelf;
        rightLastFrame = rightHud.activeSelf;
    }
}
