/*
 * Passes each trigger entry, with itself and the collider, to HandSwitcher.instance.
 */
using UnityEngine;

public class TriggerRemoteEvent : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        HandSwitcher.instance.HandSwitcher_Triggered(this, other);
    }
}
