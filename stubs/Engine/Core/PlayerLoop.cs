// Stand-in for the Unity engine: the player loop, Time, coroutines and yield instructions, plus the stand-in's own host API (EngineHost).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Time
    {
        internal static float s_Time, s_FixedTime, s_Unscaled, s_Step = 1f / 60f, s_LevelStart;
        internal static bool s_InFixed;
        public static float time { get { return s_InFixed ? s_FixedTime : s_Time; } }
        public static float deltaTime { get { return s_InFixed ? fixedDeltaTime : s_Step * timeScale; } }
        /// <summary>
        /// unscaledDeltaTime is always the host-set step (EngineHost.FrameTime, 1/60 s by default),
        /// and realtimeSinceStartup adds that same step once per frame, whereas Unity measures both
        /// from the real clock, so slow or fast real frames change nothing here.
        /// </summary>
        public static float unscaledDeltaTime { get { return s_Step; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float realtimeSinceStartup { get { return s_Unscaled; } }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }

        internal static void Reset()
        {
            s_Time = s_FixedTime = s_Unscaled = s_LevelStart = 0f;
            s_InFixed = false;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
            frameCount = 0;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_Until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_Until < 0f) m_Until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < m_Until) return true;
                m_Until = -1f;
                return false;
            }
        }
        public override void Reset() { m_Until = -1f; }
    }

    /// <summary>
    /// This class and WaitWhile have no constructor taking the predicate, unlike Unity's
    /// WaitUntil(Func&lt;bool&gt;) and WaitWhile(Func&lt;bool&gt;), so m_Predicate is never
    /// assigned in this stub.
    /// </summary>
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public override bool keepWaiting { get { return !m_Predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public override bool keepWaiting { get { return m_Predicate(); } }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Root;
        internal string m_MethodName;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Wait;
        internal float m_Until;
        internal int m_Frame;
        internal bool m_Done;
        internal Coroutine() { }
    }

    /// <summary>
    /// Unlike Unity's AsyncOperation, this one exposes no progress property and no completed event,
    /// and m_Completed is never assigned here, so Poll only marks the operation as fired once
    /// isDone turns true.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        internal bool m_Done;
        internal float m_Progress;
        Action<AsyncOperation> m_Completed;
        bool m_Fired;

        public virtual bool isDone { get { return m_Done; } }
        public bool allowSceneActivation { get; set; } = true;

        internal bool Poll()
        {
            if (m_Fired || !isDone) return m_Fired;
            m_Fired = true;
            try { m_Completed?.Invoke(this); } catch (Exception e) { Debug.LogException(e); }
            return true;
        }
    }

    internal static class PlayerLoop
    {
        internal sealed class Messages { internal MethodInfo start, update, lateUpdate, fixedUpdate; }
        internal sealed class Invocation { internal MonoBehaviour owner; internal string method; internal float due, rate; }

        static readonly Dictionary<Type, Messages> s_Messages = new Dictionary<Type, Messages>();
        static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
        internal static readonly List<Component> s_Loop = new List<Component>();
        internal static readonly List<Coroutine> s_Routines = new List<Coroutine>();
        internal static readonly List<Invocation> s_Invokes = new List<Invocation>();
        internal static readonly List<AsyncOperation> s_Operations = new List<AsyncOperation>();

        internal static Messages MessagesOf(Type t)
        {
            if (s_Messages.TryGetValue(t, out Messages m)) return m;
            m = new Messages { start = Method(t, "Start"), update = Method(t, "Update"), lateUpdate = Method(t, "LateUpdate"), fixedUpdate = Method(t, "FixedUpdate") };
            return s_Messages[t] = m;
        }

        internal static MethodInfo Method(Type t, string name)
        {
            if (s_Methods.TryGetValue((t, name), out MethodInfo found)) return found;
            for (Type b = t; b != null && found == null; b = b.BaseType)
                found = b.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return s_Methods[(t, name)] = found;
        }

        // A method for SendMessage/StartCoroutine(string): no parameter, or one that takes the value.
        internal static MethodInfo FindMethod(Type t, string name, object value)
        {
            for (Type b = t; b != null; b = b.BaseType)
                foreach (MethodInfo m in b.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name) continue;
                    ParameterInfo[] p = m.GetParameters();
                    if (p.Length == 0 && value == null) return m;
                    if (p.Length == 1 && (value == null ? !p[0].ParameterType.IsValueType : p[0].ParameterType.IsInstanceOfType(value))) return m;
                }
            return value == null ? null : Method(t, name);
        }

        internal static void Register(Component c)
        {
            Messages m = MessagesOf(c.GetType());
            if (m.start != null || m.update != null || m.lateUpdate != null || m.fixedUpdate != null) s_Loop.Add(c);
        }

        internal static void Send(object target, string name)
        {
            MethodInfo m = Method(target.GetType(), name);
            if (m != null) Call(target, m, null);
        }

        internal static void Call(object target, MethodInfo m, object[] args)
        {
            object r;
            try { r = m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return; }
            if (r is IEnumerator e2 && target is MonoBehaviour mb && mb.gameObject.activeInHierarchy) mb.StartCoroutine(e2);
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            Coroutine c = new Coroutine { m_Owner = owner, m_Root = routine, m_MethodName = methodName };
            c.m_Stack.Push(routine);
            s_Routines.Add(c);
            Advance(c);
            return c;
        }

        static void Advance(Coroutine c)
        {
            while (!c.m_Done)
            {
                if (c.m_Stack.Count == 0) { c.m_Done = true; return; }
                IEnumerator top = c.m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c.m_Done = true; return; }
                if (c.m_Done) return;
                if (!more) { c.m_Stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { c.m_Stack.Push(nested); continue; }
                c.m_Wait = y;
                c.m_Frame = Time.frameCount;
                if (y is WaitForSeconds w) c.m_Until = Time.time + w.m_Seconds;
                else if (y is CustomYieldInstruction cy) _ = cy.keepWaiting;
                return;
            }
        }

        // phase 0: after Update; 1: end of frame; 2: after a fixed step
        static bool Ready(Coroutine c, int phase)
        {
            object w = c.m_Wait;
            if (w is WaitForEndOfFrame) return phase == 1;
            if (w is WaitForFixedUpdate) return phase == 2;
            if (phase != 0 || c.m_Frame >= Time.frameCount) return false;
            if (w is WaitForSeconds) return Time.time >= c.m_Until;
            if (w is CustomYieldInstruction cy) return !cy.keepWaiting;
            if (w is Coroutine other) return other.m_Done;
            if (w is AsyncOperation op) return op.isDone;
            return true;
        }

        static void Resume(int phase)
        {
            foreach (Coroutine c in s_Routines.ToArray())
            {
                if (c.m_Done) continue;
                if (!c.m_Owner || !c.m_Owner.gameObject.activeInHierarchy) { c.m_Done = true; continue; }
                if (Ready(c, phase)) Advance(c);
            }
            s_Routines.RemoveAll(c => c.m_Done);
        }

        static void Each(Func<Messages, MethodInfo> pick, bool needStarted)
        {
            foreach (Component c in s_Loop.ToArray())
            {
                if (!c.m_Live || c.m_Destroyed || (needStarted && !c.m_Started)) continue;
                MethodInfo m = pick(MessagesOf(c.GetType()));
                if (m != null) Call(c, m, null);
            }
        }

        static void Starts()
        {
            foreach (Component c in s_Loop.ToArray())
            {
                if (c.m_Started || !c.m_Live || c.m_Destroyed) continue;
                c.m_Started = true;
                MethodInfo m = MessagesOf(c.GetType()).start;
                if (m != null) Call(c, m, null);
            }
        }

        static void Invokes()
        {
            foreach (Invocation i in s_Invokes.ToArray())
            {
                if (!s_Invokes.Contains(i) || Time.time < i.due) continue;
                if (!i.owner) { s_Invokes.Remove(i); continue; }
                if (i.rate > 0f) i.due += i.rate; else s_Invokes.Remove(i);
                MethodInfo m = Method(i.owner.GetType(), i.method);
                if (m != null) Call(i.owner, m, null);
                else Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
            }
        }

        // OnMouseDown / OnMouseDrag / OnMouseUp to the collider under the mouse (ray from the main camera).
        static GameObject s_MouseTarget;
        /// <summary>
        /// Only OnMouseDown, OnMouseDrag, OnMouseUp and OnMouseUpAsButton are sent, and only for
        /// button 0; Unity also sends OnMouseEnter, OnMouseOver and OnMouseExit, which have no
        /// counterpart here.
        /// </summary>
        static void MouseEvents()
        {
            bool down = Input.GetMouseButtonDown(0), up = Input.GetMouseButtonUp(0);
            if (!down && !up && !Input.GetMouseButton(0)) return;
            GameObject over = null;
            Camera cam = down || up ? Camera.main : null;
            if (cam != null)
            {
                Ray r = cam.ScreenPointToRay(Input.mousePosition);
                if (Physics.Raycast(r.origin, r.direction, out RaycastHit hit)) over = hit.collider.gameObject;
            }
            if (down) { s_MouseTarget = over; if (over) over.SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver); }
            else if (s_MouseTarget && Input.GetMouseButton(0)) s_MouseTarget.SendMessage("OnMouseDrag", SendMessageOptions.DontRequireReceiver);
            if (up && s_MouseTarget)
            {
                s_MouseTarget.SendMessage("OnMouseUp", SendMessageOptions.DontRequireReceiver);
                if (over == s_MouseTarget) s_MouseTarget.SendMessage("OnMouseUpAsButton", SendMessageOptions.DontRequireReceiver);
                s_MouseTarget = null;
            }
        }

        // Unity's main-thread context: work posted to it from other threads runs in a later frame.
        sealed class MainThread : System.Threading.SynchronizationContext
        {
            internal readonly System.Collections.Concurrent.ConcurrentQueue<(System.Threading.SendOrPostCallback, object)> m_Posted = new System.Collections.Concurrent.ConcurrentQueue<(System.Threading.SendOrPostCallback, object)>();
            public override void Post(System.Threading.SendOrPostCallback d, object state) { m_Posted.Enqueue((d, state)); }
        }
        static readonly MainThread s_MainThread = new MainThread();

        internal static void Frame()
        {
            System.Threading.SynchronizationContext outer = System.Threading.SynchronizationContext.Current;
            System.Threading.SynchronizationContext.SetSynchronizationContext(s_MainThread);
            Time.frameCount++;
            Time.s_Time += Time.s_Step * Time.timeScale;
            Time.s_Unscaled += Time.s_Step;
            Input.BeginFrame();
            SceneManager.ProcessPending();
            Starts();
            while (Time.s_FixedTime + Time.fixedDeltaTime <= Time.s_Time)
            {
                Time.s_FixedTime += Time.fixedDeltaTime;
                Time.s_InFixed = true;
                Each(m => m.fixedUpdate, true);
                Physics.Simulate(Time.fixedDeltaTime);
                Resume(2);
                Time.s_InFixed = false;
            }
            Starts();
            MouseEvents();
            Each(m => m.update, true);
            Invokes();
            while (s_MainThread.m_Posted.TryDequeue(out var work)) try { work.Item1(work.Item2); } catch (Exception e) { Debug.LogException(e); }
            Resume(0);
            s_Operations.RemoveAll(o => o.Poll());
            Each(m => m.lateUpdate, true);
            Resume(1);
            EngineHost.DestroyDue();
            s_Loop.RemoveAll(c => c.m_Destroyed);
            Input.EndFrame();
            System.Threading.SynchronizationContext.SetSynchronizationContext(outer);
        }

        internal static void Reset()
        {
            s_MainThread.m_Posted.Clear();
            s_Loop.Clear();
            s_Routines.Clear();
            s_Invokes.Clear();
            s_Operations.Clear();
            s_MouseTarget = null;
        }
    }

    // The stand-in's own host API: not part of the engine, used by example/ and tests/ to drive frames and feed input.
    public static class EngineHost
    {
        internal static readonly List<KeyValuePair<Object, float>> s_PendingDestroy = new List<KeyValuePair<Object, float>>();
        public static readonly List<string> Log = new List<string>();
        public static bool QuitRequested { get; internal set; }
        public static float FrameTime { get { return Time.s_Step; } set { Time.s_Step = value; } }

        public static void Reset()
        {
            foreach (GameObject go in GameObject.s_All.ToArray())
                if (go && go.transform.parent == null) Object.DestroyNow(go);
            GameObject.s_All.Clear();
            foreach (ScriptableObject so in ScriptableObject.s_All) so.m_Destroyed = true;
            ScriptableObject.s_All.Clear();
            s_PendingDestroy.Clear();
            PlayerLoop.Reset();
            SceneManager.Reset();
            Time.Reset();
            Time.s_Step = 1f / 60f;
            Input.Reset();
            PlayerPrefs.DeleteAll();
            Resources.s_Registered.Clear();
            Screen.Reset();
            Application.Reset();
            Random.InitState(0);
            QuitRequested = false;
            Log.Clear();
        }

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++) PlayerLoop.Frame();
        }

        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                PlayerLoop.Frame();
            }
            return condition();
        }

        public static void RegisterScene(int buildIndex, string name, Action build) { SceneManager.Register(new SceneManager.Builder { buildIndex = buildIndex, name = name, build = build }); }
        public static void RegisterResource(string path, Object obj) { Resources.s_Registered[path] = obj; }

        public static void SetMouse(Vector2 position) { Input.s_MousePosition = position; }
        public static void PressMouse(int button) { Input.Press("mouse " + button); }
        public static void ReleaseMouse(int button) { Input.Release("mouse " + button); }
        public static void SetScroll(Vector2 delta) { Input.s_PendingScroll = delta; }

        internal static void DestroyDue()
        {
            foreach (KeyValuePair<Object, float> kv in s_PendingDestroy.ToArray())
            {
                if (kv.Value > Time.time) continue;
                s_PendingDestroy.Remove(kv);
                Object.DestroyNow(kv.Key);
            }
        }
    }
}
