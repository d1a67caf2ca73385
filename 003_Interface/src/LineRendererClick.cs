/*
 * Hooks the attached object into Unity's pointer click events; the handler performs no work on a
 * click.
 */
using UnityEngine.EventSystems;
using CielaSpike;
using UnityEngine;
using UnityEngine.Networking;
using TMPro;
using SFB;
using UnityEngine.UI.Extensions;

public class LineRendererClick : MonoBehaviour, IPointerClickHandler {

    #region IPointerClickHandler implementation

    public void OnPointerClick(PointerEventData eventData) {
    }

    #endregion
}
