// Stand-in for the Unity engine: UnityEngine.UI controls (Selectable, Button, Toggle, ToggleGroup, InputField, Dropdown, Scrollbar, ScrollRect) as data whose events fire as the engine fires them.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor;
    }

    public class Selectable : UIBehaviour, IPointerDownHandler
    {
        public bool interactable = true;
        public ColorBlock colors = new ColorBlock { normalColor = Color.white };

        // Interactable unless an enabled CanvasGroup above turns interaction off.
        public bool IsInteractable()
        {
            if (!interactable) return false;
            foreach (CanvasGroup g in GetComponentsInParent<CanvasGroup>())
                if (g.enabled && !g.interactable) return false;
            return true;
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsInteractable() && eventData.m_EventSystem)
                eventData.m_EventSystem.SetSelectedGameObject(gameObject, eventData);
        }

        internal bool Clickable(PointerEventData e)
        {
            return e.button == PointerEventData.InputButton.Left && isActiveAndEnabled && IsInteractable();
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (Clickable(eventData)) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] ToggleGroup m_Group;
        [SerializeField] bool m_IsOn;

        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                m_Group = value;
                if (m_IsOn && value != null) value.TurnOthersOff(this, true);
            }
        }

        public bool isOn { get { return m_IsOn; } set { Set(value, true); } }
        public void SetIsOnWithoutNotify(bool value) { Set(value, false); }

        internal void Set(bool value, bool notify)
        {
            if (m_IsOn == value) return;
            // The last toggle on in a group that does not allow switching off stays on.
            if (!value && m_Group != null && !m_Group.allowSwitchOff && !m_Group.AnyOtherOn(this)) return;
            m_IsOn = value;
            if (value && m_Group != null) m_Group.TurnOthersOff(this, notify);
            if (notify) onValueChanged.Invoke(value);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (Clickable(eventData)) isOn = !isOn;
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff;

        // The active toggles whose group is this one.
        List<Toggle> Members() { return new List<Toggle>(FindObjectsOfType<Toggle>()).FindAll(t => t.group == this); }

        internal bool AnyOtherOn(Toggle toggle) { return Members().Exists(t => t != toggle && t.isOn); }

        internal void TurnOthersOff(Toggle toggle, bool notify)
        {
            foreach (Toggle t in Members())
                if (t != toggle && t.isOn) t.Set(false, notify);
        }
    }

    public class InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        /// <summary>
        /// Nothing in this stub invokes onEndEdit, unlike Unity, where it fires when editing ends
        /// or the text is submitted.
        /// </summary>
        public SubmitEvent onEndEdit = new SubmitEvent();

        public string text
        {
            get { return m_Text; }
            set
            {
                value ??= "";
                if (m_Text == value) return;
                m_Text = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Dropdown : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        [Serializable]
        public class OptionData
        {
            public string text;

            public OptionData(string text) { this.text = text; }
        }

        public List<OptionData> options = new List<OptionData>();
        public Text captionText;
        public DropdownEvent onValueChanged = new DropdownEvent();
        [SerializeField] int m_Value;
        GameObject m_List, m_Blocker;

        public int value { get { return m_Value; } set { Set(value, true); } }
        public void SetValueWithoutNotify(int input) { Set(input, false); }

        void Set(int v, bool notify)
        {
            if (v == m_Value || options.Count == 0) return;
            m_Value = Mathf.Clamp(v, 0, options.Count - 1);
            RefreshShownValue();
            if (notify) onValueChanged.Invoke(m_Value);
        }

        public void RefreshShownValue()
        {
            if (captionText != null) captionText.text = m_Value < options.Count ? options[m_Value].text : "";
        }

        public void AddOptions(List<string> options)
        {
            foreach (string o in options) this.options.Add(new OptionData(o));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (Clickable(eventData)) Show();
        }

        static GameObject UIObject(string name, Transform parent, Vector2 size)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            ((RectTransform)go.transform).sizeDelta = size;
            return go;
        }

        // Under the root canvas: a screen-wide "Blocker" that closes on a click, then the "Dropdown List" with one
        // item per option stacked below the dropdown (a toggle, on for the current value, and its label).
        public void Show()
        {
            if (m_List != null || !isActiveAndEnabled || !IsInteractable()) return;
            Canvas[] canvases = GetComponentsInParent<Canvas>();
            Transform root = canvases.Length > 0 ? canvases[canvases.Length - 1].transform : transform;
            m_Blocker = UIObject("Blocker", root, ((RectTransform)root).rect.size);
            m_Blocker.transform.position = root.position;
            m_Blocker.AddComponent<Image>().color = Color.clear;
            m_Blocker.AddComponent<Button>().onClick.AddListener(Hide);
            Vector2 size = ((RectTransform)transform).rect.size;
            m_List = UIObject("Dropdown List", root, size);
            m_List.transform.position = transform.position;
            for (int i = 0; i < options.Count; i++)
            {
                GameObject item = UIObject("Item " + i + ": " + options[i].text, m_List.transform, size);
                item.transform.localPosition = new Vector3(0f, -size.y * (i + 1), 0f);
                item.AddComponent<Image>();
                Toggle toggle = item.AddComponent<Toggle>();
                toggle.SetIsOnWithoutNotify(i == m_Value);
                Text label = UIObject("Item Label", item.transform, size).AddComponent<Text>();
                label.text = options[i].text;
                label.raycastTarget = false;
                int index = i;
                toggle.onValueChanged.AddListener(on => { value = index; Hide(); });
            }
        }

        /// <summary>
        /// The list and blocker are removed at once in this stub; Unity fades the list out and
        /// destroys it after a short delay.
        /// </summary>
        public void Hide()
        {
            foreach (GameObject go in new[] { m_List, m_Blocker })
            {
                if (go == null) continue;
                go.SetActive(false);
                Destroy(go);
            }
            m_List = m_Blocker = null;
        }
    }

    /// <summary>
    /// Pointer dragging and clicking on the bar are not handled in this stub, and it has no size or
    /// steps; Unity's Scrollbar moves its handle with the pointer.
    /// </summary>
    public class Scrollbar : Selectable
    {
        [Serializable]
        public class ScrollEvent : UnityEvent<float> { }

        [SerializeField] float m_Value;
        public ScrollEvent onValueChanged = new ScrollEvent();

        public float value { get { return m_Value; } set { Set(value, true); } }

        internal void Set(float v, bool notify)
        {
            v = Mathf.Clamp01(v);
            if (m_Value == v) return;
            m_Value = v;
            if (notify) onValueChanged.Invoke(v);
        }
    }

    /// <summary>
    /// Content here moves only through the normalized positions and the scrollbars, unlike Unity's
    /// ScrollRect, which also handles dragging, the scroll wheel, inertia and elastic movement.
    /// </summary>
    public class ScrollRect : UIBehaviour
    {
        public RectTransform content, viewport;
        public Scrollbar horizontalScrollbar, verticalScrollbar;
        UnityAction<float> m_OnH, m_OnV;

        public float horizontalNormalizedPosition { get { return GetNormalized(0); } set { SetNormalized(value, 0); } }
        public float verticalNormalizedPosition { get { return GetNormalized(1); } set { SetNormalized(value, 1); } }

        protected override void OnEnable()
        {
            m_OnH = v => SetNormalized(v, 0);
            m_OnV = v => SetNormalized(v, 1);
            if (horizontalScrollbar) horizontalScrollbar.onValueChanged.AddListener(m_OnH);
            if (verticalScrollbar) verticalScrollbar.onValueChanged.AddListener(m_OnV);
        }

        protected override void OnDisable()
        {
            if (horizontalScrollbar) horizontalScrollbar.onValueChanged.RemoveListener(m_OnH);
            if (verticalScrollbar) verticalScrollbar.onValueChanged.RemoveListener(m_OnV);
        }

        // Content and view extents along an axis, in the view's space.
        RectTransform Extents(int axis, out float viewMin, out float hidden, out float contentMin)
        {
            RectTransform view = viewport ? viewport : (RectTransform)transform;
            Vector3[] c = new Vector3[4];
            content.GetWorldCorners(c);
            Vector3 a = view.InverseTransformPoint(c[0]), b = view.InverseTransformPoint(c[2]);
            Rect vr = view.rect;
            viewMin = axis == 0 ? vr.xMin : vr.yMin;
            contentMin = Math.Min(a[axis], b[axis]);
            hidden = Math.Abs(b[axis] - a[axis]) - (axis == 0 ? vr.width : vr.height);
            return view;
        }

        float GetNormalized(int axis)
        {
            if (!content) return 0f;
            Extents(axis, out float viewMin, out float hidden, out float contentMin);
            if (hidden <= 0f) return viewMin > contentMin ? 1f : 0f;
            return (viewMin - contentMin) / hidden;
        }

        // Moves the content so that the given share of its hidden length lies before the view.
        void SetNormalized(float value, int axis)
        {
            if (!content) return;
            RectTransform view = Extents(axis, out float viewMin, out float hidden, out float contentMin);
            Vector3 d = Vector3.zero;
            d[axis] = viewMin - value * hidden - contentMin;
            content.position += view.TransformVector(d);
            Scrollbar bar = axis == 0 ? horizontalScrollbar : verticalScrollbar;
            if (bar) bar.Set(value, false);
        }
    }
}
