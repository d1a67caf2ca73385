/*
 * Holds two public vectors, Offset and Rotation, with no behaviour of its own.
 */
using UnityEngine;

public class OffsetHolder : MonoBehaviour
{
    public Vector3 Offset,Rotation;
}
