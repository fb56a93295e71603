// Stand-in for FMOD for Unity (FMODUnity): RuntimeManager, EventReference, StudioEventEmitter, StudioListener; plain, with a record tests read.
using System.Collections.Generic;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    [global::System.Serializable]
    public struct EventReference
    {
        public string Path;
        /// <summary>
        /// IsNull here tests only Path, while FMOD for Unity identifies a reference by its GUID and
        /// IsNull tests that.
        /// </summary>
        public bool IsNull => string.IsNullOrEmpty(Path);
        public static EventReference Find(string path) => new EventReference { Path = path };
        public override string ToString() => Path;
    }

    /// <summary>What one event instance (or one-shot) was given.</summary>
    internal sealed class FmodInstanceRecord
    {
        public string Path; public bool Started, Stopped, Released; public int StartCount;
        public Vector3 Position; public GameObject AttachedTo;
        public readonly Dictionary<string, float> Parameters = new Dictionary<string, float>();
    }

    public static class RuntimeManager
    {
        // The record for tests: banks loaded, global parameters, VCA volumes, every instance and one-shot.
        internal static readonly HashSet<string> LoadedBanks = new HashSet<string>();
        internal static readonly Dictionary<string, float> GlobalParameters = new Dictionary<string, float>();
        internal static readonly Dictionary<string, float> VcaVolumes = new Dictionary<string, float>();
        internal static readonly List<FmodInstanceRecord> Instances = new List<FmodInstanceRecord>();
        internal static void ResetRecord() { LoadedBanks.Clear(); GlobalParameters.Clear(); VcaVolumes.Clear(); Instances.Clear(); }

        /// <summary>
        /// This always returns a default handle, not a live Studio system as in FMOD for Unity.
        /// </summary>
        public static FMOD.Studio.System StudioSystem => default;

        public static EventInstance CreateInstance(EventReference eventReference)
        {
            var rec = new FmodInstanceRecord { Path = eventReference.Path };
            Instances.Add(rec);
            return new EventInstance { rec = rec };
        }

        public static void PlayOneShot(EventReference eventReference, Vector3 position = default)
        {
            var i = CreateInstance(eventReference); i.rec.Position = position; i.start(); i.release();
        }

        public static void PlayOneShotAttached(EventReference eventReference, GameObject gameObject)
        {
            var i = CreateInstance(eventReference); i.rec.AttachedTo = gameObject; i.start(); i.release();
        }

        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform, bool nonRigidbodyVelocity = false)
        {
            if (instance.rec != null) instance.rec.AttachedTo = transform ? transform.gameObject : null;
        }

        /// <summary>
        /// A set of names stands in for loaded banks, so one UnloadBank drops a bank however often
        /// it was loaded, unlike FMOD for Unity, which counts loads.
        /// </summary>
        public static void LoadBank(string bankName, bool loadSamples = false) => LoadedBanks.Add(bankName);
        public static void UnloadBank(string bankName) => LoadedBanks.Remove(bankName);
        public static VCA GetVCA(string path) => new VCA { path = path };
    }

    public class StudioEventEmitter : MonoBehaviour
    {
        public EventReference EventReference;
        public bool AllowFadeout = true;
        EventInstance instance;

        public EventInstance EventInstance => instance;

        void Ensure() { if (!instance.IsValid) { instance = RuntimeManager.CreateInstance(EventReference); instance.rec.AttachedTo = gameObject; } }
        public void Play() { Ensure(); instance.start(); }
        public void Stop() { if (instance.IsValid) instance.stop(AllowFadeout ? STOP_MODE.ALLOWFADEOUT : STOP_MODE.IMMEDIATE); }
        public bool IsPlaying() => instance.IsValid && instance.rec.Started && !instance.rec.Stopped;
        public void SetParameter(string name, float value, bool ignoreseekspeed = false) { Ensure(); instance.setParameterByName(name, value, ignoreseekspeed); }
    }

    public class StudioListener : MonoBehaviour
    {
        public GameObject attenuationObject;
    }
}
