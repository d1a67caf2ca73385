using UnityEngine;
using System.Collections;
using NaughtyAttributes;

// adds a MeshCollider and then it gets destroyed
// sadly also adds TriggerEventGenerator for testing purposes [CHANGE WHEN OBJECT DIMENSIONS ARE KNOWN]
public class MeshCollHelper : MonoBehaviour 
{
    byte slow = 0;
    void Update () 
    {
        // A byte wraps at 256, which is not a multiple of 30, so the gap across the wrap is 16
        // frames instead of 30.
        slow++;
        if (slow % 30 == 0) 
        {
            var mc = this.GetComponent<MeshCollider>();
            if (mc) 
            {
                Debug.Log(string.Format("{0}: {1}", this.gameObject.name, mc.bounds.size));
            }
        }
	}


    [ButtonAttribute]
    private void MeshPumper () 
    {
        var mc = this.GetComponent<MeshCollider>();
        if (!mc) return;

        // The smallest bounds side becomes 1, then a quarter. For example, a smallest side of 2 is
        // scaled by 0.5 and then 0.25, leaving it at 0.25.
        this.transform.localScale *= 1 / V3smoll(mc.bounds.size);
        this.transform.localScale *= 0.25f;

	}

    [ButtonAttribute]
    private void TriggerCollGen2()
    {
        StartCoroutine(TriggerCollGen());
    }

    IEnumerator TriggerCollGen()
    {
        MeshCollider mc = this.gameObject.AddComponent<MeshCollider>();

        var origScale = this.transform.localScale;
        var origPos = this.transform.position;

        this.transform.position = Vector3.one * 999; // shift on the right so moves it isn't found

        this.transform.localScale *= 1 / V3smoll(mc.bounds.size);
        this.transform.localScale *= 0.25f;

        yield return new WaitForEndOfFrame(); // physical scale shapes update 1 frame too late

        var tg = this.gameObject.AddComponent<TriggerEventGenerator>();

        tg.GenerateThreadLocking();

        // Scale and position are put back once the trigger data has been generated, then the
        // temporary collider is removed.
        this.transform.localScale = origScale; // collider -> scaling is blocked
        this.transform.position = origPos;
        Destroy(mc);
    }

    /// <summary>
    /// Returns the smallest absolute component of v.
    /// </summary>
    float V3smoll (Vector3 v) 
    {
        float d = Mathf.Abs(v.x);

        if (Mathf.Abs(v.y) < d)
                d = Mathf.Abs(v.y);

        if (Mathf.Abs(v.z) < d)
                d = Mathf.Abs(v.z);

        return d;
    }

  }
