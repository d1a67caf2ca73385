/*
 * Keeps a single instance that can hold one seeger ring. A touching collider named with "seeger"
 * but not "seeger_plier" is dropped from the hand and destroyed, and seegerRing is shown in its
 * place. Trigger uses the ring up and reports whether one was held.
 */
using UnityEngine;

public class SeegerHelper : MonoBehaviour
{
    public static SeegerHelper instance;

    public bool HasRing;
    public GameObject seegerRing;

    void Awake()
    {
        // A later copy removes only its own component, not its GameObject.
        if (!instance)
        {
            instance = this;
        }
        else { Destroy(this); }
    }

    public bool Trigger()
    {
        if (HasRing)
        {
            HasRing = false;
            seegerRing?.SetActive(false);
            return true;
        }
        return false;
    }

    void OnTriggerEnter(Collider other)
    {
        if (HasRing)
        {
            return;
        }
        try
        {
            if (other.name.Contains("seeger") && !other.name.Contains("seeger_plier"))
            {
                ThrowableCanDisable tcd = other.gameObject.GetComponentInParent<ThrowableCanDisable>();
                if (tcd)
                {
                    tcd.ForceDrop();
                    Destroy(tcd.gameObject);
                    HasRing = true;
                    seegerRing?.SetActive(true);
                }
            }
        }
        catch (System.Exception) { }
    }
}
