/*
 * Sets go active or inactive from a bool, then invokes onChanged when one is assigned.
 */
using UnityEngine;
using UnityEngine.Events;

public class EnableDisable : MonoBehaviour
{
    public GameObject go;
    public UnityEvent onChanged;

    public void ChangeState(bool value) {
        go.SetActive(value);
        
        if (onChanged != null) {
            onChanged.Invoke();
        }
    }
}
