// Stand-in for the GILES level editor: the level file, the stand-in's own JSON format (objects under pb_Scene, the scene's ISerializable managers).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using GILES.Interface;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

#pragma warning disable SYSLIB0050, SYSLIB0051

namespace GILES.Serialization
{
    // Level objects: name, active, local pose, RectTransform flag, components, children. A component is
    // {"type", "fields"} (public and [SerializeField] fields) or, for ISerializable, {"type", "data"} (its
    // SerializationInfo entries), restored through its (SerializationInfo, StreamingContext) constructor.
    // Managers: ISerializable MonoBehaviours outside pb_Scene that take a copy of themselves (Controller.LoadJson,
    // LoadCBM, LoadPM); a loaded copy is built on a stand-in object and handed to the live one, then removed.
    internal class pb_LevelSerializer
    {
        static readonly StreamingContext Context = new StreamingContext(StreamingContextStates.All);
        const int MaxDepth = 10;

        readonly List<GameObject> nodes = new List<GameObject>();
        readonly Dictionary<GameObject, int> ids = new Dictionary<GameObject, int>();
        readonly List<GameObject> pseudo = new List<GameObject>();
        readonly Dictionary<string, GameObject> pseudoByPath = new Dictionary<string, GameObject>();
        bool inData, carrierMode;
        int depth;

        internal static JObject Save(Transform root)
        {
            pb_LevelSerializer s = new pb_LevelSerializer();
            foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
            {
                if (t == root) continue;
                s.ids[t.gameObject] = s.nodes.Count;
                s.nodes.Add(t.gameObject);
            }
            JArray objects = new JArray();
            foreach (Transform child in root)
                objects.Add(s.WriteNode(child.gameObject));
            JArray managers = new JArray();
            foreach (MonoBehaviour mb in Object.FindObjectsOfType<MonoBehaviour>())
                if (mb is ISerializable data && !s.ids.ContainsKey(mb.gameObject) && HandOver(mb.GetType()) != null)
                    managers.Add(new JObject { ["type"] = TypeName(mb.GetType()), ["go"] = mb.name, ["data"] = s.WriteInfo(data) });
            return new JObject { ["objects"] = objects, ["managers"] = managers };
        }

