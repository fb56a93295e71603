// Stand-in for UnityEngine (Unity engine core): GameObject, Component and Behaviour.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unity also declares RequireReceiver with the value 0, which is what
    /// default(SendMessageOptions) gives. This stub names only DontRequireReceiver, so a zero
    /// option has no name here.
    /// </summary>
    public enum SendMessageOptions { DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> m_Components = new();
        [NonSerialized] internal bool m_ActiveSelf = true, m_DontDestroy, m_IsAsset;
        [NonSerialized] Transform m_Transform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, components.Contains(typeof(RectTransform)))
        {
            foreach (var t in components) AddComponent(t);
        }

        internal GameObject(string name, bool rect)
        {
            this.name = name;
            Attach(m_Transform = rect ? new RectTransform() : new Transform());
            EngineHost.s_Objects.Add(this);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        /// <summary>
        /// This stub only compares the strings, so a tag that was never defined gives false without
        /// a word. Unity logs an error for an undefined tag.
        /// </summary>
        public bool CompareTag(string tag) => this.tag == tag;
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveSelf && (m_Transform.m_Parent == null || m_Transform.m_Parent.gameObject.activeInHierarchy);
        internal bool IsAsset => m_IsAsset || (m_Transform.m_Parent != null && m_Transform.m_Parent.gameObject.IsAsset);

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            if (was != activeInHierarchy) EngineHost.Activation(this, !was);
        }

        internal void Attach(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
            if (c is MonoBehaviour mb) { mb.m_Born = EngineHost.s_Epoch; EngineHost.s_Behaviours.Add(mb); }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return type == typeof(RectTransform) ? ToRect() : m_Transform;
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { r.m_Type0, r.m_Type1 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (c is MonoBehaviour mb) EngineHost.Wake(mb);
            return c;
        }

        RectTransform ToRect()
        {
            if (m_Transform is RectTransform rt) return rt;
            var old = m_Transform;
            rt = new RectTransform { m_LocalPosition = old.m_LocalPosition, m_LocalRotation = old.m_LocalRotation, m_LocalScale = old.m_LocalScale, m_Parent = old.m_Parent };
            rt.m_GameObject = this;
            rt.m_Children.AddRange(old.m_Children);
            foreach (var ch in rt.m_Children) ch.m_Parent = rt;
            if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
            m_Components[m_Components.IndexOf(old)] = m_Transform = rt;
            old.m_Destroyed = true;
            return rt;
        }

        public Component GetComponent(Type type) => m_Components.FirstOrDefault(c => !c.m_Destroyed && type.IsInstanceOfType(c));
        public T GetComponent<T>()
        {
            foreach (var c in m_Components) if (!c.m_Destroyed && c is T t) return t;
            return default;
        }

        public T[] GetComponents<T>() => m_Components.Where(c => !c.m_Destroyed).OfType<T>().ToArray();
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;

        IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var ch in m_Transform.m_Children.ToArray())
                foreach (var g in ch.gameObject.Tree(includeInactive)) yield return g;
        }

        IEnumerable<GameObject> Up(bool includeInactive)
        {
            for (var t = m_Transform; t != null; t = t.m_Parent)
                if (includeInactive || t.gameObject.activeInHierarchy) yield return t.gameObject;
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Tree(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public T GetComponentInParent<T>() => GetComponentsInParent<T>(false).FirstOrDefault();
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive) => Up(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();

        /// <summary>
        /// Here an undefined tag gives an empty array, or null from FindWithTag. Unity throws a
        /// UnityException for a tag that is not defined.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => Live(false).OfType<GameObject>().Where(g => g.tag == tag).ToArray();
        public static GameObject FindWithTag(string tag) => Live(false).OfType<GameObject>().FirstOrDefault(g => g.tag == tag);

        /// <summary>
        /// The options argument is never read. When no component has the method, the stub skips it
        /// silently, while Unity logs an error under RequireReceiver.
        /// </summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (m_Destroyed || !activeInHierarchy) return;
            foreach (var c in m_Components.ToArray())
            {
                if (c is not MonoBehaviour mb || mb.m_Destroyed) continue;
                var mi = Messages.Find(mb.GetType(), methodName, value);
                if (mi == null) continue;
                EngineHost.Call(mb, mi, mi.GetParameters().Length == 0 ? null : new[] { value });
            }
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject m_GameObject;
        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;
        public string tag { get => m_GameObject.tag; set => m_GameObject.tag = value; }
        public bool CompareTag(string tag) => m_GameObject.CompareTag(tag);
        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
        public T[] GetComponentsInParent<T>() => m_GameObject.GetComponentsInParent<T>();
    }

    public class Behaviour : Component
    {
        bool m_Enabled = true;
        public bool isActiveAndEnabled => m_Enabled && gameObject != null && gameObject.activeInHierarchy;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (this is not MonoBehaviour mb) return;
                if (value) EngineHost.Wake(mb); else EngineHost.Sleep(mb);
            }
        }
    }
}
