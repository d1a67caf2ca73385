/*
 * Hands a chosen .json scene to scene 1 through a StartStageOnLoad carrier, using a file dialog
 * already in the scene. Only the scene JSON is set on the carrier, not its names.
 */
using GILES;
using GILES.Interface;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public class MenuLoadSceneWebGL : MonoBehaviour
{
    public pb_FileDialog selectorWindow;
    public void OpenLoadPanel()
    {        
        // Nothing is shown from here. Open runs when selectorWindow raises its save event.
        selectorWindow.AddOnSaveListener(OnOpen);   
    }
    
    void OnOpen(string path)
    {
        Open(path);
    }
    
    public void Open(string path)
    {
        string sanitPath = pb_FileUtility.SanitizePath(path);

        if (!pb_FileUtility.IsValidPath(sanitPath, ".json"))
        {
            Debug.LogWarning(sanitPath + " not found, or file is not a JSON scene.");
            return;
        }   

        string lev = pb_FileUtility.ReadFile(sanitPath);

        GameObject go = new GameObject("loader");

        StartStageOnLoad ssol = (StartStageOnLoad) go.AddComponent(typeof(StartStageOnLoad));

        // lastLevelName and levelName keep their defaults on this path.
        ssol.stageJson = lev;
            
        pb_ModalWindow.Hide();
        
        SceneManager.LoadScene(1);
    }
}
