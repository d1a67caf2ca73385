/*
 * Lets the user pick a .hlp file from the streaming assets folder and shows it in a TMP input
 * field. The first eight colon-separated fields set the text colour and background colour as RGBA
 * floats, and the rest of the file becomes the field's text.
 */
using System;
using System.IO;
using GILES;
using GILES.Interface;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LoadHelpButton : pb_ToolbarButton
{
    public pb_FileDialog dialogPrefab;
    public TMP_InputField inField;

    public override string tooltip { get { return Macro.T("BTN_LOAD_HELP"); } }

    public void OpenLoadPanel()
    {
        pb_FileDialog fileDialog = Instantiate(dialogPrefab);

        fileDialog.SetDirectory(Application.streamingAssetsPath);
        fileDialog.isFileBrowser = true;
        fileDialog.filePattern = "*.hlp";
        fileDialog.AddOnSaveListener(OnOpen);
        pb_ModalWindow.SetContent(fileDialog.gameObject);
        pb_ModalWindow.SetTitle("BTN_LOAD_HELP");
        pb_ModalWindow.Show();
    }
    void OnOpen(string path)
    {
        string helpFile = File.ReadAllText(path);

        // Convert.ToSingle parses with the current culture, so the decimal mark in the file must
        // match it. Fields 0 to 3 feed the text colour and fields 4 to 7 the background.
        Color text = new Color(Convert.ToSingle(helpFile.Split(':')[0]), Convert.ToSingle(helpFile.Split(':')[1]), Convert.ToSingle(helpFile.Split(':')[2]), Convert.ToSingle(helpFile.Split(':')[3]));
        Color back = new Color(Convert.ToSingle(helpFile.Split(':')[4]), Convert.ToSingle(helpFile.Split(':')[5]), Convert.ToSingle(helpFile.Split(':')[6]), Convert.ToSingle(helpFile.Split(':')[7]));
        inField.textComponent.color = text;
        inField.gameObject.GetComponent<Image>().color = back;
        // Keeps everything after the first newline. With no newline, IndexOf returns -1, so
        // Remove(0, 0) leaves the whole file as the text.
        inField.text = helpFile.Remove(0, helpFile.IndexOf("\n")+1);
    }
}
