/*
 * Clicking this background removes the Outline component from every MouseDragBehaviour object in
 * the scene, unless the pointer was dragged since the last click; the handlers with empty bodies
 * only fill out the interfaces.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DeselectAllNode : MonoBehaviour, IDragHandler, IEventSystemHandler, IBeginDragHandler, IEndDragHandler, IPointerDownHandler, IPointerClickHandler, IPointerUpHandler
{
    bool dragged = false;

    public void OnPointerDown(PointerEventData eventData) {
        
    }

    public void OnPointerClick(PointerEventData eventData) 
    {
        // A click that ends a drag only clears the flag, so letting go after a drag does not
        // deselect anything.
        if (dragged) {
            dragged = false;
            return;
        }
        MouseDragBehaviour[] objs = FindObjectsOfType<MouseDragBehaviour>();
        foreach (MouseDragBehaviour obj in objs)
        {
            Destroy(obj.GetComponent<Outline>());
        }
    }

    public void OnPointerUp(PointerEventData eventData) { 
        
    }

    public void OnDrag(PointerEventData eventData) 
    { 
            
    }

    public void OnBeginDrag(PointerEventData eventData) 
    { 
        // Set here and cleared by the next click, which it suppresses.
        dragged = true;


    }

    public void OnEndDrag(PointerEventData eventData) 
    { 
            
    }
}
