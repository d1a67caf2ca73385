/*
 * Drags the object with the mouse across the screen while keeping its distance from the camera.
 * The press records the object's screen position and the cursor's offset from it, and each drag
 * frame turns the shifted cursor back into a world position.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class DragIt : MonoBehaviour
{
    private Vector3 m_Distance;
    private float m_PosX;
    private float m_PosY;

    protected void OnMouseDown()
    {
        m_Distance = Camera.main.WorldToScreenPoint(transform.position);
        // This pixel offset is subtracted while dragging, so the object keeps its place under the
        // cursor instead of jumping to centre on it.
        m_PosX = Input.mousePosition.x - m_Distance.x;
        m_PosY = Input.mousePosition.y - m_Distance.y;
    }

    protected void OnMouseDrag()
    {
        Vector3 vecDistance = new Vector3(Input.mousePosition.x - m_PosX,
                                  Input.mousePosition.y - m_PosY,
                                  m_Distance.z);

        Vector3 worldPosition = Camera.main.ScreenToWorldPoint(vecDistance);
        transform.position = worldPosition;
    }
}
