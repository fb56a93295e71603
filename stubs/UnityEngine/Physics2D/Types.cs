// Stand-in for UnityEngine (Unity 2D physics): hits, contacts, collisions, LayerMask, materials, enums and the 3D Collider/Collision names.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Hit, contact and collision data built by Physics2D, plus LayerMask and a few enums.
    /// </summary>
    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public float distance { get; internal set; }
    }

    public struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
    }

    public class Collision2D
    {
        readonly Collider2D _collider;
        readonly Rigidbody2D _body, _ownBody;
        public ContactPoint2D[] contacts { get; }

        internal Collision2D(Collider2D self, Collider2D other, bool touching)
        {
            _collider = other;
            _body = other is null ? null : other.Body;
            _ownBody = self.Body;
            // A collision carries at most one approximate contact point, unlike Unity's full
            // contact manifold.
            contacts = Array.Empty<ContactPoint2D>();
            if (!touching || other == null) return;
            Shape.Contact(self.WorldShape, other.WorldShape, out Vector2 p, out Vector2 n);
            contacts = new[] { new ContactPoint2D { point = p, normal = n } };
        }

        public GameObject gameObject => _body is null ? _collider?.gameObject : _body.gameObject;
        public Transform transform => gameObject?.transform;
        public Vector2 relativeVelocity
        {
            get
            {
                Vector2 a = _ownBody != null ? _ownBody.velocity : new Vector2(0f, 0f), b = _body != null ? _body.velocity : new Vector2(0f, 0f);
                return b - a;
            }
        }
    }

    [Serializable]
    public struct LayerMask
    {
        static readonly string[] Names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
        /// <summary>
        /// Only the built-in names listed above are found. Custom layer names give -1, unlike
        /// Unity, which returns their configured index.
        /// </summary>
        public static int NameToLayer(string layerName) => layerName == null ? -1 : Array.IndexOf(Names, layerName);
    }

    public class PhysicsMaterial2D : Object { }

    public enum ForceMode2D { Force = 0, Impulse = 1 }
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }
    public enum CapsuleDirection2D { Vertical = 0 }
    [Flags]
    public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4, FreezeAll = 7 }

    public class Collider : Component { }
    public class Collision
    {
        public GameObject gameObject { get; internal set; }
    }
}
