// Stand-in for UnityEngine (Unity engine core): Object with destroyed-object null semantics, Instantiate, Destroy, Find*.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum FindObjectsInactive { Include = 1 }
    public enum FindObjectsSortMode { None }

    public class Object
    {
        [NonSerialized] static int s_NextId;
        [NonSerialized] readonly int m_Id = ++s_NextId;
        [NonSerialized] internal bool m_Destroyed;
        [NonSerialized] string m_Name = "";

        public string name
        {
            get => this is Component c ? c.gameObject?.name : m_Name;
            set { if (this is Component c) c.gameObject.name = value; else m_Name = value; }
        }

        public override int GetHashCode() => m_Id;
        public override bool Equals(object other) => (other == null || other is Object) && Same(this, other as Object);
        public override string ToString() => m_Destroyed ? "null" : $"{name} ({GetType().FullName})";

        static bool Same(Object a, Object b)
        {
            if (a is null) return b is null || b.m_Destroyed;
            if (b is null) return a.m_Destroyed;
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object a, Object b) => Same(a, b);
        public static bool operator !=(Object a, Object b) => !Same(a, b);
        public static implicit operator bool(Object o) => o is not null && !o.m_Destroyed;

        public static T Instantiate<T>(T original) where T : Object => Cloner.Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Cloner.Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Cloner.Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            Cloner.Clone(original, parent, true, position, rotation);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) { if (obj is not null && !obj.m_Destroyed) EngineHost.QueueDestroy(obj, t); }
        public static void DestroyImmediate(Object obj) { if (obj is not null) EngineHost.DestroyNow(obj); }

        /// <summary>
        /// This stub marks any game object, children included, and logs nothing. Unity applies
        /// DontDestroyOnLoad only to root objects or to components on them, and warns otherwise.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.m_DontDestroy = true;
        }

        internal static IEnumerable<Object> Live(bool includeInactive)
        {
            foreach (var go in EngineHost.s_Objects)
            {
                if (go.m_Destroyed || go.IsAsset || (!includeInactive && !go.activeInHierarchy)) continue;
                yield return go;
                foreach (var c in go.m_Components) if (!c.m_Destroyed) yield return c;
            }
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectOfType<T>(false);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => Live(includeInactive).OfType<T>().FirstOrDefault();
        public static Object FindObjectOfType(Type type) => Live(false).FirstOrDefault(type.IsInstanceOfType);
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => Live(includeInactive).OfType<T>().ToArray();
        public static T FindAnyObjectByType<T>() where T : Object => FindObjectOfType<T>(false);
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object =>
            FindObjectsOfType<T>(findObjectsInactive == FindObjectsInactive.Include);
    }

    // Deep copy for Instantiate: copies hierarchies and serialized fields, remapping references into the copy.
    internal static class Cloner
    {
        static readonly Assembly s_Stubs = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new();
        static readonly Dictionary<Type, bool> s_DeepStruct = new();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static T Clone<T>(T original, Transform parent, bool worldSpace, Vector3? pos, Quaternion? rot) where T : Object
        {
            if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                var copy = (Object)New(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }
            var pairs = new List<(Component, Component)>();
            var root = Make(srcGo, map, pairs);
            foreach (var (s, d) in pairs) CopyFields(s, d, map);
            root.name = srcGo.name + "(Clone)";
            var t = root.transform;
            if (parent != null) t.Attach(parent);
            if (pos.HasValue) { t.position = pos.Value; t.rotation = rot.Value; }
            else if (worldSpace || (parent == null && srcGo.transform.parent != null))
            { t.position = srcGo.transform.position; t.rotation = srcGo.transform.rotation; }
            EngineHost.Activation(root, true);
            return (T)map[original];
        }

        static GameObject Make(GameObject s, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var d = new GameObject(s.name, s.transform is RectTransform) { tag = s.tag, layer = s.layer };
            d.m_ActiveSelf = s.m_ActiveSelf;
            map[s] = d;
            map[s.transform] = d.transform;
            pairs.Add((s.transform, d.transform));
            foreach (var c in s.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var n = (Component)New(c.GetType());
                d.Attach(n);
                map[c] = n;
                pairs.Add((c, n));
            }
            foreach (var ch in s.transform.m_Children)
                Make(ch.gameObject, map, pairs).transform.Attach(d.transform);
            return d;
        }

        static object New(Type t) => t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
            ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

        static bool IsStub(Type t) => t.Assembly == s_Stubs;

        static FieldInfo[] Fields(Type type)
        {
            if (s_Fields.TryGetValue(type, out var r)) return r;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Flags))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute)) || f.IsLiteral || t.GetEvent(f.Name, Flags) != null) continue;
                    if (IsStub(t) || (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && UnitySerializable(f.FieldType)))
                        list.Add(f);
                }
            return s_Fields[type] = list.ToArray();
        }

        /// <summary>
        /// Multi-dimensional arrays, jagged arrays and nested lists pass this test, although Unity
        /// does not serialize them.
        /// </summary>
        static bool UnitySerializable(Type t) =>
            !typeof(Delegate).IsAssignableFrom(t) && !typeof(IDictionary).IsAssignableFrom(t) &&
            !(t.IsGenericType && t.GetGenericTypeDefinition() != typeof(List<>) && typeof(IEnumerable).IsAssignableFrom(t));

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            (src as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            foreach (var f in Fields(src.GetType())) f.SetValue(dst, Value(f.GetValue(src), map));
            (dst as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        static bool DeepStruct(Type t)
        {
            if (s_DeepStruct.TryGetValue(t, out var r)) return r;
            s_DeepStruct[t] = false;
            return s_DeepStruct[t] = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Any(f => !f.FieldType.IsPrimitive && !f.FieldType.IsEnum && (!f.FieldType.IsValueType || DeepStruct(f.FieldType)));
        }

        static object Value(object v, Dictionary<object, object> map)
        {
            // A null field of a [Serializable] class type stays null in the copy. Unity serializes
            // such a field inline and gives the clone a new default instance.
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var c) ? c : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Type) return v;
            if (v is Delegate d) return Remap(d, map);
            if (t.IsValueType)
            {
                if (DeepStruct(t)) foreach (var f in Fields(t)) f.SetValue(v, Value(f.GetValue(v), map));
                return v;
            }
            // Two fields that hold one [Serializable] object still share a single copy here,
            // through the map. Unity serializes each such field by value, so the clone gets
            // separate instances unless SerializeReference is used.
            if (map.TryGetValue(v, out var seen)) return seen;
            if (v is IEnumerable e) return Collection(e, t, map);
            // An instance of a class without [Serializable] is passed on as the same reference, so
            // the original and the clone share it. Unity does not serialize such a field, and the
            // clone keeps whatever its constructor or field initializer set.
            if (!t.IsDefined(typeof(SerializableAttribute), false) && !IsStub(t)) return v;
            var n = New(t);
            map[v] = n;
            CopyFields(v, n, map);
            return n;
        }

        static object Collection(IEnumerable v, Type t, Dictionary<object, object> map)
        {
            try
            {
                if (v is Array a)
                {
                    var r = Array.CreateInstance(t.GetElementType(), a.Length);
                    map[v] = r;
                    for (int i = 0; i < a.Length; i++) r.SetValue(Value(a.GetValue(i), map), i);
                    return r;
                }
                if (v is IDictionary d)
                {
                    var r = (IDictionary)Activator.CreateInstance(t);
                    map[v] = r;
                    foreach (DictionaryEntry en in d) r[Value(en.Key, map)] = Value(en.Value, map);
                    return r;
                }
                if (v is IList l)
                {
                    var r = (IList)Activator.CreateInstance(t);
                    map[v] = r;
                    foreach (var x in l) r.Add(Value(x, map));
                    return r;
                }
                var et = t.GetInterfaces().First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>)).GetGenericArguments()[0];
                var tmp = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(et));
                foreach (var x in v) tmp.Add(Value(x, map));
                return map[v] = Activator.CreateInstance(t, tmp);
            }
            catch (Exception) { return v; }
        }

        static Delegate Remap(Delegate d, Dictionary<object, object> map)
        {
            Delegate r = null;
            foreach (var x in d.GetInvocationList())
                r = Delegate.Combine(r, x.Target is Object o && map.TryGetValue(o, out var c) ? Delegate.CreateDelegate(x.GetType(), c, x.Method) : x);
            return r;
        }
    }
}
