/*
 * Turns a pointer drag into a connection through the Controller. The drag starts with the pressed
 * object's name and its action's name, follows the pointer position while dragging, and ends
 * either on an input or with no target.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Debug = UnityEngine.Debug;

/// <summary>
/// Script that enables drawing connections/<see cref="UILineRenderer"/>s.
/// </summary>
public class DrawLine : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
{
    //uiLineRenderer
    private UILineRenderer line;
    private LineObject lineObj;
    
    public void OnBeginDrag(PointerEventData eventData)
    {
        Controller.Instance.StartConnection(eventData.rawPointerPress.name, Controller.Instance.GetActionByInOut(eventData.rawPointerPress.name).gameObject.name);
    }

    public void OnDrag(PointerEventData eventData)
    {
        Controller.Instance.DragConnection(eventData.position);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        List<RaycastResult> raycastResults = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventData, raycastResults);
        // Only the topmost raycast hit counts. A drop on anything not tagged ACTION_INPUT, or on
        // nothing, takes the targetless EndConnection.
        if (raycastResults.Count > 0 && raycastResults[0].gameObject.tag.Equals("ACTION_INPUT"))
        {
            Controller.Instance.EndConnection(raycastResults[0].gameObject.name, Controller.Instance.GetActionByInOut(raycastResults[0].gameObject.name).gameObject.name);
            return;
        }
        Controller.Instance.EndConnection();

    }

    public void OnPointerClick(PointerEventData eventData)
    {
        Debug.Log("click");
    }
}
