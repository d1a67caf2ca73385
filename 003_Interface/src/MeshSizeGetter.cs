/*
 * Logs the world-space bounds of this object's MeshRenderer when its inspector button is pressed.
 */
using NaughtyAttributes;
using UnityEngine;

public class MeshSizeGetter : MonoBehaviour
{
    [Button]
    void GetSize()
    {
        Debug.Log(GetComponent<MeshRenderer>().bounds);
    }
}
