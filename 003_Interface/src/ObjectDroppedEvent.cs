using static DragAndDropCell;
using GILES;
using GILES.Interface;
using UnityEngine;
using UnityEngine.UI;

public class ObjectDroppedEvent : MonoBehaviour
{
    public Text NameText;

    /// <summary>
    /// This member is called when a prefab is dropped over the GameObject attached to this script.
    /// </summary>
    /// <param name="desc">Contains information about the dragged and dropped GameObjects.</param>
    private void OnSimpleDragAndDropEvent(DropEventDescriptor desc)
    {
        // With lastDropEvent starting at -5, the first drop is always accepted; later drops within
        // one second of the last accepted one are ignored, e.g. a drop at 3.4 s after one at 2.8
        // s.
        if (lastDropEvent + 1f > Time.time) // ignore repeated events within a second of the last drop
            return;

        lastDropEvent = Time.time;

        // The dragged item must carry a pb_PrefabBrowserItemButton with an asset, or this throws
        // before the name and preview are updated.
        GetComponent<GameObjectPreview>().asset = desc.item.gameObject
                                                      .GetComponent<pb_PrefabBrowserItemButton>().asset;

        NameText.text = desc.item.gameObject
                            .GetComponent<pb_PrefabBrowserItemButton>().asset.name;

        // An already enabled preview is rebuilt for the new asset; a disabled one starts fresh
        // when it is enabled.
        if (GetComponent<GameObjectPreview>().enabled) GetComponent<GameObjectPreview>().ReInitialize();
        GetComponent<GameObjectPreview>().enabled = true;

        // Prevent the dragged GameObject from being dropped (in this demo, we don't want to move the cell, just the button):
        desc.permission = false;
    }

    private float lastDropEvent = -5f;
}
