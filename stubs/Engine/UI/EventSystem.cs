// Stand-in for the Unity engine: UnityEngine.EventSystems (EventSystem with pointer processing from Input, RaycastAll over RectTransform rectangles, ExecuteEvents, handler interfaces).
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
    }

    public class BaseEventData
    {
        internal readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
    }

    public class PointerEventData : BaseEventData
    {
        /// <summary>
        /// Only Left is named here; Unity also has Right and Middle, which Update reaches by
        /// casting 1 and 2.
        /// </summary>
        public enum InputButton { Left = 0 }

        public InputButton button;
        public Vector2 position, delta, pressPosition, scrollDelta;
        public GameObject pointerEnter, pointerPress, rawPointerPress, pointerDrag;
        public RaycastResult pointerCurrentRaycast, pointerPressRaycast;
        public bool eligibleForClick, dragging;

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    /// <summary>
    /// Unity's RaycastResult also holds the raycaster module, depth, sorting layer and order and a
    /// world normal; only these four fields are kept.
    /// </summary>
    public struct RaycastResult
    {
        public GameObject gameObject;
        public float distance;
        public Vector3 worldPosition;
        public Vector2 screenPosition;
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static readonly EventFunction<IPointerEnterHandler> pointerEnterHandler = (h, e) => h.OnPointerEnter((PointerEventData)e);
        public static readonly EventFunction<IPointerExitHandler> pointerExitHandler = (h, e) => h.OnPointerExit((PointerEventData)e);
        public static readonly EventFunction<IPointerDownHandler> pointerDownHandler = (h, e) => h.OnPointerDown((PointerEventData)e);
        public static readonly EventFunction<IPointerUpHandler> pointerUpHandler = (h, e) => h.OnPointerUp((PointerEventData)e);
        public static readonly EventFunction<IPointerClickHandler> pointerClickHandler = (h, e) => h.OnPointerClick((PointerEventData)e);
        public static readonly EventFunction<IBeginDragHandler> beginDragHandler = (h, e) => h.OnBeginDrag((PointerEventData)e);
        public static readonly EventFunction<IDragHandler> dragHandler = (h, e) => h.OnDrag((PointerEventData)e);
        public static readonly EventFunction<IEndDragHandler> endDragHandler = (h, e) => h.OnEndDrag((PointerEventData)e);
        public static readonly EventFunction<IDropHandler> dropHandler = (h, e) => h.OnDrop((PointerEventData)e);
        public static readonly EventFunction<IScrollHandler> scrollHandler = (h, e) => h.OnScroll((PointerEventData)e);
        public static readonly EventFunction<ISelectHandler> selectHandler = (h, e) => h.OnSelect(e);
        public static readonly EventFunction<IDeselectHandler> deselectHandler = (h, e) => h.OnDeselect(e);

        // The enabled components of the object that implement T (components that are no Behaviour always count).
        static List<T> Handlers<T>(GameObject go)
        {
            List<T> r = new List<T>();
            if (go == null) return r;
            foreach (Component c in go.GetComponents<Component>())
                if (c is T h && (!(c is Behaviour b) || b.isActiveAndEnabled)) r.Add(h);
            return r;
        }

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            List<T> handlers = Handlers<T>(target);
            foreach (T h in handlers)
            {
                try { functor(h, eventData); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return handlers.Count > 0;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
                if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
            return null;
        }

        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler { return Handlers<T>(go).Count > 0; }

        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
                if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
            return null;
        }
    }

    public class BaseInput : UIBehaviour
    {
        public virtual Vector2 mousePosition { get { return Input.mousePosition; } }
        public virtual Vector2 mouseScrollDelta { get { return Input.mouseScrollDelta; } }
        public virtual bool GetMouseButtonDown(int button) { return Input.GetMouseButtonDown(button); }
        public virtual bool GetMouseButtonUp(int button) { return Input.GetMouseButtonUp(button); }
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        public BaseInput inputOverride;
    }

    /// <summary>
    /// Empty here, unlike Unity, where this module turns input into pointer events; in this stub
    /// EventSystem.Update does that itself, with or without this component.
    /// </summary>
    public class StandaloneInputModule : BaseInputModule { }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();

        public int pixelDragThreshold = 10;
        GameObject m_Selected;
        PointerEventData[] m_Pointers;

        public static EventSystem current
        {
            get { s_Systems.RemoveAll(s => !s); return s_Systems.Count > 0 ? s_Systems[0] : null; }
            set
            {
                if (!value || !s_Systems.Remove(value)) return;
                s_Systems.Insert(0, value);
            }
        }

        protected override void OnEnable() { s_Systems.Add(this); }
        protected override void OnDisable() { s_Systems.Remove(this); }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            // Unity also guards against a nested call from a select or deselect handler and logs
            // an error; this stub has no such guard.
            if (selected == m_Selected) return;
            ExecuteEvents.Execute(m_Selected, pointer, ExecuteEvents.deselectHandler);
            m_Selected = selected;
            ExecuteEvents.Execute(selected, pointer, ExecuteEvents.selectHandler);
        }

        // Whether the mouse is over a UI object now (a fresh raycast at the input's mouse position).
        public bool IsPointerOverGameObject()
        {
            // Unity instead asks the current input module whether the last processed mouse pointer
            // is over an object, and has an overload taking a pointer id.
            List<RaycastResult> r = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = CurrentInput().mousePosition }, r);
            return r.Count > 0;
        }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            // Unity queries only registered raycasters, such as a canvas's GraphicRaycaster; here
            // every RectTransform is tested through Canvas.Hit, so no raycaster component is
            // needed.
            Canvas.FitRoots();
            List<KeyValuePair<RaycastResult, Canvas.HitKey>> hits = new List<KeyValuePair<RaycastResult, Canvas.HitKey>>();
            foreach (RectTransform rt in FindObjectsOfType<RectTransform>())
                if (Canvas.Hit(rt, eventData.position, out RaycastResult r, out Canvas.HitKey key))
                    hits.Add(new KeyValuePair<RaycastResult, Canvas.HitKey>(r, key));
            hits.Sort((a, b) => a.Value.CompareTo(b.Value));
            foreach (KeyValuePair<RaycastResult, Canvas.HitKey> h in hits) raycastResults.Add(h.Key);
        }

        BaseInput CurrentInput()
        {
            BaseInputModule module = GetComponent<BaseInputModule>();
            if (module && module.inputOverride) return module.inputOverride;
            BaseInput own = GetComponent<BaseInput>();
            return own ? own : gameObject.AddComponent<BaseInput>();
        }

        // One pointer per mouse button, driven from the input as the standalone input module does.
        protected virtual void Update()
        {
            // Unity's EventSystem instead ticks its input modules and lets the current one
            // process; here pointer handling is done inline, and touch, navigation, submit and
            // cancel events are not produced.
            if (current != this) return;
            BaseInput input = CurrentInput();
            if (m_Pointers == null)
            {
                m_Pointers = new PointerEventData[3];
                for (int i = 0; i < 3; i++) m_Pointers[i] = new PointerEventData(this) { button = (PointerEventData.InputButton)i, position = input.mousePosition };
            }
            PointerEventData left = m_Pointers[0];
            Vector2 pos = input.mousePosition;
            List<RaycastResult> results = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = pos }, results);
            RaycastResult hit = results.Count > 0 ? results[0] : new RaycastResult();
            GameObject over = hit.gameObject;
            foreach (PointerEventData e in m_Pointers)
            {
                e.delta = pos - e.position;
                e.position = pos;
                e.scrollDelta = e == left ? input.mouseScrollDelta : Vector2.zero;
                e.pointerCurrentRaycast = hit;
                if (input.GetMouseButtonDown((int)e.button)) Press(e, over);
                if (input.GetMouseButtonUp((int)e.button)) Release(e, over);
                if (e == left) Hover(e, over);
                Drag(e);
            }
            if (left.scrollDelta.sqrMagnitude > 0f)
                ExecuteEvents.ExecuteHierarchy(over, left, ExecuteEvents.scrollHandler);
        }

        void Press(PointerEventData e, GameObject over)
        {
            // Unity also updates clickCount and clickTime on press to detect double clicks; this
            // stub keeps neither.
            e.eligibleForClick = true;
            e.delta = Vector2.zero;
            e.dragging = false;
            e.pressPosition = e.position;
            e.pointerPressRaycast = e.pointerCurrentRaycast;
            if (ExecuteEvents.GetEventHandler<ISelectHandler>(over) != m_Selected) SetSelectedGameObject(null, e);
            GameObject pressed = ExecuteEvents.ExecuteHierarchy(over, e, ExecuteEvents.pointerDownHandler);
            e.pointerPress = pressed ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
            e.rawPointerPress = over;
            e.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
        }

        void Release(PointerEventData e, GameObject over)
        {
            ExecuteEvents.Execute(e.pointerPress, e, ExecuteEvents.pointerUpHandler);
            GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
            if (e.eligibleForClick && e.pointerPress != null && e.pointerPress == clickHandler)
                ExecuteEvents.Execute(e.pointerPress, e, ExecuteEvents.pointerClickHandler);
            if (e.pointerDrag != null && e.dragging)
                ExecuteEvents.ExecuteHierarchy(over, e, ExecuteEvents.dropHandler);
            e.eligibleForClick = false;
            e.pointerPress = null;
            e.rawPointerPress = null;
            if (e.pointerDrag != null && e.dragging)
                ExecuteEvents.Execute(e.pointerDrag, e, ExecuteEvents.endDragHandler);
            e.dragging = false;
            e.pointerDrag = null;
        }

        // Exit the objects left behind and enter the new ones, up to their common ancestor.
        void Hover(PointerEventData e, GameObject over)
        {
            if (e.pointerEnter == over) return;
            Transform common = null;
            for (Transform t = over != null ? over.transform : null; t != null && common == null; t = t.parent)
                if (e.pointerEnter != null && (e.pointerEnter.transform == t || e.pointerEnter.transform.IsChildOf(t))) common = t;
            for (Transform t = e.pointerEnter != null ? e.pointerEnter.transform : null; t != null && t != common; t = t.parent)
                ExecuteEvents.Execute(t.gameObject, e, ExecuteEvents.pointerExitHandler);
            e.pointerEnter = over;
            for (Transform t = over != null ? over.transform : null; t != null && t != common; t = t.parent)
                ExecuteEvents.Execute(t.gameObject, e, ExecuteEvents.pointerEnterHandler);
        }

        void Drag(PointerEventData e)
        {
            if (e.pointerDrag == null || e.delta.sqrMagnitude == 0f) return;
            // Unity's drag start also honours the pointer's useDragThreshold flag and sends
            // initializePotentialDrag on press; here the threshold always applies.
            if (!e.dragging && (e.pressPosition - e.position).sqrMagnitude >= pixelDragThreshold * pixelDragThreshold)
            {
                ExecuteEvents.Execute(e.pointerDrag, e, ExecuteEvents.beginDragHandler);
                e.dragging = true;
            }
            if (!e.dragging) return;
            if (e.pointerPress != e.pointerDrag)
            {
                ExecuteEvents.Execute(e.pointerPress, e, ExecuteEvents.pointerUpHandler);
                e.eligibleForClick = false;
                e.pointerPress = null;
                e.rawPointerPress = null;
            }
            ExecuteEvents.Execute(e.pointerDrag, e, ExecuteEvents.dragHandler);
        }
    }
}
