// Stand-in for the Unity engine: UnityEngine.Events.UnityAction, UnityEvent and UnityEvent<T0> (runtime listeners only).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // Listeners added while an event is being invoked are called from the next Invoke on, as in Unity.
    public abstract class UnityEventBase
    {
        readonly List<Delegate> calls = new List<Delegate>();
        internal void Add(Delegate call) { if (call != null) calls.Add(call); }
        internal void Remove(Delegate call) { if (call != null) calls.RemoveAll(c => c.Equals(call)); }
        internal Delegate[] Calls() => calls.ToArray();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() { foreach (UnityAction call in Calls()) call(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in Calls()) call(arg0); }
    }
}
