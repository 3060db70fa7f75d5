// Stand-in for Unity's UnityEngine.Events: UnityAction delegates and UnityEvents with runtime listeners
// (AddListener/RemoveListener/RemoveAllListeners/Invoke); no persistent (inspector) listeners.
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
            if (call == null || m_Calls == null) return;
            m_Calls.RemoveAll(d => ReferenceEquals(d.Target, call.Target) && d.Method == call.Method);
        }

        public void RemoveAllListeners() { if (m_Calls != null) m_Calls.Clear(); }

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
        public void Invoke() { foreach (var d in PrepareInvoke()) ((UnityAction)d)(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }
        public void Invoke(T0 arg0) { foreach (var d in PrepareInvoke()) ((UnityAction<T0>)d)(arg0); }
    }
}
