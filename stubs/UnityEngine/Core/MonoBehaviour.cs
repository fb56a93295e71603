// Stand-in for UnityEngine (Unity engine core): MonoBehaviour, coroutines, yield instructions and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool m_Awoken, m_Started, m_EnableCalled, m_Pending, m_Dying;
        [NonSerialized] internal int m_Born;
        [NonSerialized] Messages m_Messages;
        internal Messages Msgs => m_Messages ??= Messages.For(GetType());

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_Destroyed || !gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            EngineHost.s_Coroutines.Add(c);
            EngineHost.Step(c);
            return c;
        }

        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            var mi = Messages.Find(GetType(), methodName, value);
            if (mi == null) { Debug.LogError($"Coroutine '{methodName}' couldn't be started!"); return null; }
            return StartCoroutine((IEnumerator)EngineHost.Call(this, mi, mi.GetParameters().Length == 0 ? null : new[] { value }));
        }

        public void StopCoroutine(Coroutine routine) { if (routine != null && routine.m_Owner == this) routine.m_Done = true; }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in EngineHost.s_Coroutines) if (c.m_Owner == this && c.m_Root == routine) c.m_Done = true;
        }
        public void StopAllCoroutines() => EngineHost.StopCoroutines(this);

        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, -1);
        /// <summary>
        /// This stub queues any repeat rate, zero or negative included, and does not check the
        /// method name. Unity's InvokeRepeating throws when the rate is not above a small positive
        /// bound.
        /// </summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            EngineHost.s_Invokes.Add(new EngineHost.Invocation(this, methodName, Time.s_Time + time, repeatRate, Time.frameCount));
        public void CancelInvoke() { foreach (var i in EngineHost.s_Invokes) if (i.Owner == this) i.Cancelled = true; }
        public void CancelInvoke(string methodName)
        {
            foreach (var i in EngineHost.s_Invokes) if (i.Owner == this && i.Method == methodName) i.Cancelled = true;
        }

        public static void print(object message) => Debug.Log(message);
    }

    // Unity message methods of a script type, found by name through its base classes.
    internal sealed class Messages
    {
        static readonly Dictionary<Type, Messages> s_Cache = new();
        static readonly Dictionary<(Type, string), MethodInfo[]> s_Named = new();
        internal MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy;

        internal static Messages For(Type t)
        {
            if (s_Cache.TryGetValue(t, out var m)) return m;
            MethodInfo F(string n) => Find(t, n, null, true);
            return s_Cache[t] = new Messages
            {
                Awake = F("Awake"), OnEnable = F("OnEnable"), Start = F("Start"), FixedUpdate = F("FixedUpdate"),
                Update = F("Update"), LateUpdate = F("LateUpdate"), OnDisable = F("OnDisable"), OnDestroy = F("OnDestroy")
            };
        }

        internal static MethodInfo Find(Type type, string name, object arg, bool noArgs = false)
        {
            if (!s_Named.TryGetValue((type, name), out var ms))
            {
                ms = Array.Empty<MethodInfo>();
                for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    ms = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethodDefinition).ToArray();
                    if (ms.Length > 0) break;
                }
                s_Named[(type, name)] = ms;
            }
            if (!noArgs)
                foreach (var m in ms)
                {
                    var p = m.GetParameters();
                    if (p.Length == 1 && (arg == null ? !p[0].ParameterType.IsValueType : p[0].ParameterType.IsInstanceOfType(arg))) return m;
                }
            return ms.FirstOrDefault(x => x.GetParameters().Length == 0);
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { Frame, EndOfFrame, Routine, Async }
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Root;
        internal readonly Stack<IEnumerator> m_Stack = new();
        internal bool m_Done;
        internal Wait m_Wait;
        internal int m_Frame;
        internal double m_Until;
        internal object m_Target;

        internal Coroutine(MonoBehaviour owner, IEnumerator root) { m_Owner = owner; m_Root = root; m_Stack.Push(root); }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) => m_Seconds = seconds;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitUntil : IEnumerator
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) => m_Predicate = predicate;
        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !m_Predicate();
        void IEnumerator.Reset() { }
    }

    /// <summary>
    /// This stub has only isDone and allowSceneActivation, and isDone can be set only from inside
    /// the engine code. Unity's AsyncOperation also reports progress and priority and raises a
    /// completed event.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }
}
