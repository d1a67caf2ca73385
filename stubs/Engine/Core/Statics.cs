// Stand-in for the Unity engine: Debug, Application, Screen, Input, PlayerPrefs, Resources, JsonUtility, SceneManager and the script attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine.Events;

namespace UnityEngine
{
    public static class Debug
    {
        static void Write(string line)
        {
            lock (EngineHost.Log) EngineHost.Log.Add(line);
            Console.WriteLine(line);
        }
        public static void Log(object message) { Write(message?.ToString() ?? "Null"); }
        public static void LogWarning(object message) { Write("[Warning] " + (message?.ToString() ?? "Null")); }
        public static void LogError(object message) { Write("[Error] " + (message?.ToString() ?? "Null")); }
        public static void LogException(Exception exception) { Write("[Exception] " + exception); }
        /// <summary>
        /// DrawRay has an empty body and draws nothing, while Unity draws the ray in the editor's
        /// Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }

    public static class Application
    {
        static string s_Persistent, s_Streaming, s_Data, s_Product, s_Version, s_Url;
        static string Env(string name) { string v = Environment.GetEnvironmentVariable(name); return string.IsNullOrEmpty(v) ? null : v; }

        /// <summary>
        /// productName, version and absoluteURL are get-only in Unity; here each can be set, and
        /// otherwise falls back to an environment variable and then to a fixed string.
        /// </summary>
        public static string productName { get { return s_Product ?? Env("UNITY_PRODUCT_NAME") ?? "Interface"; } set { s_Product = value; } }
        public static string version { get { return s_Version ?? Env("UNITY_VERSION") ?? "1.0"; } set { s_Version = value; } }
        public static string absoluteURL { get { return s_Url ?? Env("UNITY_ABSOLUTE_URL") ?? ""; } set { s_Url = value; } }
        /// <summary>
        /// Unity's persistentDataPath has no setter; this one accepts an override, and otherwise
        /// builds a folder under the user profile named after productName and creates it on every
        /// read.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                string p = s_Persistent ?? Env("UNITY_PERSISTENT_DATA_PATH") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", productName);
                Directory.CreateDirectory(p);
                return p;
            }
            set { s_Persistent = value; }
        }
        public static string streamingAssetsPath { get { return s_Streaming ?? Env("UNITY_STREAMING_ASSETS_PATH") ?? Path.GetFullPath("StreamingAssets"); } set { s_Streaming = value; } }

