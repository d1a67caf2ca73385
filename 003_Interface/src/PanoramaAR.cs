/*
 * Turns a toggle's bool into one of two events: true invokes onAr, false invokes onPanorama.
 */
using UnityEngine;
using UnityEngine.Events;

public class PanoramaAR : MonoBehaviour
{
    public UnityEvent onAr;
    public UnityEvent onPanorama;

    public void OnValueChanged(bool value)
    {
        if (value == true)
        {
            onAr.Invoke();
        }
        else
        {
            onPanorama.Invoke();
        }
    }
}