        internal static void Load(Transform root, JObject level)
        {
            pb_LevelSerializer s = new pb_LevelSerializer();
            GameObject staging = new GameObject("pb_Loading");
            staging.SetActive(false);
            List<KeyValuePair<GameObject, JObject>> built = new List<KeyValuePair<GameObject, JObject>>();
            foreach (JObject node in Items(level["objects"]))
                s.Build(node, staging.transform, null, built);
            foreach (KeyValuePair<GameObject, JObject> b in built)
                s.RestoreComponents(b.Key, b.Value["components"]);
            foreach (KeyValuePair<GameObject, JObject> b in built)
                b.Key.SetActive((bool?)b.Value["active"] ?? true);
            foreach (Transform t in staging.transform)
                t.SetParent(root, false);
            Object.DestroyImmediate(staging);

            s.carrierMode = true;
            List<Component> loaded = new List<Component>();
            foreach (JObject m in Items(level["managers"]))
            {
                Type type = FindType((string)m["type"]);
                if (type == null) continue;
                GameObject holder = s.Pseudo((string)m["go"], "manager:" + loaded.Count, null);
                loaded.Add(s.Carrier(holder, type, s.ReadInfo(type, m["data"])));
            }
            foreach (Component copy in loaded)
            {
                Component live = null;
                foreach (Object o in Object.FindObjectsOfType(copy.GetType()))
                    if (!s.pseudo.Contains(((Component)o).gameObject)) { live = (Component)o; break; }
                if (live == null) continue;
                try { HandOver(copy.GetType()).Invoke(live, new object[] { copy }); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
            foreach (GameObject p in s.pseudo)
                Object.DestroyImmediate(p);
        }

        // Writing

        JObject WriteNode(GameObject go)
        {
            Transform t = go.transform;
            JArray components = new JArray();
            foreach (Component c in go.GetComponents<Component>())
            {
                if (c is Transform) continue;
                JObject record = new JObject { ["type"] = TypeName(c.GetType()) };
                if (c is ISerializable data) record["data"] = WriteInfo(data);
                else record["fields"] = WriteFields(c);
                components.Add(record);
            }
            JArray children = new JArray();
            foreach (Transform child in t)
                children.Add(WriteNode(child.gameObject));
            JObject node = new JObject
            {
                ["name"] = go.name, ["active"] = go.activeSelf,
                ["pos"] = Vec(t.localPosition),
                ["rot"] = new JArray(t.localRotation.x, t.localRotation.y, t.localRotation.z, t.localRotation.w),
                ["scale"] = Vec(t.localScale),
                ["components"] = components, ["children"] = children
            };
            if (t is RectTransform) node["rect"] = true;
            return node;
        }

        JArray WriteInfo(ISerializable obj)
        {
            SerializationInfo info = new SerializationInfo(obj.GetType(), new FormatterConverter());
            try { obj.GetObjectData(info, Context); }
            catch (Exception e) { Debug.LogException(e); }
            bool was = inData;
            inData = true;
            JArray entries = new JArray();
            foreach (SerializationEntry e in info)
            {
                Type type = e.Value?.GetType() ?? e.ObjectType;
                entries.Add(new JObject { ["n"] = e.Name, ["t"] = TypeName(type), ["v"] = WriteValue(e.Value, type) ?? JValue.CreateNull() });
            }
            inData = was;
            return entries;
        }

        JObject WriteFields(object obj)
        {
            JObject fields = new JObject();
            if (++depth <= MaxDepth)
                foreach (FieldInfo f in SerializedFields(obj.GetType()))
                {
                    JToken value = WriteValue(f.GetValue(obj), f.FieldType);
                    if (value != null) fields[f.Name] = value;
                }
            depth--;
            return fields;
        }

        // Null means "not saved" (delegates, assets such as meshes and materials).
        JToken WriteValue(object value, Type declared)
        {
            if (value == null) return JValue.CreateNull();
            Type type = value.GetType();
            JToken body = WriteBody(value, type);
            if (body == null || type == declared) return body;
            return new JObject { ["$t"] = TypeName(type), ["$v"] = body };
        }

        JToken WriteBody(object value, Type type)
        {
            if (value is string || type.IsPrimitive || value is decimal) return new JValue(value);
            if (type.IsEnum) return new JValue(Convert.ToInt64(value));
            if (value is Delegate || value is Type) return null;
            if (value is GameObject go) return go ? WriteRef(go, null) : JValue.CreateNull();
            if (value is Component c)
            {
                if (!c) return JValue.CreateNull();
                if (ids.ContainsKey(c.gameObject)) return WriteRef(c.gameObject, c);
                if (inData && c is ISerializable data) return new JObject { ["$go"] = c.name, ["$path"] = PathOf(c.transform), ["pos"] = Vec(c.transform.localPosition), ["data"] = WriteInfo(data) };
                return WriteRef(c.gameObject, null);
            }
            if (value is Object) return null;
            // Dictionaries are written here as an array of [key, value] pairs, unlike the engine's
            // serializer, which does not save dictionary fields at all.
            if (value is IDictionary dict)
            {
                Type[] args = type.IsGenericType ? type.GetGenericArguments() : new[] { typeof(object), typeof(object) };
                JArray pairs = new JArray();
                foreach (DictionaryEntry e in dict)
                    pairs.Add(new JArray(WriteValue(e.Key, args[0]) ?? JValue.CreateNull(), WriteValue(e.Value, args[1]) ?? JValue.CreateNull()));
                return pairs;
            }
            if (value is IList list)
            {
                Type element = ElementType(type);
                JArray items = new JArray();
                foreach (object item in list)
                    items.Add(WriteValue(item, element) ?? JValue.CreateNull());
                return items;
            }
            return WriteFields(value);
        }

        JObject WriteRef(GameObject go, Component c)
        {
            if (!ids.TryGetValue(go, out int id))
                return new JObject { ["$go"] = go.name, ["$path"] = PathOf(go.transform), ["pos"] = Vec(go.transform.localPosition) };
            JObject r = new JObject { ["$ref"] = id };
            if (c != null) r["$c"] = Array.IndexOf(Exact(go, c.GetType()), c);
            return r;
        }

        // Reading

        void Build(JObject node, Transform parent, GameObject existing, List<KeyValuePair<GameObject, JObject>> built)
        {
            string name = (string)node["name"] ?? "";
            GameObject go = existing;
            if (go == null && parent.parent == null)
            {
                GameObject prefab = FindPrefab(name.Replace("(Clone)", ""));
                if (prefab != null) go = Object.Instantiate(prefab, parent);
            }
            if (go == null)
            {
                go = (bool?)node["rect"] == true ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
                go.transform.SetParent(parent, false);
            }
            go.name = name;
            Transform t = go.transform;
            t.localPosition = ReadVec(node["pos"], Vector3.zero);
            if (node["rot"] is JArray r && r.Count == 4)
                t.localRotation = new Quaternion((float)r[0], (float)r[1], (float)r[2], (float)r[3]);
            t.localScale = ReadVec(node["scale"], Vector3.one);
            nodes.Add(go);
            built.Add(new KeyValuePair<GameObject, JObject>(go, node));
            List<Transform> unused = new List<Transform>();
            foreach (Transform child in t) unused.Add(child);
            foreach (JObject childNode in Items(node["children"]))
            {
                Transform match = unused.Find(c => c.name == (string)childNode["name"]);
                if (match != null) unused.Remove(match);
                Build(childNode, t, match != null ? match.gameObject : null, built);
            }
        }

        void RestoreComponents(GameObject go, JToken records)
        {
            Dictionary<Type, int> counts = new Dictionary<Type, int>();
            foreach (JObject record in Items(records))
            {
                Type type = FindType((string)record["type"]);
                if (type == null || !typeof(Component).IsAssignableFrom(type)) { Debug.LogWarning("Level: unknown component " + record["type"]); continue; }
                counts.TryGetValue(type, out int k);
                counts[type] = k + 1;
                Component[] present = Exact(go, type);
                Component c = k < present.Length ? present[k] : null;
                if (record["data"] != null)
                {
                    if (c == null)
                    {
                        c = (Component)RuntimeHelpers.GetUninitializedObject(type);
                        go.Attach(c);
                    }
                    Construct(c, type, ReadInfo(type, record["data"]));
                }
                else
                {
                    if (c == null) c = go.AddComponent(type);
                    if (c != null && record["fields"] is JObject fields) ReadFields(c, fields);
                }
            }
        }

        // A loaded copy of an ISerializable component: attached without Awake (the engine never runs it), then constructed.
        Component Carrier(GameObject holder, Type type, SerializationInfo info)
        {
            Component c = (Component)RuntimeHelpers.GetUninitializedObject(type);
            holder.Attach(c);
            Construct(c, type, info);
            return c;
        }

        static void Construct(Component c, Type type, SerializationInfo info)
        {
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                new[] { typeof(SerializationInfo), typeof(StreamingContext) }, null);
            if (ctor == null) { Debug.LogWarning("Level: " + type.Name + " has no serialization constructor"); return; }
            try { ctor.Invoke(c, new object[] { info, Context }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        SerializationInfo ReadInfo(Type type, JToken entries)
        {
            SerializationInfo info = new SerializationInfo(type, new FormatterConverter());
            foreach (JObject e in Items(entries))
            {
                Type t = FindType((string)e["t"]) ?? typeof(object);
                try { info.AddValue((string)e["n"], ReadValue(e["v"], t), t); }
                catch (Exception ex) { Debug.LogWarning("Level: " + e["n"] + ": " + ex.Message); }
            }
            return info;
        }

        void ReadFields(object target, JObject fields)
        {
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                if (!fields.TryGetValue(f.Name, out JToken token)) continue;
                try
                {
                    object current = f.GetValue(target);
                    if (current != null && !f.FieldType.IsValueType && token is JObject o && o["$t"] == null && IsPlain(f.FieldType))
                        ReadFields(current, o);
                    else
                        f.SetValue(target, ReadValue(token, f.FieldType));
                }
                catch (Exception e) { Debug.LogWarning("Level: " + f.Name + ": " + e.Message); }
            }
        }

        object ReadValue(JToken token, Type declared)
        {
            if (token == null || token.Type == JTokenType.Null) return null;
            if (token is JObject tagged && tagged["$t"] != null)
            {
                Type actual = FindType((string)tagged["$t"]);
                return actual == null ? null : ReadValue(tagged["$v"], actual);
            }
            Type type = Nullable.GetUnderlyingType(declared) ?? declared;
            if (type == typeof(string)) return (string)token;
            if (type.IsEnum) return Enum.ToObject(type, (long)token);
            if (type.IsPrimitive || type == typeof(decimal)) return token.ToObject(type);
            if (type == typeof(GameObject)) return ReadGameObject((JObject)token);
            if (typeof(Component).IsAssignableFrom(type)) return ReadComponent((JObject)token, type);
            if (typeof(Object).IsAssignableFrom(type) || typeof(Delegate).IsAssignableFrom(type)) return null;
            if (type.IsArray)
            {
                JArray items = (JArray)token;
                Array array = Array.CreateInstance(type.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++) array.SetValue(ReadValue(items[i], type.GetElementType()), i);
                return array;
            }
            if (typeof(IDictionary).IsAssignableFrom(type))
            {
                IDictionary dict = (IDictionary)Activator.CreateInstance(type);
                Type[] args = type.IsGenericType ? type.GetGenericArguments() : new[] { typeof(object), typeof(object) };
                foreach (JArray pair in Items(token))
                    dict[ReadValue(pair[0], args[0])] = ReadValue(pair[1], args[1]);
                return dict;
            }
            if (typeof(IList).IsAssignableFrom(type))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (JToken item in Items(token)) list.Add(ReadValue(item, ElementType(type)));
                return list;
            }
            object obj = type.IsValueType || type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : RuntimeHelpers.GetUninitializedObject(type);
            if (token is JObject fields) ReadFields(obj, fields);
            return obj;
        }

        GameObject ReadGameObject(JObject r)
        {
            if (r["$ref"] != null)
            {
                int id = (int)r["$ref"];
                return id >= 0 && id < nodes.Count ? nodes[id] : null;
            }
            string path = (string)r["$path"];
            return carrierMode ? Pseudo((string)r["$go"], path, r["pos"]) : GameObject.Find(path);
        }

        Component ReadComponent(JObject r, Type type)
        {
            if (r["data"] != null)
                return Carrier(Pseudo((string)r["$go"], (string)r["$path"], r["pos"]), type, ReadInfo(type, r["data"]));
            GameObject go = ReadGameObject(r);
            if (go == null) return null;
            Component[] present = Exact(go, type);
            int k = (int?)r["$c"] ?? 0;
            return k >= 0 && k < present.Length ? present[k] : go.GetComponent(type);
        }

        // A stand-in for an object outside the level that a loaded copy refers to (a node of the scenario graph, a port).
        GameObject Pseudo(string name, string path, JToken pos)
        {
            if (path != null && pseudoByPath.TryGetValue(path, out GameObject known)) return known;
            GameObject go = new GameObject(name ?? "");
            go.transform.localPosition = ReadVec(pos, Vector3.zero);
            pseudo.Add(go);
            if (path != null) pseudoByPath[path] = go;
            return go;
        }

        // Helpers

        static GameObject FindPrefab(string name)
        {
            foreach (GameObject prefab in pb_ResourceManager.LoadAll<GameObject>())
                if (prefab.name == name) return prefab;
            foreach (pb_PrefabBrowserItemButton item in Object.FindObjectsOfType<pb_PrefabBrowserItemButton>(true))
                if (item.asset != null && item.asset.name == name) return item.asset;
            return null;
        }

        static MethodInfo HandOver(Type type)
        {
            for (Type b = type; b != null && b != typeof(MonoBehaviour); b = b.BaseType)
                foreach (MethodInfo m in b.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    ParameterInfo[] p = m.GetParameters();
                    if (m.ReturnType == typeof(void) && p.Length == 1 && p[0].ParameterType == type) return m;
                }
            return null;
        }

        static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

        // The engine's serialization rules: public or [SerializeField] instance fields, not [NonSerialized], not readonly.
        static List<FieldInfo> SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out List<FieldInfo> list)) return list;
            list = new List<FieldInfo>();
            // Unlike the engine's serializer, a field whose type is a plain class or struct is
            // taken here whether or not that type is marked [Serializable].
            for (Type b = type; b != null && b != typeof(object) && b.Assembly != typeof(object).Assembly && b != typeof(MonoBehaviour) && b != typeof(Behaviour) && b != typeof(Component) && b != typeof(Object); b = b.BaseType)
                foreach (FieldInfo f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsNotSerialized && !f.IsInitOnly && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                        list.Add(f);
            return fieldCache[type] = list;
        }

