// Stand-in for UnityEngine (Unity engine particles): ParticleSystem and its modules; plain, nothing is simulated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        [NonSerialized] internal bool playing;
        [NonSerialized] internal int playCount, count;
        internal MinMaxGradient startColor = Color.white;
        internal MinMaxCurve startSize = 1f, startRotationZ = 0f, rateOverTime = 10f;
        internal bool loop = true;
        internal readonly Dictionary<int, Burst> bursts = new Dictionary<int, Burst>();
        internal ParticleSystemAnimationRowMode rowMode;
        internal int rowIndex, numTilesY = 1;
        [NonSerialized] internal readonly Dictionary<GameObject, List<ParticleCollisionEvent>> collisionEvents = new Dictionary<GameObject, List<ParticleCollisionEvent>>();

        public bool isPlaying => playing;
        public int particleCount => count;
        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public TextureSheetAnimationModule textureSheetAnimation => new TextureSheetAnimationModule(this);
        /// <summary>
        /// playCount counts the calls; child particle systems are not started, whereas Unity's Play
        /// starts them by default.
        /// </summary>
        public void Play() { playing = true; playCount++; }
        public void Stop() => playing = false;
        public void Clear() => count = 0;
        /// <summary>
        /// Only adds to particleCount, uncapped, and nothing expires, so the count holds until
        /// Clear; Unity caps emission at the maximum particle count and particles die over their
        /// lifetime.
        /// </summary>
        public void Emit(int count) => this.count += count;

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxGradient startColor { get => ps.startColor; set => ps.startColor = value; }
            public MinMaxCurve startSize { get => ps.startSize; set => ps.startSize = value; }
            public MinMaxCurve startRotationZ { get => ps.startRotationZ; set => ps.startRotationZ = value; }
            public bool loop { get => ps.loop; set => ps.loop = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxCurve rateOverTime { get => ps.rateOverTime; set => ps.rateOverTime = value; }
            public float rateOverTimeMultiplier { get => ps.rateOverTime.constant; set => ps.rateOverTime = value; }
            public void SetBurst(int index, Burst burst) => ps.bursts[index] = burst;
        }

        public struct TextureSheetAnimationModule
        {
            readonly ParticleSystem ps;
            internal TextureSheetAnimationModule(ParticleSystem ps) { this.ps = ps; }
            public ParticleSystemAnimationRowMode rowMode { get => ps.rowMode; set => ps.rowMode = value; }
            public int rowIndex { get => ps.rowIndex; set => ps.rowIndex = value; }
            public int numTilesY { get => ps.numTilesY; set => ps.numTilesY = value; }
        }

        public struct Burst
        {
            public MinMaxCurve count { get; set; }
        }

        public struct MinMaxCurve
        {
            public float constant { get; set; }
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public Color color { get; set; }
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }

    public enum ParticleSystemAnimationRowMode { Custom }

    public struct ParticleCollisionEvent
    {
        readonly Vector3 m_Intersection;
        internal ParticleCollisionEvent(Vector3 intersection) { m_Intersection = intersection; }
        public Vector3 intersection => m_Intersection;
    }

    public static class ParticlePhysicsExtensions
    {
        public static int GetCollisionEvents(this ParticleSystem ps, GameObject go, List<ParticleCollisionEvent> collisionEvents)
        {
            collisionEvents.Clear();
            // Events come only from collisionEvents entries for that object, never from collisions
            // as in Unity.
            if (ps.collisionEvents.TryGetValue(go, out var list)) collisionEvents.AddRange(list);
            return collisionEvents.Count;
        }
    }
}
