using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sits on a model opened in the model editor and holds its vertex handles: one VertexEditor per
/// distinct vertex position of the first mesh below, owning every vertex index at that position.
/// Moving a handle moves those vertices and records the edit for ModelEditorLogicManager.Save.
/// </summary>
public class MeshInfo : MonoBehaviour
{
    private Mesh mesh;

    void Start()
    {
        MeshFilter meshFilter = GetComponentInChildren<MeshFilter>();
        mesh = meshFilter.mesh;
        Vector3[] vertices = mesh.vertices;
        var handles = new Dictionary<Vector3, VertexEditor>();
        for (int i = 0; i < vertices.Length; i++)
        {
            VertexEditor handle;
            if (!handles.TryGetValue(vertices[i], out handle))
            {
                // Handles live in the mesh's space, so their local position is the vertex position.
                // A handle is a small box collider carrying a VertexEditor.
                handle = new GameObject("Vertex", typeof(BoxCollider), typeof(VertexEditor)).GetComponent<VertexEditor>();
                handle.transform.SetParent(meshFilter.transform, false);
                handle.transform.localScale = Vector3.one * 0.05f;
                handle.transform.localPosition = vertices[i];
                handles.Add(vertices[i], handle);
            }
            handle.AddVertexIndex(i);
        }
    }

    public void SetVertex(List<int> vertexIndex, Vector3 position)
    {
        Vector3[] vertices = mesh.vertices;
        foreach (int i in vertexIndex)
        {
            vertices[i] = position;
        }
        mesh.vertices = vertices;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        ModelEditorLogicManager.instance.SetVertex(vertexIndex, position);
    }

    /// <summary>
    /// Saves the edits made so far, as the editor's save button does.
    /// </summary>
    public void TestSave()
    {
        ModelEditorLogicManager.instance.Save();
    }
}
