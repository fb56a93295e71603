// Stand-in for the Unity player loop: the host's handle to run frames, scenes, resources and prefabs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal sealed class Invocation
        {
            internal readonly MonoBehaviour Owner;
            internal readonly string Method;
            internal readonly float Repeat;
            internal double Due;
            internal int Frame;
            internal bool Cancelled;
            internal Invocation(MonoBehaviour owner, string method, double due, float repeat, int frame)
            { Owner = owner; Method = method; Due = due; Repeat = repeat; Frame = frame; }
        }

        internal static readonly List<GameObject> s_Objects = new();
        internal static readonly List<MonoBehaviour> s_Behaviours = new();
        internal static readonly List<Coroutine> s_Coroutines = new();
        internal static readonly List<Invocation> s_Invokes = new();
        static readonly List<MonoBehaviour> s_PendingAwake = new();
        static readonly List<(Object obj, double due)> s_Destroys = new();
        static readonly List<(string name, AsyncOperation op)> s_Loads = new();
        static readonly Dictionary<string, Action> s_Scenes = new();
        internal static readonly Dictionary<string, Object> s_Resources = new();
        static readonly Dictionary<Assembly, bool> s_HostAssembly = new();
        internal static int s_Epoch;
        static int s_Dispatch, s_ActivationDepth;
        static bool? s_HostCached;
        static bool s_InFrame;
        static double s_FixedAccumulator;
        const double Eps = 1e-6;

        // Unity's UnitySynchronizationContext: an await begun on the main thread (in a frame) resumes there in a later frame.
        internal sealed class MainThreadContext : SynchronizationContext
        {
            readonly System.Collections.Concurrent.ConcurrentQueue<(SendOrPostCallback call, object state)> m_Queue = new();
            /// <summary>
            /// Send is not overridden, so it runs the callback at once on the calling thread;
            /// Unity's context, called off the main thread, queues the work there and waits.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) => m_Queue.Enqueue((d, state));
            internal void Run()
            {
                for (int n = m_Queue.Count; n > 0 && m_Queue.TryDequeue(out var w); n--)
                    try { w.call(w.state); } catch (Exception e) { Fail(e); }
            }
            internal void Clear() => m_Queue.Clear();
        }
        internal static readonly MainThreadContext s_MainThread = new();

        public static bool SwallowExceptions { get; set; }
        public static List<string> LoadedScenes { get; } = new();
        public static string ActiveScene { get; private set; } = "";

        public static void RegisterScene(string name, Action build) => s_Scenes[name] = build;
        public static void RegisterResource(string path, Object obj) => s_Resources[path] = obj;

        public static void MakePrefab(GameObject go)
        {
            go.m_IsAsset = true;
            s_PendingAwake.RemoveAll(m => m.gameObject.IsAsset);
        }

        public static void Frames(int n) { for (int i = 0; i < n; i++) Frame(); }

        public static void Run(float seconds)
        {
            double end = Time.s_Time + seconds;
            for (int i = 0, max = (int)(seconds * 600) + 10; Time.s_Time < end - Eps && i < max; i++) Frame();
        }

        public static void Awaken() { s_Dispatch++; try { FlushPending(); } finally { s_Dispatch--; s_Epoch++; } }

        public static void Frame()
        {
            if (s_InFrame) throw new InvalidOperationException("EngineHost.Frame() called inside a frame");
            s_InFrame = true;
            s_Dispatch++;
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(s_MainThread);
            try
            {
                ProcessLoads();
                Time.Advance();
                FlushPending();
                int n = s_Behaviours.Count;
                for (int i = 0; i < n; i++)
                {
                    var b = s_Behaviours[i];
                    if (!b.m_Awoken || b.m_Started || b.m_Destroyed || !b.isActiveAndEnabled) continue;
                    b.m_Started = true;
                    if (Call(b, b.Msgs.Start) is IEnumerator e) b.StartCoroutine(e);
                }
                s_FixedAccumulator += Time.deltaTime;
                while (Time.timeScale > 0 && s_FixedAccumulator >= Time.fixedDeltaTime - Eps)
                {
                    s_FixedAccumulator -= Time.fixedDeltaTime;
                    Time.s_InFixed = true;
                    try
                    {
                        Each(m => m.FixedUpdate);
                        Physics2D.Simulate(Time.fixedDeltaTime);
                    }
                    finally { Time.s_InFixed = false; }
                }
                Each(m => m.Update);
                RunCoroutines(false);
                RunInvokes();
                s_MainThread.Run();
                Each(m => m.LateUpdate);
                DG.Tweening.DOTween.ManualUpdate(Time.deltaTime, Time.unscaledDeltaTime);
                RunCoroutines(true);
                FlushDestroys();
                ProcessLoads();
            }
            finally { s_InFrame = false; s_Dispatch--; s_Epoch++; SynchronizationContext.SetSynchronizationContext(context); }
        }

        static void Each(Func<Messages, MethodInfo> pick)
        {
            for (int i = 0, n = s_Behaviours.Count; i < n; i++)
            {
                var b = s_Behaviours[i];
                if (!b.m_Started || b.m_Destroyed || !b.isActiveAndEnabled || b.gameObject.IsAsset) continue;
                var mi = pick(b.Msgs);
                if (mi != null) Call(b, mi);
            }
        }

        internal static object Call(object target, MethodInfo mi, object[] args = null)
        {
            if (mi == null) return null;
            s_Dispatch++;
            try { return mi.Invoke(target, args); }
            catch (TargetInvocationException e) { Fail(e.InnerException); return null; }
            finally { s_Dispatch--; }
        }

        static void Fail(Exception e)
        {
            // Unless SwallowExceptions is set, a script's exception is rethrown to the host and
            // ends the frame; Unity only logs it and goes on with the loop.
            if (!SwallowExceptions) ExceptionDispatchInfo.Capture(e).Throw();
            Debug.LogException(e);
        }

        // Awake/OnEnable for a script whose object is active; the first Awake of scripts the host added since the last frame waits for it.
        internal static void Wake(MonoBehaviour m)
        {
            var go = m.gameObject;
            if (m.m_Destroyed || m.m_Dying || !go.activeInHierarchy || go.IsAsset) return;
            if (!m.m_Awoken)
            {
                // Unity runs Awake inside AddComponent or Instantiate; here a host-created script
                // born in this epoch, outside any dispatch, waits for Frame or Awaken instead.
                if (m.m_Born == s_Epoch && s_Dispatch == 0 && (s_ActivationDepth > 0 ? s_HostCached ??= HostCalling() : HostCalling()))
                {
                    if (!m.m_Pending) { m.m_Pending = true; s_PendingAwake.Add(m); }
                    return;
                }
                m.m_Awoken = true;
                Call(m, m.Msgs.Awake);
                if (m.m_Destroyed || !go.activeInHierarchy) return;
            }
            if (m.enabled && !m.m_EnableCalled) { m.m_EnableCalled = true; Call(m, m.Msgs.OnEnable); }
        }

        internal static void Sleep(MonoBehaviour m)
        {
            if (!m.m_EnableCalled) return;
            m.m_EnableCalled = false;
            Call(m, m.Msgs.OnDisable);
        }

        internal static void Activation(GameObject go, bool on)
        {
            if (go.IsAsset) return;
            s_ActivationDepth++;
            try
            {
                foreach (var c in go.m_Components.ToArray())
                {
                    if (c is not MonoBehaviour m) continue;
                    if (on) Wake(m);
                    else { Sleep(m); StopCoroutines(m); }
                }
                foreach (var ch in go.transform.m_Children.ToArray())
                    if (ch.gameObject.m_ActiveSelf && go.activeInHierarchy == on) Activation(ch.gameObject, on);
            }
            finally { if (--s_ActivationDepth == 0) s_HostCached = null; }
        }

        static void FlushPending()
        {
            for (int i = 0; i < s_PendingAwake.Count; i++) { s_PendingAwake[i].m_Pending = false; Wake(s_PendingAwake[i]); }
            s_PendingAwake.Clear();
        }

        static bool HostCalling()
        {
            foreach (var f in new System.Diagnostics.StackTrace(2, false).GetFrames())
            {
                var a = f.GetMethod()?.DeclaringType?.Assembly;
                if (a == null || a == typeof(EngineHost).Assembly || a == typeof(object).Assembly) continue;
                var n = a.GetName().Name;
                if (n.StartsWith("System") || n.StartsWith("Microsoft") || n.StartsWith("xunit")) continue;
                if (!s_HostAssembly.TryGetValue(a, out var host))
                    s_HostAssembly[a] = host = !AppDomain.CurrentDomain.GetAssemblies().Any(x => x != a && x.GetReferencedAssemblies().Any(r => r.Name == n));
                return host;
            }
            return true;
        }

        internal static void StopCoroutines(MonoBehaviour m) { foreach (var c in s_Coroutines) if (c.m_Owner == m) c.m_Done = true; }

        internal static void Step(Coroutine c)
        {
            s_Dispatch++;
            try
            {
                while (!c.m_Done)
                {
                    if (c.m_Stack.Count == 0) { c.m_Done = true; return; }
                    var e = c.m_Stack.Peek();
                    bool more;
                    try { more = e.MoveNext(); }
                    catch (Exception ex) { c.m_Done = true; Fail(ex); return; }
                    if (c.m_Done) return;
                    if (!more) { c.m_Stack.Pop(); continue; }
                    var y = e.Current;
                    if (y is IEnumerator inner) { c.m_Stack.Push(inner); continue; }
                    if (y is Coroutine r && r.m_Done) continue;
                    c.m_Frame = Time.frameCount;
                    c.m_Until = 0;
                    c.m_Target = y;
                    c.m_Wait = y switch
                    {
                        WaitForEndOfFrame => Coroutine.Wait.EndOfFrame,
                        Coroutine => Coroutine.Wait.Routine,
                        AsyncOperation => Coroutine.Wait.Async,
                        _ => Coroutine.Wait.Frame
                    };
                    if (y is WaitForSeconds w) c.m_Until = Time.s_Time + w.m_Seconds;
                    return;
                }
            }
            finally { s_Dispatch--; }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var c in s_Coroutines.ToArray())
            {
                if (c.m_Done) continue;
                bool ready = endOfFrame ? c.m_Wait == Coroutine.Wait.EndOfFrame : c.m_Wait switch
                {
                    Coroutine.Wait.Frame => Time.frameCount > c.m_Frame && Time.s_Time >= c.m_Until - Eps,
                    Coroutine.Wait.Routine => ((Coroutine)c.m_Target).m_Done,
                    Coroutine.Wait.Async => ((AsyncOperation)c.m_Target).isDone,
                    _ => false
                };
                if (ready) Step(c);
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        static void RunInvokes()
        {
            foreach (var i in s_Invokes.ToArray())
            {
                if (i.Cancelled || i.Owner.m_Destroyed) { i.Cancelled = true; continue; }
                if (Time.frameCount <= i.Frame || Time.s_Time < i.Due - Eps) continue;
                if (i.Repeat > 0) { i.Due += i.Repeat; i.Frame = Time.frameCount; } else i.Cancelled = true;
                var mi = Messages.Find(i.Owner.GetType(), i.Method, null, true);
                if (mi == null) Debug.LogError($"Trying to Invoke method: {i.Owner.GetType().Name}.{i.Method} couldn't be called.");
                else Call(i.Owner, mi);
            }
            s_Invokes.RemoveAll(i => i.Cancelled);
        }

        internal static void QueueDestroy(Object obj, float t) => s_Destroys.Add((obj, Time.s_Time + t));

        static void FlushDestroys()
        {
            for (int pass = 0; pass < 100 && s_Destroys.Any(d => d.due <= Time.s_Time + Eps); pass++)
            {
                var due = s_Destroys.Where(d => d.due <= Time.s_Time + Eps).ToList();
                s_Destroys.RemoveAll(d => d.due <= Time.s_Time + Eps);
                foreach (var d in due) DestroyNow(d.obj);
            }
            s_Objects.RemoveAll(g => g.m_Destroyed);
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            if (obj is GameObject go)
            {
                var tree = new List<GameObject>();
                void Collect(GameObject g) { tree.Add(g); foreach (var ch in g.transform.m_Children.ToArray()) Collect(ch.gameObject); }
                Collect(go);
                Physics2D.EndContacts(tree.SelectMany(g => g.m_Components.OfType<Collider2D>()).ToList());
                var scripts = tree.SelectMany(g => g.m_Components.OfType<MonoBehaviour>()).ToList();
                foreach (var m in scripts) { Sleep(m); StopCoroutines(m); }
                foreach (var m in scripts) if (m.m_Awoken && !m.m_Dying) { m.m_Dying = true; Call(m, m.Msgs.OnDestroy); }
                go.transform.Attach(null);
                foreach (var g in tree) { g.m_Destroyed = true; foreach (var c in g.m_Components) c.m_Destroyed = true; }
            }
            else if (obj is Component c)
            {
                // A Transform is skipped without a message; Unity refuses too but logs an error.
                if (c is Transform) return;
                if (c is Collider2D col) Physics2D.EndContacts(new[] { col });
                if (c is MonoBehaviour m)
                {
                    Sleep(m);
                    StopCoroutines(m);
                    if (m.m_Awoken && !m.m_Dying) { m.m_Dying = true; Call(m, m.Msgs.OnDestroy); }
                }
                c.m_Destroyed = true;
                c.gameObject?.m_Components.Remove(c);
            }
            else obj.m_Destroyed = true;
        }

        internal static void RequestLoad(string name, AsyncOperation op) => s_Loads.Add((name, op));

        static void ProcessLoads()
        {
            while (s_Loads.Count > 0 && (s_Loads[0].op == null || s_Loads[0].op.allowSceneActivation))
            {
                var (name, op) = s_Loads[0];
                s_Loads.RemoveAt(0);
                foreach (var go in s_Objects.ToArray())
                    if (!go.m_Destroyed && go.transform.m_Parent == null && !go.m_DontDestroy && !go.IsAsset) DestroyNow(go);
                s_Objects.RemoveAll(g => g.m_Destroyed);
                s_Behaviours.RemoveAll(b => b.m_Destroyed);
                ActiveScene = name;
                LoadedScenes.Add(name);
                if (s_Scenes.TryGetValue(name, out var build))
                {
                    int d = s_Dispatch;
                    s_Dispatch = 0;
                    try { build(); } finally { s_Dispatch = d; }
                }
                FlushPending();
                if (op != null) op.isDone = true;
            }
        }

        public static void SetField(object target, string field, object value)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                const BindingFlags f = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                var fi = t.GetField(field, f) ?? t.GetField($"<{field}>k__BackingField", f);
                if (fi != null) { fi.SetValue(target, Convert(value, fi.FieldType)); return; }
                var pi = t.GetProperty(field, f);
                if (pi?.SetMethod != null) { pi.SetValue(target, Convert(value, pi.PropertyType)); return; }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        public static T GetField<T>(object target, string field)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                const BindingFlags f = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                var fi = t.GetField(field, f) ?? t.GetField($"<{field}>k__BackingField", f);
                if (fi != null) return (T)fi.GetValue(target);
                var pi = t.GetProperty(field, f);
                if (pi?.GetMethod != null) return (T)pi.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value)) return value;
            if (type.IsArray && value is IEnumerable e)
            {
                var items = e.Cast<object>().ToArray();
                var a = Array.CreateInstance(type.GetElementType(), items.Length);
                for (int i = 0; i < items.Length; i++) a.SetValue(Convert(items[i], type.GetElementType()), i);
                return a;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && value is IEnumerable l)
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var x in l) list.Add(Convert(x, type.GetGenericArguments()[0]));
                return list;
            }
            if (value is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            if (value is Component c && type == typeof(GameObject)) return c.gameObject;
            if (value is Component c2 && typeof(Component).IsAssignableFrom(type)) return c2.gameObject.GetComponent(type);
            if (type.IsEnum) return Enum.ToObject(type, value);
            return System.Convert.ChangeType(value, type);
        }

        public static void Reset()
        {
            bool swallow = SwallowExceptions;
            SwallowExceptions = true;
            try { foreach (var go in s_Objects.ToArray()) if (go.transform.m_Parent == null) DestroyNow(go); }
            finally { SwallowExceptions = swallow; }
            foreach (var l in new IList[] { s_Objects, s_Behaviours, s_Coroutines, s_Invokes, s_PendingAwake, s_Destroys, s_Loads, LoadedScenes, Debug.Messages }) l.Clear();
            s_Scenes.Clear();
            s_Resources.Clear();
            s_MainThread.Clear();
            ActiveScene = "";
            s_FixedAccumulator = 0;
            Time.Reset();
            Application.Reset();
            Screen.Reset();
            SystemInfo.Reset();
            Cursor.visible = true;
        }
    }
}
