using UnityEngine;
using GILES;
using System.IO;
using GILES.Interface;

public class ResourceDeleter : MonoBehaviour
{
    /// <summary>
    /// Deletion only runs after the user confirms in the yes/no popup.
    /// </summary>
    public void Delete()
    {
        YesNoPopupManager.instance.ShowPopup(Macro.T("CONFIRM_DIALOG"), Macro.T("CONFIRM_DELETE"));
        YesNoPopupManager.instance.InvokeOnYes(ActualDelete);
    }

    void ActualDelete()
    {
        pb_PrefabBrowserItemButton browserDragInstantiator = GetComponentInParent<pb_PrefabBrowserItemButton>();
        // An empty path means the item has no file on disk, so nothing is removed.
        if (browserDragInstantiator.fullFilePath != "")
        {
            File.Delete(browserDragInstantiator.fullFilePath);
            Destroy(transform.parent.gameObject);
            // The asset goes at once, and the browser is reloaded after deletion so the removed
            // file no longer appears in the list.
            DestroyImmediate(browserDragInstantiator.asset);
            pb_PrefabBrowser.instance.Reload();
        }
    }
}
