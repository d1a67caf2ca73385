/*
 * Every frame, sets to's height to from's height plus extra, keeping to's width.
 */
using UnityEngine;

public class CopyHeight : MonoBehaviour
{
    public RectTransform from;
    public RectTransform to;
    public float extra;
    void Update()
    {
        to.sizeDelta = new Vector2 (to.sizeDelta.x, from.sizeDelta.y + extra);
    }
}
