/*
 * Draws connector lines between UI elements and keeps each one registered under a generated id. A
 * connection is built in steps that share the actualLine field: StartConnection creates a
 * zero-length line at a start rect, DragConnection stretches its end toward the pointer, then
 * either EndConnection with an end rect keeps it or the parameterless EndConnection destroys it.
 * ReDraw later repositions the stored lines tied to an action's inputs or outputs, which it looks
 * up through the Controller singleton.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine.UI.Extensions;
using UnityEngine.UI;


public class LineDrawer : MonoBehaviour
{
    public GameObject UIParent;

    public GameObject linePrefab;

    public Canvas canvas;

    /// <summary>
    /// Keyed by each line's GUID string, which is also the name given to its renderer object.
    /// </summary>
    private Dictionary<string, LineObject> lines;

    [SerializeField]
    private RectTransform canvasRect;

    [SerializeField]
    private LineObject actualLine;

    public static LineDrawer Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
        if (!canvasRect)
            canvasRect = canvas.GetComponent<RectTransform>();
        // Overrides the field initializer and any inspector value, so lines start at 6 units wide.
        LineWidth = 6.0f;
        lines = new Dictionary<string, LineObject>();
    }

    public LineObject AddLine()
    {
        var lineObj = new LineObject();
        lineObj.id = System.Guid.NewGuid().ToString();
        // The prefab must carry a UILineRenderer whose Points hold at least two entries, since
        // later code writes Points[0] and Points[1].
        lineObj.lineRenderer = Instantiate(linePrefab, UIParent.transform).GetComponent<UILineRenderer>();
        lineObj.lineRenderer.gameObject.name = lineObj.id;
        lines.Add(lineObj.id, lineObj);
        return lineObj;
    }

    public void RemoveLine(string lineId)
    {
        // An unknown id throws KeyNotFoundException from the dictionary lookup.
        RemoveLine(lines[lineId]);
    }

    public void RemoveLine(LineObject lineObj)
    {
        DestroyImmediate(lineObj.lineRenderer.gameObject);
        lines.Remove(lineObj.id);
    }

    public Vector2 GetCanvasSize()
    {
        return new Vector2(-canvasRect.rect.width, canvasRect.rect.height);
    }

    public Vector2 GetCanvasOffset()
    {
        return new Vector2(canvasRect.position.x, canvasRect.position.y);
    }

    public float LineWidth = 8.95f;

    public void  ReDraw(string id)
    {
        var clines = GetLinesByActionId(id);

        foreach (var line in clines)
        {
            line.Value.lineRenderer.rectTransform.position = line.Value.startRect.transform.position;
            // Counter-scaling by the parent's lossy scale lets points be given as world offsets;
            // for a parent scale of 0.5 the local scale becomes 2 and the thickness 6 × 0.5 = 3.
            line.Value.lineRenderer.rectTransform.localScale = Divide(1.0f, line.Value.lineRenderer.transform.parent.transform.lossyScale);
            line.Value.lineRenderer.LineThickness = LineWidth * line.Value.lineRenderer.transform.parent.transform.lossyScale.x;
            line.Value.lineRenderer.Points[0] = Vector2.zero;
            // The end point is the world offset from start rect to end rect, with z dropped by the
            // Vector2 conversion.
            line.Value.lineRenderer.Points[1] = line.Value.endRect.transform.position - line.Value.startRect.transform.position;
            line.Value.lineRenderer.SetAllDirty();
        }
    }

    public void StartConnection(RectTransform startRect, string outputID )
    {
        actualLine = AddLine();
        actualLine.startRect = startRect;
        actualLine.startID = outputID;
        actualLine.lineRenderer.rectTransform.position = actualLine.startRect.transform.position;
        actualLine.lineRenderer.rectTransform.localScale = Divide(1.0f, actualLine.lineRenderer.transform.parent.transform.lossyScale); 
        actualLine.lineRenderer.LineThickness = LineWidth * actualLine.lineRenderer.transform.parent.transform.lossyScale.x;
        actualLine.lineRenderer.Points[0] = Vector2.zero;
        // Both points coincide, so the new line has zero length until DragConnection moves its
        // end.
        actualLine.lineRenderer.Points[1] = actualLine.lineRenderer.Points[0];
    }

    public LineObject EndConnection(RectTransform endRect, string inputID)
    {
        actualLine.endRect = endRect;
        actualLine.lineRenderer.rectTransform.position = actualLine.startRect.transform.position;
        actualLine.lineRenderer.rectTransform.localScale = Divide(1.0f, actualLine.lineRenderer.transform.parent.transform.lossyScale);
        actualLine.lineRenderer.LineThickness = LineWidth * actualLine.lineRenderer.transform.parent.transform.lossyScale.x;
        actualLine.lineRenderer.Points[1] = actualLine.endRect.transform.position - actualLine.startRect.transform.position;
        actualLine.lineRenderer.SetAllDirty();
        actualLine.endID = inputID;
        return actualLine;
    }

    public void EndConnection()
    {
        // Destroys and unregisters the pending line instead of completing it; actualLine still
        // refers to the removed object afterwards.
        RemoveLine(actualLine);
    }

    public void DragConnection(Vector2 position)
    {
        var startPos = new Vector2(actualLine.startRect.transform.position.x, actualLine.startRect.transform.position.y);
        actualLine.lineRenderer.LineThickness = LineWidth * actualLine.lineRenderer.transform.parent.transform.lossyScale.x;
        // The end point is stored relative to the start rect, so position must be in the same
        // space as that rect's world position.
        actualLine.lineRenderer.Points[1] = position - startPos;
        actualLine.lineRenderer.SetAllDirty();
    }

    public List<KeyValuePair<string, LineObject>> GetLinesByActionId(string id)
    {
        // A line matches when its end joins one of the action's inputs or its start one of its
        // outputs; the action is looked up again for every line.
        return lines.Where(l => Controller.Instance.GetActionById(id).GetInputs().Contains(l.Value.endID) ||
            Controller.Instance.GetActionById(id).GetOutputs().Contains(l.Value.startID)).ToList();
    }

    public Vector3 Divide(Vector3 x, Vector3 y)
    {
        return new Vector3(x[0] / y[0], x[1] / y[1], x[2] / y[2]);
    }

    public Vector3 Divide(float x, Vector3 y)
    {
        return new Vector3(x / y[0], x / y[1], x / y[2]);
    }

    public Vector3 Divide(Vector3 x, float y)
    {
        return new Vector3(x[0] / y, x[1] / y, x[2] / y);
    }
}

/// <summary>
/// Plain data for one connection: the renderer drawing it, the ids of the output and input it
/// joins, and the rects its ends follow.
/// </summary>
[Serializable]
public class LineObject
{
    public string id;
    public UILineRenderer lineRenderer;
    public string startID;
    public string endID;
    public RectTransform startRect;
    public RectTransform endRect;
}
