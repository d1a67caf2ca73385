/*
 * Clears the editor selection, then toggles environment editing on the scene.
 */
using GILES;
using UnityEngine;

public class EnviromentEditorToggle : MonoBehaviour
{
    public void ToggleEdit() 
    {
        pb_Selection.Clear();
        pb_Scene.instance.EditEnvironmentToggle();
    }
}
