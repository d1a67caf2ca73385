// Stand-in for the Unity engine: UnityEngine.Events (UnityEvent and UnityAction with runtime listeners; persistent listeners: target + public method name, copied and re-targeted by Instantiate).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        List<Delegate> m_Calls;

        internal void Add(Delegate call) { if (call != null) (m_Calls ??= new List<Delegate>()).Add(call); }
        internal void Remove(Delegate call) { m_Calls?.RemoveAll(d => d.Equals(call)); }
        public void RemoveAllListeners() { m_Calls?.Clear(); }

        // Listeners added or removed while invoking take effect on the next Invoke, as in the engine.
        internal Delegate[] Calls(params object[] args) { InvokePersistent(args); return m_Calls == null ? Array.Empty<Delegate>() : m_Calls.ToArray(); }

        // Stand-in's own: an inspector-wired listener (a prefab's public method), called before runtime listeners with
        // the event's arguments when the method takes them, else with none; skipped once its target is destroyed.
        [Serializable] class PersistentCall { public Object target; public string method; }
        List<PersistentCall> m_Persistent;
        public void AddPersistentListener(Object target, string methodName) { (m_Persistent ??= new List<PersistentCall>()).Add(new PersistentCall { target = target, method = methodName }); }
        void InvokePersistent(object[] args)
        {
            if (m_Persistent == null) return;
            foreach (PersistentCall p in m_Persistent.ToArray())
            {
                if (!p.target) continue;
                System.Reflection.MethodInfo m = Array.Find(p.target.GetType().GetMethods(), x => x.Name == p.method && x.GetParameters().Length == args.Length)
                    ?? p.target.GetType().GetMethod(p.method, Type.EmptyTypes);
                m.Invoke(p.target, m.GetParameters().Length == 0 ? null : args);
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }
        public void Invoke() { foreach (Delegate d in Calls()) ((UnityAction)d)(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }
        public void Invoke(T0 arg0) { foreach (Delegate d in Calls(arg0)) ((UnityAction<T0>)d)(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { Add(call); }
        public void Invoke(T0 arg0, T1 arg1) { foreach (Delegate d in Calls(arg0, arg1)) ((UnityAction<T0, T1>)d)(arg0, arg1); }
    }
}
