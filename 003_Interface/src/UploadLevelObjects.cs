/*
 * Uploads every UploadedFile under the drag-and-drop parent to the current course, then the global
 * tag data, and reports the result in a popup. UploadAllFiles is a coroutine that waits on each
 * NetworkManager request in turn. It lists the course's files, deletes the old global tags file,
 * uploads files not yet on the server, and replaces quiz and hologram files that are. Server names
 * are compared after StripPath drops any folder part, so local paths match plain names.
 */
using System.Collections;
using System.Linq;
using GILES;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Handles the uploading of level objects to the server
/// </summary>
public class UploadLevelObjects : MonoBehaviour
{
    /// <summary>
    /// Event to be called when the upload has finished
    /// </summary>
    public UnityEvent onUploaded = new UnityEvent();

    /// <summary>
    /// Wrapper function for coding simplification
    /// </summary>
    /// <returns></returns>
    public IEnumerator UploadAllFiles()
    {
        var parent = FindObjectOfType<FileDragAndDrop>().paretnObject.transform;
        // The true argument includes inactive children, so hidden models are uploaded too.
        UploadedFile[] allModel = parent.GetComponentsInChildren<UploadedFile>(true);
        NetworkManager.WSFile[] currentlyUploadedFiles = new NetworkManager.WSFile[0];
        bool failed = false;

        // If the listing fails, the error is logged and currentlyUploadedFiles stays empty, so
        // every file counts as new.
        yield return NetworkManager.instance.GetAllFilesForThisCourse((files) => 
        {
            currentlyUploadedFiles = files.files;
        }, Debug.LogError);

        //delete previous global tags file
        yield return NetworkManager.instance.DeleteFileByName("globalTags.gtag", () => { Debug.Log("File delete OK! (gtag)"); });

        foreach (UploadedFile file in allModel)
        {
            if (HasThisFileUploaded(currentlyUploadedFiles, file))
            {
                Debug.Log("File " + file.fileName + " already uploaded...");

                // Files ending in .qiz or .hlp are deleted and uploaded again; other files already
                // on the server are skipped.
                if (file.fileName.EndsWith(".qiz") || file.fileName.EndsWith(".hlp"))
                {
                    //delete previous quiz or hologram file
                    yield return NetworkManager.instance.DeleteFileByName(StripPath(file.fileName), () => { Debug.Log("File delete OK!"); });

                    yield return NetworkManager.instance.UploadFileToCurrent(file.modelData, file.fileName, () =>
                    {
                        Debug.Log("File '" + file.fileName + "' uploaded!");
                    },
                    () =>
                    {
                        Debug.LogError("File '" + file.fileName + "' FAILED to upload!");
                        failed = true;
                    });
                }
                continue;
            }
            yield return NetworkManager.instance.UploadFileToCurrent(file.modelData, file.fileName, () =>
            {
                Debug.Log("File '" + file.fileName + "' uploaded!");
            },
            () =>
            {
                Debug.LogError("File '" + file.fileName + "' FAILED to upload!");
                failed = true;
            });
        }
        yield return NetworkManager.instance.UploadFileToCurrent(GlobalTagManager.instance.GetData(), "globalTags.gtag", ()=> {Debug.Log("File 'globalTags.gtag' uploaded!");}, ()=> {Debug.LogError("File 'globalTags.gtag' FAILED to upload!"); failed = true;});
        // The success popup is shown only when every upload went through.
        LoadingManager.instance.HideWindow();
        if (failed)
            PopupManager.instance.ShowPopup("UPLOAD_ERROR", "UPLOAD_ERROR_TEXT");
        else
            PopupManager.instance.ShowPopup("Save Successful", "Course saved successfuly!");
        // onUploaded fires after the popup whether or not an upload failed.
        onUploaded.Invoke();
    }

    private bool HasThisFileUploaded(NetworkManager.WSFile[] files, UploadedFile value)
    {
        // Example: a local "C:\models\part.fbx" is matched against a server file named "part.fbx".
        return files.Select(x => x.fileName).Contains(StripPath(value.fileName));
    }

    string StripPath(string fullname)
    {
        string result = fullname;
        // Backslash is handled before slash, so "a\b/c.qiz" becomes "b/c.qiz" and then "c.qiz".
        if (result.IndexOf('\\') != -1)
            result = result.Remove(0, result.LastIndexOf('\\') + 1);
        if (result.IndexOf('/') != -1)
            result = result.Remove(0, result.LastIndexOf('/') + 1);

        return result;
    }
}
