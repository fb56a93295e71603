// Stand-in for UnityEngine (Unity 2D physics): Physics2D queries and the fixed-step simulation with trigger/collision messages.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Answers ray, box, capsule and circle queries by testing every live collider's world shape,
    /// returning hits sorted by distance. Simulate steps each active Rigidbody2D and then compares
    /// this step's overlapping pairs with the previous step's pairs in _pairs to send Enter, Stay
    /// and Exit messages. EndContacts sends Exit messages early for colliders being destroyed.
    /// </summary>
    public static class Physics2D
    {
        const int DefaultRaycastLayers = ~(1 << 2);
        const float Inf = float.PositiveInfinity;
        internal static Vector2 Gravity = new Vector2(0f, -9.81f);

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Inf, int layerMask = DefaultRaycastLayers)
        { var l = Cast(Shape.Circ(origin.x, origin.y, 0), direction, distance, layerMask, null); return l.Count > 0 ? l[0] : default; }
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = Inf, int layerMask = DefaultRaycastLayers)
            => Cast(Shape.Circ(origin.x, origin.y, 0), direction, distance, layerMask, null).ToArray();
        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = Inf, int layerMask = DefaultRaycastLayers)
            => Fill(Cast(Shape.Circ(origin.x, origin.y, 0), direction, distance, layerMask, null), results);
        /// <summary>
        /// angle is ignored and the box stays axis-aligned, unlike Unity, which rotates the cast
        /// box.
        /// </summary>
        public static int BoxCastNonAlloc(Vector2 origin, Vector2 size, float angle, Vector2 direction, RaycastHit2D[] results, float distance = Inf, int layerMask = DefaultRaycastLayers)
            => Fill(Cast(Shape.Box(origin.x, origin.y, size.x / 2, size.y / 2), direction, distance, layerMask, null), results);
        /// <summary>
        /// capsuleDirection and angle are ignored and the capsule is cast as an axis-aligned box,
        /// unlike Unity's rounded, rotatable capsule.
        /// </summary>
        public static int CapsuleCastNonAlloc(Vector2 origin, Vector2 size, CapsuleDirection2D capsuleDirection, float angle, Vector2 direction, RaycastHit2D[] results, float distance = Inf, int layerMask = DefaultRaycastLayers)
            => Fill(Cast(Shape.Capsule(origin, size), direction, distance, layerMask, null), results);

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        { var l = Overlap(Shape.Circ(point.x, point.y, radius), layerMask); return l.Count > 0 ? l[0] : null; }
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
            => Overlap(Shape.Circ(point.x, point.y, radius), layerMask).ToArray();
        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers)
            => Fill(Overlap(Shape.Circ(point.x, point.y, radius), layerMask), results);
        /// <summary>
        /// The capsule is tested as an axis-aligned box, and direction and angle are ignored,
        /// unlike Unity.
        /// </summary>
        public static Collider2D OverlapCapsule(Vector2 point, Vector2 size, CapsuleDirection2D direction, float angle, int layerMask = DefaultRaycastLayers)
        { var l = Overlap(Shape.Capsule(point, size), layerMask); return l.Count > 0 ? l[0] : null; }

        static int Fill<T>(List<T> l, T[] results)
        {
            int n = Math.Min(l.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = l[i];
            return n;
        }

        internal static List<Collider2D> Live(int layerMask = ~0)
        {
            var l = new List<Collider2D>();
            foreach (var c in Object.FindObjectsOfType<Collider2D>())
                if (c != null && c.enabled && c.gameObject.activeInHierarchy && (layerMask & (1 << c.gameObject.layer)) != 0) l.Add(c);
            return l;
        }

        static List<Collider2D> Overlap(Shape s, int layerMask)
        {
            var l = Live(layerMask);
            l.RemoveAll(c => !c.WorldShape.Overlaps(s));
            return l;
        }

        internal static List<RaycastHit2D> Cast(Shape s, Vector2 direction, float distance, int layerMask, Collider2D self)
        {
            var res = new List<RaycastHit2D>();
            float m = MathF.Sqrt(direction.x * direction.x + direction.y * direction.y);
            float dx = m > 1e-6f ? direction.x / m : 0, dy = m > 1e-6f ? direction.y / m : 0;
            var selfBody = self != null ? self.Body : null;
            foreach (var c in Live(layerMask))
            {
                if (self != null && (c == self || (selfBody != null && c.Body == selfBody))) continue;
                var cs = c.WorldShape;
                if (!cs.Grow(s).Ray(s.X, s.Y, dx, dy, distance, out float t, out float nx, out float ny)) continue;
                Vector2 p;
                if (t == 0) p = cs.Closest(s.X, s.Y);
                else { float e = s.Circle ? s.R : Math.Abs(nx) * s.Hx + Math.Abs(ny) * s.Hy; p = new Vector2(s.X + dx * t - nx * e, s.Y + dy * t - ny * e); }
                res.Add(new RaycastHit2D { collider = c, point = p, normal = new Vector2(nx, ny), distance = t });
            }
            var sorted = new List<RaycastHit2D>(res.Count);
            foreach (var h in res) { int i = sorted.FindLastIndex(x => x.distance <= h.distance); sorted.Insert(i + 1, h); }
            return sorted;
        }

        sealed class PairKey : IEqualityComparer<(Collider2D a, Collider2D b)>
        {
            public bool Equals((Collider2D a, Collider2D b) x, (Collider2D a, Collider2D b) y)
                => (ReferenceEquals(x.a, y.a) && ReferenceEquals(x.b, y.b)) || (ReferenceEquals(x.a, y.b) && ReferenceEquals(x.b, y.a));
            public int GetHashCode((Collider2D a, Collider2D b) p) => RuntimeHelpers.GetHashCode(p.a) ^ RuntimeHelpers.GetHashCode(p.b);
        }
        static Dictionary<(Collider2D a, Collider2D b), bool> _pairs = new Dictionary<(Collider2D a, Collider2D b), bool>(new PairKey());

        public static bool Simulate(float step)
        {
            // Bodies only move by velocity here. Overlapping colliders are never pushed apart,
            // unlike Unity, which resolves contacts, so solid objects pass through each other and
            // only receive messages.
            foreach (var rb in Object.FindObjectsOfType<Rigidbody2D>())
                if (rb != null && rb.gameObject.activeInHierarchy) rb.Step(step);

            var live = Live();
            var now = new Dictionary<(Collider2D a, Collider2D b), bool>(new PairKey());
            for (int i = 0; i < live.Count; i++)
            {
                var a = live[i]; var ra = a.Body; var sa = a.WorldShape;
                for (int j = i + 1; j < live.Count; j++)
                {
                    var b = live[j]; var rb = b.Body;
                    if (ReferenceEquals(ra, rb)) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    bool dyn = (ra != null && ra.bodyType == RigidbodyType2D.Dynamic) || (rb != null && rb.bodyType == RigidbodyType2D.Dynamic);
                    if (trigger ? (ra == null && rb == null) : !dyn) continue;
                    if (!sa.Overlaps(b.WorldShape)) continue;
                    now[(a, b)] = trigger;
                }
            }
            foreach (var kv in now)
            {
                bool had = _pairs.TryGetValue(kv.Key, out bool was) && was == kv.Value;
                Send(kv.Key.a, kv.Key.b, kv.Value, had ? "Stay" : "Enter");
            }
            foreach (var kv in _pairs)
                if (!now.TryGetValue(kv.Key, out bool t) || t != kv.Value) Send(kv.Key.a, kv.Key.b, kv.Value, "Exit");
            _pairs = now;
            // The result is always true, unlike Unity, which returns false when the simulation
            // could not run.
            return true;
        }

        // Unity's callbacksOnDisable: when colliders are destroyed their contacts end at once, while the objects
        // still exist, and the colliders that stay get their exit message.
        internal static void EndContacts(ICollection<Collider2D> gone)
        {
            foreach (var kv in new List<KeyValuePair<(Collider2D a, Collider2D b), bool>>(_pairs))
            {
                bool a = gone.Contains(kv.Key.a), b = gone.Contains(kv.Key.b);
                if (!a && !b) continue;
                _pairs.Remove(kv.Key);
                string msg = kv.Value ? "OnTriggerExit2D" : "OnCollisionExit2D";
                if (!a) SendTo(kv.Key.a, msg, kv.Value ? kv.Key.b : new Collision2D(kv.Key.a, kv.Key.b, false));
                if (!b) SendTo(kv.Key.b, msg, kv.Value ? kv.Key.a : new Collision2D(kv.Key.b, kv.Key.a, false));
            }
        }

        static void Send(Collider2D a, Collider2D b, bool trigger, string phase)
        {
            if (trigger) { SendTo(a, "OnTrigger" + phase + "2D", b); SendTo(b, "OnTrigger" + phase + "2D", a); }
            else
            {
                bool touching = phase != "Exit";
                if (a != null) SendTo(a, "OnCollision" + phase + "2D", new Collision2D(a, b, touching));
                if (b != null) SendTo(b, "OnCollision" + phase + "2D", new Collision2D(b, a, touching));
            }
        }

        static void SendTo(Collider2D self, string msg, object arg)
        {
            if (self == null || self.gameObject == null) return;
            var go = self.gameObject;
            go.SendMessage(msg, arg, SendMessageOptions.DontRequireReceiver);
            var body = self.Body;
            if (body != null && body.gameObject != null && !ReferenceEquals(body.gameObject, go))
                body.gameObject.SendMessage(msg, arg, SendMessageOptions.DontRequireReceiver);
        }
    }
}
