// Stand-in for UnityEngine (Unity engine core): Transform hierarchy with real TRS math, and RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Vector3 m_LocalPosition;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;
        [NonSerialized] internal Transform m_Parent;
        [NonSerialized] internal readonly List<Transform> m_Children = new();

        internal Transform() { }

        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = Norm(value); }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
        public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => m_Parent == null ? m_LocalPosition : m_Parent.Point(m_LocalPosition);
            set => m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            set => localRotation = m_Parent == null ? value : Inv(m_Parent.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => m_Parent == null ? m_LocalScale : Scale(m_Parent.lossyScale, m_LocalScale);
        public Vector3 right { get => rotation * Right; set => rotation = FromTo(Right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = FromTo(Vector3.up, value); }
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        public void Rotate(Vector3 eulers) => localRotation = m_LocalRotation * Quaternion.Euler(eulers);
        public void Rotate(Vector3 axis, float angle) => localRotation = m_LocalRotation * Quaternion.AngleAxis(angle, axis);

        public Transform parent { get => m_Parent; set => SetParent(value, true); }
        public Transform root => m_Parent == null ? this : m_Parent.root;
        public int childCount => m_Children.Count;
        public Transform GetChild(int index) => m_Children[index];
        public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();
        public void SetAsFirstSibling() => Sibling(0);
        public void SetAsLastSibling() => Sibling(-1);
        public void DetachChildren() { foreach (var c in m_Children.ToArray()) c.SetParent(null, true); }
        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == m_Parent) return;
            for (var t = parent; t != null; t = t.m_Parent) if (t == this) return;
            var go = gameObject;
            bool was = go.activeInHierarchy;
            Vector3 p = position, s = lossyScale;
            Quaternion r = rotation;
            Attach(parent);
            if (worldPositionStays)
            {
                position = p;
                rotation = r;
                m_LocalScale = parent == null ? s : Div(s, parent.lossyScale);
            }
            if (was != go.activeInHierarchy) EngineHost.Activation(go, !was);
        }

        internal void Attach(Transform parent)
        {
            m_Parent?.m_Children.Remove(this);
            m_Parent = parent;
            parent?.m_Children.Add(this);
        }

        void Sibling(int index)
        {
            if (m_Parent == null) return;
            m_Parent.m_Children.Remove(this);
            m_Parent.m_Children.Insert(index < 0 ? m_Parent.m_Children.Count : index, this);
        }

        Vector3 Point(Vector3 p)
        {
            var q = m_LocalPosition + m_LocalRotation * Scale(m_LocalScale, p);
            return m_Parent == null ? q : m_Parent.Point(q);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var q = m_Parent == null ? p : m_Parent.InverseTransformPoint(p);
            return Div(Inv(m_LocalRotation) * (q - m_LocalPosition), m_LocalScale);
        }

        static readonly Vector3 Right = new Vector3(1, 0, 0);
        static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);

        static Quaternion Inv(Quaternion q)
        {
            float n = Quaternion.Dot(q, q);
            return n == 0 ? Quaternion.identity : new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
        }

        static Quaternion Norm(Quaternion q)
        {
            float n = MathF.Sqrt(Quaternion.Dot(q, q));
            return n == 0 ? Quaternion.identity : new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
        }

        static Quaternion FromTo(Vector3 from, Vector3 to)
        {
            from = from.normalized;
            to = to.normalized;
            float d = Vector3.Dot(from, to);
            if (d > 1 - 1e-6f || to == Vector3.zero) return Quaternion.identity;
            if (d < -1 + 1e-6f)
            {
                var axis = Vector3.Cross(from, Right);
                if (axis.sqrMagnitude < 1e-6f) axis = Vector3.Cross(from, Vector3.up);
                axis = axis.normalized;
                return new Quaternion(axis.x, axis.y, axis.z, 0);
            }
            var c = Vector3.Cross(from, to);
            return Norm(new Quaternion(c.x, c.y, c.z, 1 + d));
        }
    }

    public sealed class RectTransform : Transform
    {
        internal Vector2 m_SizeDelta = new Vector2(100, 100);
        /// <summary>
        /// anchoredPosition reads and writes localPosition directly, whereas in Unity it is
        /// measured from the anchors, so the two agree only when the anchor reference point sits at
        /// the parent's pivot.
        /// </summary>
        public Vector2 anchoredPosition { get => new Vector2(m_LocalPosition.x, m_LocalPosition.y); set => m_LocalPosition = new Vector3(value.x, value.y, m_LocalPosition.z); }
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
        /// <summary>
        /// The rect is always centred on the origin, as Unity's is only with a 0.5 pivot, and
        /// sizeDelta is taken as the whole size, which in Unity holds only when the anchors
        /// coincide.
        /// </summary>
        public Rect rect => new Rect(-m_SizeDelta.x / 2, -m_SizeDelta.y / 2, m_SizeDelta.x, m_SizeDelta.y);
    }
}
