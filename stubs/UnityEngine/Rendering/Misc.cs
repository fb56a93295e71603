// Stand-in for UnityEngine (Unity engine): Camera, Gizmos, AudioClip/AudioSource, ScreenCapture; plain, nothing drawn or played.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public static Camera main => GameObject.FindWithTag("MainCamera")?.GetComponent<Camera>();
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }

    public sealed class AudioClip : Object { }

    public sealed class AudioSource : Behaviour
    {
        [NonSerialized] internal readonly List<AudioClip> playedOneShots = new List<AudioClip>();
        /// <summary>
        /// Only records the clip in playedOneShots; Unity plays it.
        /// </summary>
        public void PlayOneShot(AudioClip clip) => playedOneShots.Add(clip);
    }

    public static class ScreenCapture
    {
        internal static readonly List<string> captured = new List<string>();
        /// <summary>
        /// Only records the file name in captured; Unity writes a screenshot image to that file.
        /// </summary>
        public static void CaptureScreenshot(string filename) => captured.Add(filename);
    }
}

namespace UnityEngine.Rendering.Universal
{
    public sealed class Light2D : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
    }
}

namespace UnityEngine.Animations
{
    public struct ConstraintSource
    {
        public Transform sourceTransform { get; set; }
        public float weight { get; set; }
    }

    public sealed class PositionConstraint : Behaviour
    {
        internal readonly List<ConstraintSource> sources = new List<ConstraintSource>();
        public bool constraintActive { get; set; }
        public int sourceCount => sources.Count;
        public int AddSource(ConstraintSource source) { sources.Add(source); return sources.Count - 1; }
        public void RemoveSource(int index) => sources.RemoveAt(index);
    }
}

// Namespaces the game names in a using but takes nothing from.
namespace UnityEngine.Audio { internal static class NamespacePlaceholder { } }
namespace UnityEngine.Networking { internal static class NamespacePlaceholder { } }
namespace UnityEngine.Serialization { internal static class NamespacePlaceholder { } }
namespace Unity.Collections { internal static class NamespacePlaceholder { } }

namespace Unity.VisualScripting
{
    // Yielded from coroutines; the coroutine runner waits one frame for it.
    public sealed class WaitForNextFrameUnit { }
}
