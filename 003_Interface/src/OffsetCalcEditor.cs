/*
 * Editor helper with two inspector buttons that store object1 minus object2 as a position and
 * Euler-angle offset, in local or in world space.
 */
using NaughtyAttributes;
using UnityEngine;

public class OffsetCalcEditor : MonoBehaviour
{
    [SerializeField] private GameObject object1;
    [SerializeField] private GameObject object2;

    [SerializeField] private Vector3 posOffset;
    [SerializeField] private Vector3 rotOffset;

    [Button]
    private void CalcLocalOffset()
    {
        posOffset = object1.transform.localPosition - object2.transform.localPosition;
        // Angles are subtracted per component without wrapping; e.g. 10 minus 350 gives -340.
        rotOffset = object1.transform.localEulerAngles - object2.transform.localEulerAngles;
    }

    [Button]
    private void CalcOffset()
    {
        posOffset = object1.transform.position - object2.transform.position;
        rotOffset = object1.transform.eulerAngles - object2.transform.eulerAngles;
    }
}
