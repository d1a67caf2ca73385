/*
 * Inspector button that stores the tracker's position, in this object's local space, as the
 * ModelRenderer offset.
 */
using UnityEngine;
using Valve.VR;
using NaughtyAttributes;
using ViveHandTracking;

[RequireComponent(typeof(ModelRenderer))]
public class TrackerOffsetHelperEditor : MonoBehaviour
{
    [Button()]
    void SetOffset()
    {
        var mr = GetComponent<ModelRenderer>();
        var tracker = mr.tracker;
        mr.offset = transform.InverseTransformPoint(tracker.position);
    }
}