        static bool IsPlain(Type type)
        {
            return type != typeof(string) && !typeof(Object).IsAssignableFrom(type) && !typeof(IEnumerable).IsAssignableFrom(type);
        }

        static Component[] Exact(GameObject go, Type type)
        {
            return Array.FindAll(go.GetComponents(type), c => c.GetType() == type);
        }

        static Type ElementType(Type listType)
        {
            if (listType.IsArray) return listType.GetElementType();
            return listType.IsGenericType ? listType.GetGenericArguments()[0] : typeof(object);
        }

        static IEnumerable<JToken> Items(JToken token)
        {
            return token is JArray a ? a : (IEnumerable<JToken>)Array.Empty<JToken>();
        }

        static JArray Vec(Vector3 v) { return new JArray(v.x, v.y, v.z); }

        static Vector3 ReadVec(JToken token, Vector3 fallback)
        {
            return token is JArray a && a.Count == 3 ? new Vector3((float)a[0], (float)a[1], (float)a[2]) : fallback;
        }

        static string PathOf(Transform t)
        {
            string path = t.name;
            for (Transform p = t.parent; p != null; p = p.parent) path = p.name + "/" + path;
            return "/" + path;
        }

        static string TypeName(Type type)
        {
            return type.Assembly == typeof(object).Assembly ? type.FullName : type.AssemblyQualifiedName;
        }

        static Type FindType(string name)
        {
            return string.IsNullOrEmpty(name) ? null : TypeReferences.ClassTypeReference.FindType(name);
        }
    }
}
