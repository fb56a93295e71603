// Stand-in for UnityEngine (Unity 2D physics): Rigidbody2D moved by velocity and gravity each fixed step.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Integrates velocity, gravity, drag and accumulated force each fixed step, with mass fixed at
    /// 1 and no public setter.
    /// </summary>
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity;
        public float gravityScale = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;
        public RigidbodyConstraints2D constraints;
        public PhysicsMaterial2D sharedMaterial;
        internal float mass = 1f;
        internal Vector2 _force;
        internal float _torque;

        public bool isKinematic { get => bodyType == RigidbodyType2D.Kinematic; set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        public bool freezeRotation
        {
            get => (constraints & RigidbodyConstraints2D.FreezeRotation) != 0;
            set => constraints = value ? constraints | RigidbodyConstraints2D.FreezeRotation : constraints & ~RigidbodyConstraints2D.FreezeRotation;
        }
        public Vector2 position
        {
            get { var p = transform.position; return new Vector2(p.x, p.y); }
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (bodyType != RigidbodyType2D.Dynamic) return;
            if (mode == ForceMode2D.Impulse) velocity += force / mass; else _force += force;
        }

        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
        {
            if (bodyType != RigidbodyType2D.Dynamic) return;
            if (mode == ForceMode2D.Impulse) angularVelocity += torque / mass * Mathf.Rad2Deg; else _torque += torque;
        }

        /// <summary>
        /// Teleports the transform at once, unlike Unity, which applies the move during the next
        /// physics step. MoveRotation below does the same.
        /// </summary>
        public void MovePosition(Vector2 position) => this.position = position;
        public void MoveRotation(float angle) => transform.rotation = Quaternion.Euler(0f, 0f, angle);

        internal void Step(float dt)
        {
            if (bodyType == RigidbodyType2D.Static) return;
            if (bodyType == RigidbodyType2D.Dynamic)
            {
                velocity += (Physics2D.Gravity * gravityScale + _force / mass) * dt;
                angularVelocity += _torque / mass * Mathf.Rad2Deg * dt;
                velocity *= 1f / (1f + dt * drag);
                angularVelocity *= 1f / (1f + dt * angularDrag);
            }
            _force = new Vector2(0f, 0f); _torque = 0f;
            if ((constraints & RigidbodyConstraints2D.FreezePositionX) != 0) velocity.x = 0f;
            if ((constraints & RigidbodyConstraints2D.FreezePositionY) != 0) velocity.y = 0f;
            if (freezeRotation) angularVelocity = 0f;
            if (velocity.x != 0f || velocity.y != 0f) position += velocity * dt;
            if (angularVelocity != 0f) transform.rotation = Quaternion.Euler(0f, 0f, transform.eulerAngles.z + angularVelocity * dt);
        }
    }
}
