// Stand-in for the Unity engine: Canvas, CanvasGroup, RectTransformUtility and the text measuring types (screen rectangles computed from RectTransforms, nothing is drawn).
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>
    /// Works out which UI rectangles a screen point lands on and how hits sort: Hit walks a
    /// RectTransform's ancestors to gather canvas, raycaster and CanvasGroup state, then
    /// RectTransformUtility.Intersect, which first refits root overlay canvases to the screen,
    /// casts the point onto the rectangle's plane. Unity's RenderMode also has ScreenSpaceCamera
    /// (1), which is absent here.
    /// </summary>
    public enum RenderMode { ScreenSpaceOverlay = 0, WorldSpace = 2 }

    /// <summary>
    /// Unity's TextAnchor has MiddleCenter at 4, which this stub leaves out, so MiddleRight still
    /// keeps Unity's value of 5.
    /// </summary>
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleRight = 5, LowerLeft, LowerCenter, LowerRight }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;
        public int sortingOrder;

        // Root overlay canvases cover the screen: centred on it, sized to it, scale 1 (world units are pixels).
        internal static void FitRoots()
        {
            foreach (Canvas c in FindObjectsOfType<Canvas>())
            {
                if (c.renderMode != RenderMode.ScreenSpaceOverlay || !c.enabled) continue;
                Transform p = c.transform.parent;
                if (p != null && p.GetComponentInParent<Canvas>() != null) continue;
                RectTransform rt = (RectTransform)c.transform;
                rt.sizeDelta = new Vector2(Screen.width, Screen.height);
                rt.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
                rt.rotation = Quaternion.identity;
                rt.localScale = Vector3.one;
            }
        }

        // Sort key of a raycast hit: overlay before camera canvases, higher sortingOrder first, nearer first across
        // canvases, then the later object in hierarchy order (children before parents, last sibling first).
        internal sealed class HitKey : IComparable<HitKey>
        {
            internal bool overlay;
            internal int order;
            internal float distance;
            internal Canvas root;
            internal List<int> path = new List<int>();

            public int CompareTo(HitKey o)
            {
                if (overlay != o.overlay) return overlay ? -1 : 1;
                if (order != o.order) return o.order.CompareTo(order);
                if (root != o.root && distance != o.distance) return distance.CompareTo(o.distance);
                for (int i = 0; i < path.Count && i < o.path.Count; i++)
                    if (path[i] != o.path[i]) return o.path[i].CompareTo(path[i]);
                return o.path.Count.CompareTo(path.Count);
            }
        }

        // An enabled Graphic with raycastTarget under an enabled canvas, or any other object under a canvas that
        // carries a GraphicRaycaster, hit when its rectangle contains the screen point; CanvasGroups may block.
        internal static bool Hit(RectTransform rt, Vector2 screen, out RaycastResult result, out HitKey key)
        {
            result = new RaycastResult();
            key = new HitKey();
            Graphic g = rt.GetComponent<Graphic>();
            if (g != null && (!g.enabled || !g.raycastTarget)) return false;
            bool raycaster = false;
            for (Transform t = rt; t != null; t = t.parent)
            {
                key.path.Insert(0, t.parent == null ? GameObject.s_All.IndexOf(t.gameObject) : t.GetSiblingIndex());
                Canvas c = t.GetComponent<Canvas>();
                if (c != null)
                {
                    if (!c.enabled) return false;
                    key.root = c;
                }
                GraphicRaycaster gr = t.GetComponent<GraphicRaycaster>();
                if (t != rt && gr != null && gr.enabled) raycaster = true;
                CanvasGroup cg = t.GetComponent<CanvasGroup>();
                if (cg != null && cg.enabled && !cg.blocksRaycasts) return false;
            }
            if (key.root == null || (g == null && (!raycaster || rt.GetComponent<Canvas>() != null))) return false;
            key.overlay = key.root.renderMode == RenderMode.ScreenSpaceOverlay;
            key.order = key.root.sortingOrder;
            Camera cam = key.overlay ? null : key.root.worldCamera ? key.root.worldCamera : Camera.main;
            if (!RectTransformUtility.Intersect(rt, screen, cam, out Vector3 world, out float dist)) return false;
            if (!rt.rect.Contains((Vector2)rt.InverseTransformPoint(world))) return false;
            key.distance = dist;
            result.gameObject = rt.gameObject;
            result.distance = dist;
            result.worldPosition = world;
            result.screenPosition = screen;
            return true;
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    public static class RectTransformUtility
    {
        // Where the screen point's ray meets the rectangle's plane: straight along +z without a camera, else the camera's ray.
        internal static bool Intersect(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint, out float distance)
        {
            // Unity's RectTransformUtility does not resize canvases, but this stub refits root
            // overlay canvases on every call so their rectangles follow the current screen size.
            Canvas.FitRoots();
            Vector3 origin = new Vector3(screenPoint.x, screenPoint.y, 0f), dir = Vector3.forward;
            if (cam != null)
            {
                Ray ray = cam.ScreenPointToRay(screenPoint);
                origin = ray.origin;
                dir = ray.direction.normalized;
            }
            Vector3 n = rect.rotation * Vector3.forward;
            float denom = Vector3.Dot(dir, n);
            distance = Math.Abs(denom) < 1e-6f ? 0f : Vector3.Dot(rect.position - origin, n) / denom;
            worldPoint = origin + dir * distance;
            if (cam == null) distance = 0f;
            return Math.Abs(denom) >= 1e-6f && distance >= 0f;
        }

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            return Intersect(rect, screenPoint, cam, out worldPoint, out float d);
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            bool hit = Intersect(rect, screenPoint, cam, out Vector3 world, out float d);
            localPoint = hit ? (Vector2)rect.InverseTransformPoint(world) : Vector2.zero;
            return hit;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) { return RectangleContainsScreenPoint(rect, screenPoint, null); }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local) && rect.rect.Contains(local);
        }
    }

    public struct TextGenerationSettings
    {
        public int fontSize;
        public bool richText;
    }

    public class TextGenerator
    {
        // Width of the widest line, half the font size per visible character (rich-text tags do not count).
        public float GetPreferredWidth(string str, TextGenerationSettings settings)
        {
            string plain = settings.richText ? Regex.Replace(str ?? "", "<[^>]*>", "") : str ?? "";
            int widest = 0;
            foreach (string line in plain.Split('\n')) widest = Math.Max(widest, line.Length);
            // Unity measures with the font's glyph metrics, whereas here a 3-character line at
            // fontSize 20 gives 3 * 20 * 0.5 = 30.
            return widest * settings.fontSize * 0.5f;
        }
    }
}
