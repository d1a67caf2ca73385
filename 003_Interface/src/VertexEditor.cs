/*
 * Draggable vertex handle. After DragIt moves it, the handle's local position and its list of
 * vertex indices go to the MeshInfo found on a parent.
 */
using UnityEngine;
using System.Collections.Generic;

public class VertexEditor : DragIt
{
    private List<int> m_VertexIndex;
    private MeshInfo m_MeshInfo;

    void Awake()
    {
        m_VertexIndex = new List<int>();
    }

    void Start()
    {
        m_MeshInfo = GetComponentInParent<MeshInfo>();
    }

    private void OnMouseDrag()
    {
        base.OnMouseDrag();
        m_MeshInfo.SetVertex(m_VertexIndex, transform.localPosition);
    }

    public void AddVertexIndex(int index)
    {
        m_VertexIndex.Add(index);
    }
}
