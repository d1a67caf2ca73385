using UnityEngine;

/// <summary>
/// Forwards trigger enter events to the VR monitor
/// </summary>
public class VRMonitorTriggerHelper : MonoBehaviour {
    private void OnTriggerEnter(Collider other)
    {
        // Relies on a VRMonitorPopupManager singleton being present in the scene.
        VRMonitorPopupManager.instance.TriggerCallback(other);
    }
}
