/*
 * Collects edited vertex positions for the model being edited. On save, it writes them as
 * index;x;y;z; lines to a .mod file named after the model, hands the same text to FileDragAndDrop,
 * then returns to the main canvas and destroys the model. Cancel discards the edits without
 * writing anything.
 */
using System.Collections.Generic;
using UnityEngine;
using TriLibCore;
using TriLibCore.Utils;
using TriLibCore.General;
using TriLibCore.Interfaces;
using System.IO;
using System.Text;
using TMPro;
using NextMind;
using NaughtyAttributes;
using UnityEngine.UI;

public class ModelEditorLogicManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; a later copy destroys only its own component and leaves its
    /// GameObject in place.
    /// </summary>
    public static ModelEditorLogicManager instance;
    /// <summary>
    /// Keyed by vertex index, so a vertex edited twice keeps only its last position.
    /// </summary>
    private Dictionary<int, Vector3> editedVertexes = new Dictionary<int, Vector3>();
    public GameObject currentModel;
    private void Awake()
    {
        if(!instance)
            instance = this;
        else
            Destroy(this);
    }
    /// <summary>
    /// Every index in the list gets the same position; for example, [3, 7] with (1,0,0) stores two
    /// entries at (1,0,0), replacing any earlier values for 3 or 7.
    /// </summary>
    public void SetVertex(List<int> vertexIndex, Vector3 position)
    {
        if (editedVertexes == null)
            editedVertexes = new Dictionary<int, Vector3>();
        foreach (int n in vertexIndex)
        {
            if (editedVertexes.ContainsKey(n))
                editedVertexes[n] = position;
            else
                editedVertexes.Add(n, position);
        }
    }
    public void Save()
    {
        string content = "";
        // The old file is deleted first because the loop below appends, so earlier lines would
        // otherwise remain.
        if (File.Exists(currentModel.name+".mod"))
            File.Delete(currentModel.name + ".mod");
            foreach (KeyValuePair<int, Vector3> vertex in editedVertexes)
        {
            File.AppendAllText(currentModel.name+".mod", $"{vertex.Key};{vertex.Value.x:F4};{vertex.Value.y:F4};{vertex.Value.z:F4};\n");
            content += $"{vertex.Key};{vertex.Value.x:F4};{vertex.Value.y:F4};{vertex.Value.z:F4};\n";
        }
        editedVertexes = new Dictionary<int, Vector3>();
        CanvasManager.instance.SwitchToMain();
        // The in-memory copy of the written text is passed under the .mod name before the edited
        // model is destroyed.
        FileDragAndDrop.instance.OnFileData(Encoding.UTF8.GetBytes(content), currentModel.name + ".mod", "");
        Destroy(currentModel);
        GILES.pb_SceneCamera.Focus(Vector3.zero, 5f);
    }
    public void Cancel()
    {
        editedVertexes = new Dictionary<int, Vector3>();
        CanvasManager.instance.SwitchToMain();
        Destroy(currentModel);
    }
}
