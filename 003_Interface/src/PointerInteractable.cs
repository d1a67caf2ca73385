/*
 * Marks an object as a pointer target and forwards clicks to the OnClick UnityEvent; the enter,
 * exit, down and up handlers do nothing.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class PointerInteractable : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
{
    [SerializeField] private UnityEvent OnClick = new UnityEvent();

    private void Awake()
    {
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
    }

    public void OnPointerExit(PointerEventData eventData)
    {
    }

    public void OnPointerDown(PointerEventData eventData)
    {
    }

    public void OnPointerUp(PointerEventData eventData)
    {
    }

    /// <summary>
    /// Pointer calls this with null, which is fine because eventData is never read.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        OnClick.Invoke();
    }
}
