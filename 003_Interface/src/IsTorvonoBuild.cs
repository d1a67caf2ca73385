/*
 * Invokes its inspector-assigned event once, in Awake.
 */
using UnityEngine;
using UnityEngine.Events;

public class IsTorvonoBuild : MonoBehaviour
{
    public UnityEvent isTorvonoBuild;

    private void Awake()
    {
        isTorvonoBuild.Invoke();
    }
}
