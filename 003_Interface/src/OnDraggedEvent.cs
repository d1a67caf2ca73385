/*
 * On each drop event, sends the dragged item's child image texture and asset name to the panorama
 * manager. It then sets the event's permission to false.
 */
using UnityEngine;
using UnityEngine.UI;
using GILES.Interface;

public class OnDraggedEvent : MonoBehaviour
{
    void OnSimpleDragAndDropEvent(DragAndDropCell.DropEventDescriptor desc)
    {
        if (desc.item.GetComponentInChildren<RawImage>())
        {
            PanoramaManager.instance.SetTexture(desc.item.GetComponentInChildren<RawImage>().texture);
            PanoramaManager.instance.SetTextureName(desc.item.GetComponentInChildren<pb_PrefabBrowserItemButton>().asset.name);
        }

        desc.permission = false;
    }
}
