/*
 * Holds an integer targetIndex and has no behavior of its own.
 */
using UnityEngine;

public class TargetHolder : MonoBehaviour
{
    public int targetIndex;
}
