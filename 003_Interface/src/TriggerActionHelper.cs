/*
 * Relays trigger entries to a TriggerAction, firing only for colliders under a HackedHand whose
 * ModelRenderer has an active status LED; DoTriggerNow fires it directly.
 */
using ViveHandTracking;
using NaughtyAttributes;
using UnityEngine;

public class TriggerActionHelper : MonoBehaviour
{
    [SerializeField]
    [ReadOnly]
    TriggerAction ta;

    public void SetTAParent(TriggerAction ta)
    {
        this.ta = ta;
    }

    void OnTriggerEnter(Collider other)
    {
        if (!other.GetComponentInParent<HackedHand>())
            return;

        if (!other.GetComponentInParent<ModelRenderer>() || other.GetComponentInParent<ModelRenderer>().statusLed?.activeSelf != true)
            return;

        if (ta)
        {
            ta.TriggerNow();
        }
    }

    [Button]
    void DoTriggerNow()
    {
        ta.TriggerNow();
    }
}
