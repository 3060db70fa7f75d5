// Stand-in for Unity's UnityEngine.Events: UnityAction delegates and UnityEvents with runtime listeners
// (AddListener/RemoveListener/RemoveAllListeners/Invoke), and the persistent listeners a scene or prefab wires
// in the inspector (AddPersistentListener, called by the player's scenes), which Instantiate copies.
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
        // Runtime listeners are not serialized: a copy made by Instantiate starts without them, as in Unity.
        [NonSerialized] private List<Delegate> m_Calls;

        private List<Delegate> Calls { get { return m_Calls ?? (m_Calls = new List<Delegate>()); } }

        protected void AddCall(Delegate call) { if (call != null) Calls.Add(call); }

        // Unity removes every runtime call with the same target and method.
        protected void RemoveCall(Delegate call)
        {
            // A null listener is ignored here, while Unity's RemoveListener throws on null.
            if (call == null || m_Calls == null) return;
            m_Calls.RemoveAll(d => ReferenceEquals(d.Target, call.Target) && d.Method == call.Method);
        }

        public void RemoveAllListeners() { if (m_Calls != null) m_Calls.Clear(); }

        // Inspector wiring: target.method(argument), or target.method(event's argument) when none is given.
        [NonSerialized] private List<(Object target, string method, object argument)> m_Persistent;
        public void AddPersistentListener(Object target, string method, object argument = null)
        {
            (m_Persistent ?? (m_Persistent = new List<(Object, string, object)>())).Add((target, method, argument));
        }
        internal void CopyPersistentTo(UnityEventBase to, Func<object, object> remap)
        {
            if (m_Persistent == null) return;
            foreach (var p in m_Persistent) to.AddPersistentListener((Object)remap(p.target), p.method, remap(p.argument));
        }
        protected void InvokePersistent(object[] eventArgs)
        {
            if (m_Persistent == null) return;
            foreach (var p in m_Persistent.ToArray())
            {
                if (p.target == null) continue;
                var args = p.argument != null ? new[] { p.argument } : eventArgs;
                var m = p.target.GetType().GetMethod(p.method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public, null,
                    Array.ConvertAll(args, a => a.GetType()), null) ?? p.target.GetType().GetMethod(p.method, Type.EmptyTypes);
                m.Invoke(p.target, m.GetParameters().Length == 0 ? null : args);
            }
        }

        // A snapshot, so listeners added or removed while invoking take effect from the next Invoke.
        // Listeners whose target is a destroyed UnityEngine.Object are skipped, as Unity does.
        protected Delegate[] PrepareInvoke()
        {
            if (m_Calls == null || m_Calls.Count == 0) return Array.Empty<Delegate>();
            var list = new List<Delegate>(m_Calls.Count);
            foreach (var d in m_Calls)
            {
                var target = d.Target as Object;
                if (!ReferenceEquals(target, null) && target == null) continue;
                list.Add(d);
            }
            return list.ToArray();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddCall(call); }
        public void RemoveListener(UnityAction call) { RemoveCall(call); }
        public void Invoke() { InvokePersistent(new object[0]); foreach (var d in PrepareInvoke()) ((UnityAction)d)(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }
        public void Invoke(T0 arg0) { InvokePersistent(new object[] { arg0 }); foreach (var d in PrepareInvoke()) ((UnityAction<T0>)d)(arg0); }
    }
}
