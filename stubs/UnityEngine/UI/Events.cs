// Stand-in for UnityEngine.Events (Unity core): UnityEvent, UnityEvent<T0>, UnityAction; plus the editor's UnityEventTools.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> persistent = new List<Delegate>();
        [NonSerialized] internal readonly List<Delegate> runtime = new List<Delegate>();
        public int GetPersistentEventCount() => persistent.Count;
        internal Delegate[] Calls() { var a = new List<Delegate>(persistent); a.AddRange(runtime); return a.ToArray(); }
    }

    /// <summary>
    /// Has no AddListener or RemoveListener, unlike Unity's UnityEvent.
    /// </summary>
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void Invoke() { foreach (var c in Calls()) ((UnityAction)c)(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => runtime.Add(call);
        public void Invoke(T0 arg0) { foreach (var c in Calls()) ((UnityAction<T0>)c)(arg0); }
    }
}

namespace UnityEditor.Events
{
    using UnityEngine.Events;
    // Host-facing: wires a listener as the inspector would (counted by GetPersistentEventCount).
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call) => unityEvent.persistent.Add(call);
        public static void AddPersistentListener<T0>(UnityEvent<T0> unityEvent, UnityAction<T0> call) => unityEvent.persistent.Add(call);
    }
}
