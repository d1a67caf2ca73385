/*
 * Lets a UI element be dragged by the pointer and selected by clicking. Dragging moves it by the
 * pointer delta and asks LineDrawer to redraw the lines tied to the action whose id is the
 * object's name; a plain click reports that name to Controller and moves the single Outline
 * highlight onto this object.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MouseDragBehaviour : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerDownHandler, IPointerClickHandler, IPointerUpHandler
{
    Vector2 lastMousePosition;
    /// <summary>
    /// Set when a drag begins so the click event that follows the drag is ignored.
    /// </summary>
    bool dragged = false;

    public void OnBeginDrag(PointerEventData eventData)
    {
        dragged = true;
        lastMousePosition = eventData.position;
    }

    public void OnDrag(PointerEventData eventData)
    {
        Vector2 currentMousePosition = eventData.position;
        Vector2 diff = currentMousePosition - lastMousePosition;
        RectTransform rect = GetComponent<RectTransform>();

        // The screen-space pointer delta is added straight to the world position: a move from
        // (100,50) to (110,45) shifts the element by (10,-5,0).
        Vector3 newPosition = rect.position + new Vector3(diff.x, diff.y, 0f);
        
        rect.position = newPosition;
        try
        {
            LineDrawer.Instance.ReDraw(gameObject.name);
        }
        catch(Exception e)
        {
            Console.WriteLine(e);
        }

        lastMousePosition = currentMousePosition;
    }

    public void OnEndDrag(PointerEventData eventData)
    {

    }

    /// <summary>
    /// True only when all four world corners fall inside the rectangle from (0,0) to the screen's
    /// width and height.
    /// </summary>
    bool IsRectTransformInsideSreen(RectTransform rectTransform)
    {
        bool isInside = false;
        Vector3[] corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);
        int visibleCorners = 0;
        Rect rect = new Rect(0, 0, Screen.width, Screen.height);
        foreach (Vector3 corner in corners)
        {
            if (rect.Contains(corner))
            {
                visibleCorners++;
            }
        }
        if (visibleCorners == 4)
        {
            isInside = true;
        }
        return isInside;

    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (dragged)
        {
            dragged = false;
            return;
        }
        Controller.Instance.ClickedOn(name);
        // Removing every Outline before adding one leaves only this object highlighted.
        MouseDragBehaviour[]  objs = FindObjectsOfType<MouseDragBehaviour>();
        foreach (MouseDragBehaviour obj in objs)
        {
            Destroy(obj.GetComponent<Outline>());
        }
        gameObject.AddComponent<Outline>();
    }

    public void OnPointerDown(PointerEventData eventData)
    {

    }

    public void OnPointerUp(PointerEventData eventData)
    {

    }
}
