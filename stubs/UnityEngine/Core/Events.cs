// Stand-in for UnityEngine.Events (engine core): UnityAction and UnityEvent with runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    [Serializable]
    public abstract partial class UnityEventBase
    {
        /// <summary>
        /// The persistent-listener members report none and ignore their arguments, unlike Unity,
        /// where they reflect the listeners set up in the Inspector.
        /// </summary>
        public int GetPersistentEventCount() { return 0; }
        public string GetPersistentMethodName(int index) { return ""; }
        public Object GetPersistentTarget(int index) { return null; }
        public void SetPersistentListenerState(int index, UnityEventCallState state) { }
        public abstract void RemoveAllListeners();
    }
    public enum UnityEventCallState { Off = 0, EditorAndRuntime = 1, RuntimeOnly = 2 }

    [Serializable]
    public abstract partial class UnityEventList<TDelegate> : UnityEventBase where TDelegate : Delegate
    {
        [NonSerialized] protected List<TDelegate> listeners = new List<TDelegate>();
        protected List<TDelegate> Listeners { get { return listeners ?? (listeners = new List<TDelegate>()); } }
        public void AddListener(TDelegate call) { Listeners.Add(call); }
        public void RemoveListener(TDelegate call) { Listeners.Remove(call); }
        public override void RemoveAllListeners() { Listeners.Clear(); }
        protected TDelegate[] Snapshot() { return Listeners.ToArray(); }
    }

    [Serializable] public partial class UnityEvent : UnityEventList<UnityAction> { public void Invoke() { foreach (var l in Snapshot()) l(); } }
    [Serializable] public partial class UnityEvent<T0> : UnityEventList<UnityAction<T0>> { public void Invoke(T0 a) { foreach (var l in Snapshot()) l(a); } }
    [Serializable] public partial class UnityEvent<T0, T1> : UnityEventList<UnityAction<T0, T1>> { public void Invoke(T0 a, T1 b) { foreach (var l in Snapshot()) l(a, b); } }
    [Serializable] public partial class UnityEvent<T0, T1, T2> : UnityEventList<UnityAction<T0, T1, T2>> { public void Invoke(T0 a, T1 b, T2 c) { foreach (var l in Snapshot()) l(a, b, c); } }
    [Serializable] public partial class UnityEvent<T0, T1, T2, T3> : UnityEventList<UnityAction<T0, T1, T2, T3>> { public void Invoke(T0 a, T1 b, T2 c, T3 d) { foreach (var l in Snapshot()) l(a, b, c, d); } }
}
