// Stand-in for UnityEngine (Unity 2D physics): Collider2D and the box, circle and capsule colliders (axis-aligned, rotation ignored).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Gives each collider a world-space circle or axis-aligned box from transform position,
    /// lossyScale and offset, and answers bounds, ClosestPoint and Cast from that shape.
    /// </summary>
    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        public PhysicsMaterial2D sharedMaterial;

        internal Rigidbody2D Body => GetComponentInParent<Rigidbody2D>();
        internal virtual Shape WorldShape => BoxShape(new Vector2(1f, 1f));

        internal Shape BoxShape(Vector2 size)
        {
            var s = transform.lossyScale; var c = WorldCenter;
            return Shape.Box(c.x, c.y, size.x * s.x / 2, size.y * s.y / 2);
        }

        internal Vector2 WorldCenter
        {
            get { var p = transform.position; var s = transform.lossyScale; return new Vector2(p.x + offset.x * s.x, p.y + offset.y * s.y); }
        }

        public Bounds bounds
        {
            get { var s = WorldShape; return new Bounds(new Vector3(s.X, s.Y, transform.position.z), new Vector3(s.Hx * 2, s.Hy * 2, 0f)); }
        }

        public Vector2 ClosestPoint(Vector2 position) => WorldShape.Closest(position.x, position.y);

        public int Cast(Vector2 direction, RaycastHit2D[] results)
        {
            var hits = Physics2D.Cast(WorldShape, direction, float.PositiveInfinity, ~0, this);
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);
        internal override Shape WorldShape => BoxShape(size);
    }

    public class CapsuleCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(0.5f, 1f);
        public CapsuleDirection2D direction = CapsuleDirection2D.Vertical;
        /// <summary>
        /// The capsule is swept and overlapped as a plain box of size, and direction is ignored,
        /// unlike Unity, whose capsule has rounded ends.
        /// </summary>
        internal override Shape WorldShape => BoxShape(size);
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal override Shape WorldShape
        {
            get { var s = transform.lossyScale; var c = WorldCenter; return Shape.Circ(c.x, c.y, radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y))); }
        }
    }
}
