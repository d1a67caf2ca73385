/*
 * Waits delay seconds after start, then deactivates the object if DeactOnly is set, and otherwise
 * destroys it.
 */
using System.Collections;
using UnityEngine;

public class DelayedDestroy : MonoBehaviour
{
    public bool DeactOnly = false;
    public float delay;

    private IEnumerator Start()
    {
        yield return new WaitForSeconds(delay);
        if (DeactOnly)
        {
            gameObject.SetActive(false);
            yield break;
        }
        Destroy(gameObject);
    }
}
