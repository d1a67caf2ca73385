/*
 * Applies pattern to a file dialog at Start, falling back to a dialog on this same object when
 * none is assigned.
 */
using UnityEngine;
using GILES.Interface;

public class SetFileDialogFilePattern : MonoBehaviour
{
    public string pattern = "*";
    public pb_FileDialog FileDialog;

    private void Start()
    {
        if (!FileDialog)
        {
            FileDialog = GetComponent<pb_FileDialog>();
        }

        FileDialog.filePattern = pattern;
    }
}
