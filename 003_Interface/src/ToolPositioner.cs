using GILES;
using UnityEngine;

public class ToolPositioner : MonoBehaviour
{
    public static ToolPositioner instance;
    public GameObject[] tools;

    /// <summary>
    /// The first instance is kept; later ones never replace it.
    /// </summary>
    void Awake()
    {
        // Simple singleton thingy, may be used
        if (!instance)
            instance = this;
    }

    /// <summary>
    /// Toggle positioner on/off - calls Giles to do this
    /// </summary>
    public void EditToolPositions()
    {
        // Clears the GILES selection before handing the tools to EditToolsToggle.
        pb_Selection.Clear();
        pb_Scene.instance.EditToolsToggle(tools);
    }
}