        internal static void Reset()
        {
            s_Persistent = s_Streaming = s_Data = s_Product = s_Version = s_Url = null;
        }
    }

    /// <summary>
    /// Screen only stores what SetResolution was given, starting at 1920 by 1080, and the change
    /// shows at once; Unity reports the real window size and applies SetResolution when the current
    /// frame ends.
    /// </summary>
    public static class Screen
    {
        static int s_Width = 1920, s_Height = 1080;
        public static int width { get { return s_Width; } }
        public static int height { get { return s_Height; } }
        public static bool fullScreen { get; set; }
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_Width = width;
            s_Height = height;
            fullScreen = fullscreen;
        }
        internal static void Reset() { SetResolution(1920, 1080, false); }
    }

    /// <summary>
    /// Only the mouse position, scroll delta and mouse buttons can be queried here; Unity's Input
    /// also offers GetKey, GetAxis and GetButton.
    /// </summary>
    public static class Input
    {
        internal static Vector3 s_MousePosition;
        internal static Vector2 s_PendingScroll, s_Scroll;
        internal static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        static readonly HashSet<string> s_Held = new HashSet<string>(), s_PendingDown = new HashSet<string>(), s_PendingUp = new HashSet<string>(), s_Down = new HashSet<string>(), s_Up = new HashSet<string>();

        public static Vector3 mousePosition { get { return s_MousePosition; } }
        public static Vector2 mouseScrollDelta { get { return s_Scroll; } }
        public static bool GetMouseButton(int button) { return s_Held.Contains("mouse " + button); }
        public static bool GetMouseButtonDown(int button) { return s_Down.Contains("mouse " + button); }
        public static bool GetMouseButtonUp(int button) { return s_Up.Contains("mouse " + button); }

        internal static void Press(string name) { s_Held.Add(name); s_PendingDown.Add(name); }
        internal static void Release(string name) { s_Held.Remove(name); s_PendingUp.Add(name); }
        internal static void BeginFrame()
        {
            s_Down.UnionWith(s_PendingDown);
            s_Up.UnionWith(s_PendingUp);
            s_PendingDown.Clear();
            s_PendingUp.Clear();
            s_Scroll = s_PendingScroll;
            s_PendingScroll = Vector2.zero;
        }
        internal static void EndFrame()
        {
            s_Down.Clear();
            s_Up.Clear();
            s_Scroll = Vector2.zero;
        }
        internal static void Reset()
        {
            EndFrame();
            s_Held.Clear();
            s_PendingDown.Clear();
            s_PendingUp.Clear();
            s_Axes.Clear();
            s_MousePosition = Vector3.zero;
            s_PendingScroll = Vector2.zero;
        }
    }

    /// <summary>
    /// PlayerPrefs has only DeleteAll over an in-memory dictionary, with no getters or setters and
    /// nothing written to disk, unlike Unity, which keeps preferences between runs.
    /// </summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();
        public static void DeleteAll() { s_Values.Clear(); }
    }

    /// <summary>
    /// Only objects the host registered with EngineHost.RegisterResource under a path are found,
    /// not assets from Resources folders as in Unity.
    /// </summary>
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> s_Registered = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path, Type type)
        {
            return s_Registered.TryGetValue(path, out Object o) ? As(o, type) : null;
        }
        public static T[] LoadAll<T>(string path) where T : Object
        {
            List<T> r = new List<T>();
            foreach (Object o in LoadAll(path, typeof(T))) r.Add((T)o);
            return r.ToArray();
        }
        public static Object[] LoadAll(string path, Type type)
        {
            List<Object> r = new List<Object>();
            string prefix = path.TrimEnd('/');
            foreach (KeyValuePair<string, Object> kv in s_Registered)
            {
                if (prefix.Length > 0 && kv.Key != prefix && !kv.Key.StartsWith(prefix + "/")) continue;
                Object o = As(kv.Value, type);
                if (o != null) r.Add(o);
            }
            return r.ToArray();
        }
        static Object As(Object o, Type type)
        {
            if (!o) return null;
            if (type.IsInstanceOfType(o)) return o;
            if (o is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return null;
        }
    }

    /// <summary>
    /// Only FromJson exists here; Unity's JsonUtility also has ToJson and FromJsonOverwrite.
    /// </summary>
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings { ContractResolver = new FieldResolver(), ReferenceLoopHandling = ReferenceLoopHandling.Ignore, ObjectCreationHandling = ObjectCreationHandling.Replace };

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            try { return JsonConvert.DeserializeObject(json, type, s_Settings); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }

        // The engine's rules: public or [SerializeField] fields of serializable types, base class fields first; no properties.
        sealed class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type)
            {
                List<MemberInfo> r = new List<MemberInfo>();
                for (Type b = type; b != null && b != typeof(object) && b != typeof(Object) && b != typeof(Component) && b != typeof(Behaviour) && b != typeof(MonoBehaviour) && b != typeof(ScriptableObject); b = b.BaseType)
                {
                    List<MemberInfo> own = new List<MemberInfo>();
                    foreach (FieldInfo f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType)) own.Add(f);
                    r.InsertRange(0, own);
                }
                return r;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, MemberSerialization.Fields);
                p.Readable = p.Writable = true;
                p.Ignored = false;
                p.ValueProvider = new NotNull(p.ValueProvider, ((FieldInfo)member).FieldType);
                return p;
            }

            static bool Serializable(Type t)
            {
                if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
                if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && Serializable(t.GetElementType());
                if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]);
                if (typeof(Object).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t)) return false;
                if (t.Namespace == "UnityEngine" && t.IsValueType) return true;
                return t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");
            }
        }

        // Null strings and lists are written as "" and [], as the engine does.
        sealed class NotNull : IValueProvider
        {
            readonly IValueProvider m_Inner;
            readonly Type m_Type;
            public NotNull(IValueProvider inner, Type type) { m_Inner = inner; m_Type = type; }
            public void SetValue(object target, object value) { m_Inner.SetValue(target, value); }
            public object GetValue(object target)
            {
                object v = m_Inner.GetValue(target);
                if (v != null) return v;
                if (m_Type == typeof(string)) return "";
                if (m_Type.IsArray) return Array.CreateInstance(m_Type.GetElementType(), 0);
                if (m_Type.IsGenericType) return Activator.CreateInstance(m_Type);
                return null;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    /// <summary>
    /// These inspector attributes ignore their arguments, whereas Unity keeps them in public fields
    /// such as HeaderAttribute.header, TooltipAttribute.tooltip and RangeAttribute.min and max.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }

    /// <summary>
    /// Only one- and two-type constructors exist here, so m_Type2 is never set; Unity also has a
    /// three-type constructor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Only Single is defined; Unity also has Additive.
    /// </summary>
    public enum LoadSceneMode { Single = 0 }

    /// <summary>
    /// Unity's Scene also offers path, isLoaded and IsValid, which this stub lacks.
    /// </summary>
    public struct Scene : IEquatable<Scene>
    {
        internal int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }

        SceneManager.Data Data { get { int h = m_Handle; return SceneManager.s_Scenes.Find(d => d.handle == h); } }
        public string name { get { return Data?.name; } }
        public int buildIndex { get { return Data?.buildIndex ?? -1; } }
        public GameObject[] GetRootGameObjects()
        {
            int h = m_Handle;
            return GameObject.s_All.FindAll(g => !g.m_Destroyed && g.transform.parent == null && g.m_Scene.m_Handle == h).ToArray();
        }
        public bool Equals(Scene o) { return m_Handle == o.m_Handle; }
        public override bool Equals(object o) { return o is Scene s && Equals(s); }
        public override int GetHashCode() { return m_Handle; }
    }

    public static class SceneManager
    {
        internal sealed class Builder { internal int buildIndex; internal string name; internal Action build; }
        internal sealed class Data { internal int handle, buildIndex; internal string name; }
        sealed class Pending { internal Builder builder; internal LoadSceneMode mode; internal AsyncOperation op; }

        internal static readonly List<Builder> s_Builders = new List<Builder>();
        internal static readonly List<Data> s_Scenes = new List<Data>();
        static readonly List<Pending> s_Pending = new List<Pending>();
        internal static Scene s_DontDestroy = new Scene(-1);
        static Scene s_Active;
        static int s_NextHandle, s_First;

        /// <summary>
        /// sceneLoaded is the only scene event here; Unity also raises sceneUnloaded and
        /// activeSceneChanged.
        /// </summary>
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        static SceneManager() { Reset(); }

        internal static void Reset()
        {
            s_Builders.Clear();
            s_Pending.Clear();
            s_Scenes.Clear();
            s_Scenes.Add(new Data { handle = -1, buildIndex = -1, name = "DontDestroyOnLoad" });
            // At start the active scene is a fixed "SampleScene" with build index 0, rather than a
            // scene read from the build settings as in Unity.
            s_Active = NewScene("SampleScene", 0);
            s_First = s_Active.m_Handle;
            sceneLoaded = null;
        }

        static Scene NewScene(string name, int buildIndex)
        {
            Data d = new Data { handle = ++s_NextHandle, buildIndex = buildIndex, name = name };
            s_Scenes.Add(d);
            return new Scene(d.handle);
        }

        public static Scene GetActiveScene() { return s_Active; }

        // The scene present at start is build index 0; it takes the name the host registers for that index.
        internal static void Register(Builder b)
        {
            s_Builders.Add(b);
            Data first = s_Scenes.Find(x => x.handle == s_First);
            if (first != null && b.buildIndex == 0) first.name = b.name;
        }
        public static void LoadScene(int sceneBuildIndex) { LoadScene(sceneBuildIndex, LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { Queue(s_Builders.Find(b => b.buildIndex == sceneBuildIndex), "index " + sceneBuildIndex, mode, null); }
        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Queue(Find(sceneName), "'" + sceneName + "'", mode, null); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single); }
        /// <summary>
        /// There is no LoadSceneAsync overload taking a scene name, unlike Unity, and progress
        /// jumps straight to 0.9 when the load is queued instead of rising while it loads.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { return Queue(s_Builders.Find(b => b.buildIndex == sceneBuildIndex), "index " + sceneBuildIndex, mode, new AsyncOperation()); }

        static Builder Find(string name)
        {
            string n = Path.GetFileNameWithoutExtension(name);
            return s_Builders.Find(b => b.name == name || b.name == n);
        }

        static AsyncOperation Queue(Builder b, string what, LoadSceneMode mode, AsyncOperation op)
        {
            if (b == null)
            {
                Debug.LogError("Scene " + what + " couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            if (op != null) op.m_Progress = 0.9f;
            s_Pending.Add(new Pending { builder = b, mode = mode, op = op });
            return op;
        }

        // Loads requested in the previous frame happen at the start of the next one (as in the engine).
        internal static void ProcessPending()
        {
            foreach (Pending p in s_Pending.ToArray())
            {
                if (p.op != null && !p.op.allowSceneActivation) continue;
                s_Pending.Remove(p);
                Load(p.builder, p.mode);
                if (p.op != null) p.op.m_Done = true;
            }
        }

        static void Load(Builder b, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (Data d in s_Scenes.ToArray())
                {
                    if (d.handle < 0) continue;
                    Scene s = new Scene(d.handle);
                    foreach (GameObject go in s.GetRootGameObjects()) Object.DestroyNow(go);
                    s_Scenes.Remove(d);
                }
            }
            Scene scene = NewScene(b.name, b.buildIndex);
            if (mode == LoadSceneMode.Single)
            {
                s_Active = scene;
                Time.s_LevelStart = Time.s_Time;
            }
            Scene keep = s_Active;
            s_Active = scene;
            try { b.build?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            s_Active = keep;
            sceneLoaded?.Invoke(scene, mode);
        }
    }
}

namespace UnityEngine.Assertions
{
    // 003 only names this namespace in a using.
    public static class Assert { }
}
