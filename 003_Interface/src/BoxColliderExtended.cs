/*
 * Adds its own BoxCollider in Awake and exposes that collider's trigger flag, center and size as
 * properties, and destroys the collider again when this component is destroyed. When a trigger
 * entry also overlaps this box's bounds, it is passed to OnTriggered listeners together with this
 * component.
 */
using UnityEngine;

public class BoxColliderExtended : MonoBehaviour
{
    
    private BoxCollider coll;
    public bool isTrigger
    {
        get
        {
            return coll.isTrigger;
        }
        set
        {
            // Adds a collider first when none is held, so the flag always lands on a live
            // BoxCollider.
            if (!coll)
            {
                coll = gameObject.AddComponent<BoxCollider>();
            }
            coll.isTrigger = value;
        }
    }

    public Vector3 center
    {
        get => coll.center;
        set => coll.center = value;
    }

    public Vector3 size
    {
        get => coll.size;
        set => coll.size = value;
    }

    private void OnDestroy()
    {
        Destroy(coll);
    }

    void Awake()
    {
        coll = gameObject.AddComponent<BoxCollider>();
        
    }

    public UnityEngine.Events.UnityEvent<Collider, BoxColliderExtended> OnTriggered = new UnityEngine.Events.UnityEvent<Collider, BoxColliderExtended>();

    void OnTriggerEnter(Collider other)
    {
        // Every script on the object hears each of its boxes: only this box, once, counts.
        if (enabled && coll.bounds.Intersects(other.bounds))
            OnTriggered.Invoke(other, this);
    }

}
