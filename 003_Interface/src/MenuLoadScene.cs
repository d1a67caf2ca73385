/*
 * Opens a file dialog for .json scenes in the working directory and reads the chosen file. It
 * stores the text and names on a new StartStageOnLoad carrier, records the file name on SavedUser,
 * and loads scene 1, which is the carrier that LevelEditorOnLoaded.Start reads.
 */
using System.IO;
using GILES;
using GILES.Interface;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public class MenuLoadScene : MonoBehaviour
{
    public pb_FileDialog dialogPrefab;
    public Dropdown StageType;
    public void OpenLoadPanel()
    {
        pb_FileDialog fileDialog = Instantiate(dialogPrefab);

        fileDialog.SetDirectory(Directory.GetCurrentDirectory());
        fileDialog.isFileBrowser = true;
        fileDialog.filePattern = "*.json";
        fileDialog.AddOnSaveListener(OnOpen);
        pb_ModalWindow.SetContent(fileDialog.gameObject);
        pb_ModalWindow.SetTitle("Open Scene");
        pb_ModalWindow.Show();
    }

    void OnOpen(string path)
    {
        Open(path);
    }

    public void Open(string path)
    {
        string sanitPath = pb_FileUtility.SanitizePath(path);

        // On an invalid path the dialog stays open and nothing is loaded.
        if (!pb_FileUtility.IsValidPath(sanitPath, ".json"))
        {
            Debug.LogWarning(sanitPath + " not found, or file is not a JSON scene.");
            return;
        }  
        string lev = pb_FileUtility.ReadFile(sanitPath);

        GameObject go = new GameObject("loader");

        StartStageOnLoad ssol = (StartStageOnLoad) go.AddComponent(typeof(StartStageOnLoad));
        // For "levels/farm.json" this gives "farm.json", and the next line strips it to "farm".
        string ln = Path.GetFileName(sanitPath);
        ln = ln.Remove(ln.LastIndexOf('.'));
        ssol.lastLevelName = ln;
        ssol.stageJson = lev;
        // levelName keeps the extension, while lastLevelName drops it.
        ssol.levelName = Path.GetFileName(sanitPath);

        SavedUser.instance.levelName = Path.GetFileName(sanitPath);

        // The modal is hidden before the scene load starts.
        pb_ModalWindow.Hide();
        
        SceneManager.LoadScene(1);
    }
}
