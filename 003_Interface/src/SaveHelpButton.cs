/*
 * Toolbar button that saves the help input field's text and colours to a .hlp file, using a modal
 * file dialog opened in StreamingAssets and limited to *.hlp. After writing, the file is loaded
 * straight back through the drag-and-drop handler.
 */
using GILES.Interface;
using System.IO;
using GILES;
using System;
using TMPro;
using UnityEngine.UI;

public class SaveHelpButton : pb_ToolbarButton
{
    public override string tooltip { get { return Macro.T("BTN_SAVE_HELP"); } }

    public pb_FileDialog dialogPrefab;

    public void OpenSavePanel()
    {
        pb_FileDialog dialog = Instantiate(dialogPrefab);
        dialog.SetDirectory(UnityEngine.Application.streamingAssetsPath);
        dialog.isFileBrowser = true;
        dialog.filePattern = "*.hlp";

        dialog.AddOnSaveListener(OnSave);

        pb_ModalWindow.SetContent(dialog.gameObject);
        pb_ModalWindow.SetTitle("BTN_SAVE_HELP");
        pb_ModalWindow.Show();
    }

    public TMP_InputField inField;

    void OnSave(string path)
    {
        var fgc = inField.textComponent.color;
        var bgc = inField.gameObject.GetComponent<Image>().color;
        // Layout: text RGBA then background RGBA as eight colon-separated floats, a trailing
        // colon, a newline and then the text; white on black gives "1:1:1:1:0:0:0:1:". ".hlp" is
        // appended only when missing.
        File.WriteAllText(path + (path.EndsWith(".hlp") ? "" : ".hlp"), fgc.r + ":" + fgc.g + ":" + fgc.b + ":" + fgc.a + ":" + bgc.r + ":" + bgc.g + ":" + bgc.b + ":" + bgc.a + ":\n" + inField.text);
        
        // The saved file is fed through the drag-and-drop handler so it loads just like a dropped
        // file; it passes a drop point, as (-1,-1) marks the start-up load, whose loading ThreadedLoad ends.
        UnityEngine.Object.FindObjectOfType<FileDragAndDrop>().OnFiles(new System.Collections.Generic.List<string>() { path + (path.EndsWith(".hlp") ? "" : ".hlp") }, new B83.Win32.POINT(1, 1));
    }

    string TimeStamp()
    {
        DateTime now = DateTime.Now;
        return string.Format("{0}-{1:D2}-{2:D2}T{3:D2}:{4:D2}:{5:D2}.{6:D3}Z", now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, now.Millisecond);
    }
}
