/*
 * Turns every ThrowableCanDisable component on this object and its children on or off together.
 */
using UnityEngine;

public class EnableMovingChildren : MonoBehaviour {

    public void EnableChildren() {
        // Components on inactive objects are not found, so they keep their state.
        ThrowableCanDisable[] children = GetComponentsInChildren<ThrowableCanDisable>();

        for (int i = 0; i < children.Length; i++) {
            children[i].enabled = true;
        }
    }
    public void DisableChildren() {
        ThrowableCanDisable[] children = GetComponentsInChildren<ThrowableCanDisable>();

        for (int i = 0; i < children.Length; i++) {
            children[i].enabled = false;
        }
    }

}
