/*
 * Zooms a scrollable UI panel with the mouse wheel and sizes it to fit its children. While the
 * window is visible and no dropdown list is open, each Update first resizes the rect to cover the
 * child farthest from the anchor. Wheel input over UI inside the viewport then scales the panel by
 * step, clamped between minZoom and maxZoom. Zooming in also scrolls the view toward the point
 * under the cursor.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.UI.Extensions;

[RequireComponent(typeof(RectTransform))]
public class ScrollScaler : MonoBehaviour
{
    public ScrollRect scrollRect;
    public Scrollbar vertical;
    public Scrollbar horizontal;
    public CanvasGroup window;
    public float maxZoom = 1f;
    public float minZoom = 0.4f;
    public float step = 0.1f;

    private RectTransform rectTransform;

    /// <summary>
    /// Added to both width and height after doubling, so the outermost children keep some room.
    /// </summary>
    public float margin = 1000;
    private Camera mainCamera;

    private void Start()
    {
        rectTransform = GetComponent<RectTransform>();
        mainCamera = Camera.main;
    }

    /// <summary>
    /// Example: children at (300, -200) and (-450, 100) give w 450 and h 200; doubled that is 900
    /// by 400, and with margin 1000 the size is 1900 by 1400.
    /// </summary>
    private void ResizeRect()
    {
        float w = 0f;
        float h = 0f;
        foreach (Transform t in transform)
        {
            // Line renderers are left out so connecting lines do not affect the size.
            if (t.GetComponent<UILineRenderer>() != null)
            {
                continue;
            }
            Vector2 v = t.GetComponent<RectTransform>().anchoredPosition;
            if (Mathf.Abs(v.x) > w)
            {
                w = Mathf.Abs(v.x);
            }
            if (Mathf.Abs(v.y) > h)
            {
                h = Mathf.Abs(v.y);
            }
        }
        w *= 2;
        h *= 2;
        w += margin;
        h += margin;
        rectTransform.sizeDelta = new Vector2(w, h);
    }

    void Update()
    {
        // A window faded below half alpha is treated as hidden and ignores the wheel.
        if(window.alpha < 0.5f)
        {
            return;
        }

        // While a dropdown's "Dropdown List" exists, the wheel is left to it and resizing pauses
        // too.
        if(GameObject.Find("Dropdown List"))
        {
            return;
        }

        ResizeRect();

        // check mouse coordinates
        Vector3 mp = mainCamera.ScreenToViewportPoint(Input.mousePosition);
        // Viewport coordinates outside 0..1 mean the mouse is outside the game view.
        if (mp.x < 0 || mp.x > 1 || mp.y < 0 || mp.y > 1)
        {
            return;
        }
        if (!EventSystem.current.IsPointerOverGameObject())
        {
            return;
        }

        // Only x is compared, since every scale change in this class is uniform.
        if (Input.mouseScrollDelta.y > 0 && transform.localScale.x < maxZoom)
        {
            ZoomIn();
        }

        if (Input.mouseScrollDelta.y < 0 && transform.localScale.x > minZoom)
        {
            ZoomOut();
        }
    }

    private void ZoomOut()
    {
        Vector2 localpoint;
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, Input.mousePosition, null, out localpoint))
            return;

        Vector2 normalized = Rect.PointToNormalized(rectTransform.rect, localpoint);

        // Example: at 0.45 with step 0.1 the scale drops to 0.35 and is clamped to minZoom 0.4.
        transform.localScale += Vector3.one * -step;
        if (transform.localScale.x < minZoom)
            transform.localScale = Vector3.one * minZoom;
    }

    private void ZoomIn()
    {
        Vector2 localpoint;
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, Input.mousePosition, null, out localpoint))
            return;

        Vector2 normalized = Rect.PointToNormalized(rectTransform.rect, localpoint);
        transform.localScale += Vector3.one * step;
        if (transform.localScale.x > maxZoom)
            transform.localScale = Vector3.one * maxZoom;

        // The scroll position is taken from the cursor's normalized point, measured before
        // scaling.
        scrollRect.verticalNormalizedPosition = normalized.y;
        scrollRect.horizontalNormalizedPosition = normalized.x;
    }
}
