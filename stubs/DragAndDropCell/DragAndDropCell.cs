// Stand-in for the drag-and-drop cell UI: a drop on a cell asks its handlers (OnSimpleDragAndDropEvent) and moves the item into the cell if they permit.
using UnityEngine;

public class DragAndDropCell : MonoBehaviour
{
    public class DropEventDescriptor
    {
        public DragAndDropItem item;
        public bool permission = true;
    }

    // The stand-in's own: a host drops an item on this cell.
    public bool Drop(DragAndDropItem item)
    {
        DropEventDescriptor desc = new DropEventDescriptor { item = item };
        for (Transform t = transform; t != null; t = t.parent)
        {
            t.gameObject.SendMessage("OnSimpleDragAndDropEvent", desc, SendMessageOptions.DontRequireReceiver);
        }
        if (desc.permission)
        {
            item.transform.SetParent(transform, false);
        }
        return desc.permission;
    }
}

public class DragAndDropItem : MonoBehaviour { }
