// Stand-in for the Unity engine: Object, Component, Behaviour, MonoBehaviour, ScriptableObject and Instantiate's hierarchy clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextId;
        internal bool m_Destroyed;
        internal string m_Name;
        int m_Id;

        public string name
        {
            get { return this is Component c && c.m_GameObject != null ? c.m_GameObject.m_Name : m_Name; }
            set { if (this is Component c && c.m_GameObject != null) c.m_GameObject.m_Name = value; else m_Name = value; }
        }

        public int GetInstanceID()
        {
            // The ID is handed out lazily on the first call here, counting up from 1, so the order
            // of calls decides the numbers; Unity gives every object its ID when the object is
            // created, and those IDs can be negative.
            if (m_Id == 0) m_Id = ++s_NextId;
            return m_Id;
        }

        public override string ToString() { return this ? name + " (" + GetType().FullName + ")" : "null"; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && !this; }
        /// <summary>
        /// This stub hashes by reference identity, while Unity's GetHashCode returns the instance
        /// ID.
        /// </summary>
        public override int GetHashCode() { return RuntimeHelpers.GetHashCode(this); }

        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.m_Destroyed, bn = b is null || b.m_Destroyed;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !(o is null) && !o.m_Destroyed; }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (!obj) return;
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
            EngineHost.s_PendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }
        public static void DestroyImmediate(Object obj) { DestroyNow(obj); }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Component c) c.DestroyComponent();
            else obj.m_Destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            go.transform.root.gameObject.m_Scene = SceneManagement.SceneManager.s_DontDestroy;
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Clone(original, parent, false, null, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Clone(original, parent, true, position, rotation); }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T), false); }
        public static Object FindObjectOfType(Type type) { return FindObjectOfType(type, false); }
        public static Object FindObjectOfType(Type type, bool includeInactive)
        {
            foreach (Object o in Find(type, includeInactive)) return o;
            return null;
        }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType<T>(false); }
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            List<T> r = new List<T>();
            foreach (Object o in Find(typeof(T), includeInactive)) r.Add((T)o);
            return r.ToArray();
        }
        public static Object[] FindObjectsOfType(Type type) { return FindObjectsOfType(type, false); }
        public static Object[] FindObjectsOfType(Type type, bool includeInactive) { return new List<Object>(Find(type, includeInactive)).ToArray(); }

        static IEnumerable<Object> Find(Type type, bool includeInactive)
        {
            foreach (GameObject go in GameObject.s_All.ToArray())
            {
                if (go.m_Destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) { yield return go; continue; }
                foreach (Component c in go.m_Components.ToArray())
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
            }
            if (!typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
                foreach (ScriptableObject so in ScriptableObject.s_All.ToArray())
                    if (so && type.IsInstanceOfType(so)) yield return so;
        }

        // Instantiate: clone hierarchies and remap references that point inside the original hierarchy.
        static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                // The copy is made without running any constructor or field initializer, so every
                // value it holds comes from CopyFields; Unity runs the script's constructor on the
                // objects it instantiates.
                Object copy = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
                Dictionary<object, object> m = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
                m[original] = copy;
                CopyFields(original, copy, m);
                copy.m_Name = original.m_Name + "(Clone)";
                if (copy is ScriptableObject so) ScriptableObject.s_All.Add(so);
                return copy;
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = CloneTree(srcGo, map);
            foreach (KeyValuePair<object, object> kv in new List<KeyValuePair<object, object>>(map))
                if (kv.Key is Component src && !(src is Transform))
                    CopyFields(src, kv.Value, map);
            root.m_Name = srcGo.m_Name + "(Clone)";
            Transform t = root.transform, st = srcGo.transform;
            if (parent != null) t.SetParent(parent, false);
            if (pos.HasValue) { t.position = pos.Value; t.rotation = rot.Value; }
            else if (parent == null || worldStays) { t.position = st.position; t.rotation = st.rotation; }
            if (srcGo.m_ActiveSelf) root.SetActive(true);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            GameObject go = new GameObject(src.transform.GetType(), src.m_Name);
            map[src] = go;
            go.m_ActiveSelf = false;
            go.m_Tag = src.m_Tag;
            go.layer = src.layer;
            Transform st = src.transform, t = go.transform;
            map[st] = t;
            t.CopyLocal(st);
            foreach (Component c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                // Cloned components are likewise created without running a constructor, so their
                // state comes only from the field copy in Clone.
                Component n = (Component)RuntimeHelpers.GetUninitializedObject(c.GetType());
                map[c] = n;
                go.Attach(n);
            }
            foreach (Transform child in st.m_Children)
            {
                if (child.gameObject.m_Destroyed) continue;
                GameObject cc = CloneTree(child.gameObject, map);
                cc.transform.SetParent(t, false);
                cc.m_ActiveSelf = child.gameObject.m_ActiveSelf;
            }
            return go;
        }

        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        static FieldInfo[] FieldsOf(Type t)
        {
            if (s_Fields.TryGetValue(t, out FieldInfo[] f)) return f;
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type b = t; b != null && b != typeof(object); b = b.BaseType)
                foreach (FieldInfo fi in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    list.Add(fi);
            return s_Fields[t] = list.ToArray();
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in FieldsOf(src.GetType()))
            {
                Type decl = f.DeclaringType;
                if (decl == typeof(Object) || decl == typeof(Component) || decl == typeof(MonoBehaviour)) continue;
                // Every instance field is copied, including private fields without SerializeField,
                // dictionaries and other types Unity does not serialize; Unity's Instantiate
                // copies only serialized fields.
                f.SetValue(dst, Remap(f.GetValue(src), map));
            }
        }

        static object Remap(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (map.TryGetValue(v, out object m)) return m;
            Type t = v.GetType();
            if (v is Object || t.IsPrimitive || t.IsEnum || v is string) return v;
            if (t.IsValueType)
            {
                if (!t.IsDefined(typeof(SerializableAttribute), false) || t.Namespace == "UnityEngine" || (t.Namespace ?? "").StartsWith("System")) return v;
                object box = RuntimeHelpers.GetUninitializedObject(t);
                CopyFields(v, box, map);
                return box;
            }
            if (v is Delegate) return null;
            if (v is Array a)
            {
                Array na = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = na;
                for (int i = 0; i < a.Length; i++) na.SetValue(Remap(a.GetValue(i), map), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList nl = (IList)Activator.CreateInstance(t);
                map[v] = nl;
                foreach (object o in (IList)v) if (!(o is Delegate)) nl.Add(Remap(o, map));
                return nl;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                IDictionary nd = (IDictionary)Activator.CreateInstance(t);
                map[v] = nd;
                foreach (DictionaryEntry e in (IDictionary)v) nd[Remap(e.Key, map)] = Remap(e.Value, map);
                return nd;
            }
            if (t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System"))
            {
                object n = RuntimeHelpers.GetUninitializedObject(t);
                map[v] = n;
                CopyFields(v, n, map);
                return n;
            }
            // Any other reference, such as an instance of a class without Serializable, is shared
            // between the original and the clone; Unity does not serialize such fields, so it
            // never carries them over to the clone.
            return v;
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;
        internal bool m_Awoken, m_Live, m_Started;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject?.transform; } }
        public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }
        public bool CompareTag(string t) { return m_GameObject.CompareTag(t); }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(false); }
        public T[] GetComponentsInParent<T>() { return m_GameObject.GetComponentsInParent<T>(false); }

        public void SendMessage(string methodName) { m_GameObject.SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { m_GameObject.SendMessage(methodName, value, options); }
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { m_GameObject.BroadcastMessage(methodName, parameter, options); }

        internal virtual bool IsEnabledFlag { get { return true; } }

        // Awake (once, when first active) then the enabled state.
        internal void Activate()
        {
            if (m_Destroyed) return;
            if (!m_Awoken)
            {
                m_Awoken = true;
                PlayerLoop.Send(this, "Awake");
            }
            Sync();
        }

        internal void Sync()
        {
            if (!m_Awoken) return;
            bool want = !m_Destroyed && m_GameObject != null && m_GameObject.activeInHierarchy && IsEnabledFlag;
            if (want == m_Live) return;
            m_Live = want;
            PlayerLoop.Send(this, want ? "OnEnable" : "OnDisable");
            if (!want && this is MonoBehaviour mb && (m_Destroyed || !m_GameObject.activeInHierarchy)) mb.StopAllCoroutines();
        }

        internal void DestroyComponent()
        {
            if (m_Destroyed) return;
            if (m_Live) { m_Live = false; PlayerLoop.Send(this, "OnDisable"); }
            if (this is MonoBehaviour mb) { mb.StopAllCoroutines(); mb.CancelInvoke(); }
            if (m_Awoken) PlayerLoop.Send(this, "OnDestroy");
            m_Destroyed = true;
            m_GameObject?.m_Components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        internal bool m_Disabled;

        public bool enabled
        {
            get { return !m_Disabled; }
            set
            {
                if (m_Disabled == !value) return;
                m_Disabled = !value;
                Sync();
            }
        }
        public bool isActiveAndEnabled { get { return !m_Disabled && m_GameObject != null && m_GameObject.activeInHierarchy; } }
        internal override bool IsEnabledFlag { get { return !m_Disabled; } }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_GameObject == null || !m_GameObject.activeInHierarchy || m_Destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return PlayerLoop.Start(this, routine, null);
        }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in PlayerLoop.s_Routines) if (c.m_Owner == this && c.m_Root == routine) c.m_Done = true;
        }
        public void StopAllCoroutines()
        {
            foreach (Coroutine c in PlayerLoop.s_Routines) if (c.m_Owner == this) c.m_Done = true;
        }

        public void CancelInvoke() { PlayerLoop.s_Invokes.RemoveAll(i => i.owner == this); }
    }

    public class ScriptableObject : Object
    {
        internal static readonly List<ScriptableObject> s_All = new List<ScriptableObject>();
    }
}
