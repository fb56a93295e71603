// Stand-in for UnityEngine (Unity engine animation): Animator, AnimationClip; plain, parameters and triggers kept.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Records trigger, bool, float and layer-weight calls without running any state machine.
    /// Hashes are mapped back to names, so the id and name setters share one store.
    /// </summary>
    public class Animator : Behaviour
    {
        static readonly Dictionary<int, string> hashNames = new Dictionary<int, string>();
        [NonSerialized] internal readonly List<string> firedTriggers = new List<string>();
        [NonSerialized] internal readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        [NonSerialized] internal readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        [NonSerialized] internal readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
        internal string stateName = "";
        public float speed { get; set; } = 1f;

        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (char c in name) h = (h ^ c) * 16777619;
                lock (hashNames) hashNames[h] = name;
                return h;
            }
        }
        static string NameOf(int id) { lock (hashNames) return hashNames.TryGetValue(id, out var n) ? n : id.ToString(); }

        public void SetTrigger(string name) => firedTriggers.Add(name);
        public void SetBool(string name, bool value) => bools[name] = value;
        public void SetBool(int id, bool value) => SetBool(NameOf(id), value);
        public void SetFloat(int id, float value) => floats[NameOf(id)] = value;
        public void SetLayerWeight(int layerIndex, float weight) => layerWeights[layerIndex] = weight;
        /// <summary>
        /// layerIndex is ignored, and every layer reports the one stored stateName.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(stateName);
    }

    public struct AnimatorStateInfo
    {
        readonly string m_Name;
        internal AnimatorStateInfo(string name) { m_Name = name; }
        public bool IsName(string name) => name == m_Name;
    }

    public sealed class AnimationClip : Object
    {
        public float length { get; internal set; }
    }
}
