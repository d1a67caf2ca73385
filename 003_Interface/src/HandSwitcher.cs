/*
 * Turns a trigger event into one of five UnityEvents, chosen by the name of the TriggerRemoteEvent
 * that sent it. Other senders or names do nothing.
 */
using UnityEngine;
using UnityEngine.Events;

public class HandSwitcher : MonoBehaviour {

    public static HandSwitcher instance;
    public UnityEvent OnDefault;
    public UnityEvent OnSkeleton;
    public UnityEvent OnV1;
    public UnityEvent OnV2;
    public UnityEvent OnV3;

	void Awake () 
    {
        // Each Awake overwrites instance, so the HandSwitcher that wakes last is the one reached
        // through it.
        instance = this;
	}

    internal void HandSwitcher_Triggered(object sender, Collider e)
    {
        var tl = sender as TriggerRemoteEvent;

        if (tl != null) 
        {
            if (tl.name == "Default") 
            {
                OnDefault.Invoke();
            }
            else if (tl.name == "Skeleton")
            {
                OnSkeleton.Invoke();
            }
            else if (tl.name == "V1")
            {
                OnV1.Invoke();
            }
            else if (tl.name == "V2")
            {
                OnV2.Invoke();
            }
            else if (tl.name == "V3")
            {
                OnV3.Invoke();
            }
        }
    }
}
