// Stand-in for UnityEngine (Unity engine core): Time, Debug, Application, Screen, Cursor, SystemInfo, Resources, SceneManager.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        internal const float Step = 1f / 60f;
        internal static double s_Time, s_Unscaled;
        internal static bool s_InFixed;
        static float s_Delta = Step, s_Scale = 1;

        public static float deltaTime => s_InFixed ? fixedDeltaTime : s_Delta;
        public static float unscaledDeltaTime { get; private set; } = Step;
        public static float time => (float)s_Time;
        public static float realtimeSinceStartup => (float)s_Unscaled;
        public static float fixedDeltaTime { get; set; } = Step;
        public static int frameCount { get; private set; }
        public static float timeScale { get => s_Scale; set => s_Scale = Math.Max(0, value); }

        /// <summary>
        /// Each call advances one fixed 1/60 s frame, so deltaTime, time and realtimeSinceStartup
        /// follow these steps, unlike Unity, where they follow real elapsed time.
        /// </summary>
        internal static void Advance()
        {
            frameCount++;
            unscaledDeltaTime = Step;
            s_Delta = Step * s_Scale;
            s_Time += s_Delta;
            s_Unscaled += Step;
        }

        internal static void Reset()
        {
            s_Time = s_Unscaled = 0;
            s_Delta = unscaledDeltaTime = fixedDeltaTime = Step;
            s_Scale = 1;
            frameCount = 0;
            s_InFixed = false;
        }
    }

    public static class Debug
    {
        static readonly bool s_Print = Environment.GetEnvironmentVariable("UNITY_LOG") == "1";
        // The last messages logged (newest last), each prefixed "Log: ", "Warning: ", "Error: " or "Exception: ".
        public static List<string> Messages { get; } = new();

        static void Add(string kind, object message)
        {
            var text = $"{kind}: {message ?? "Null"}";
            lock (Messages) // Unity's Debug.Log may be called from any thread
            {
                if (Messages.Count >= 1000) Messages.RemoveRange(0, 100);
                Messages.Add(text);
            }
            if (kind == "Exception" || (s_Print && kind != "Log")) Console.Error.WriteLine(text);
            else if (s_Print) Console.WriteLine(text);
        }

        public static void Log(object message) => Add("Log", message);
        public static void LogWarning(object message) => Add("Warning", message);
        public static void LogError(object message) => Add("Error", message);
        public static void LogException(Exception exception) => Add("Exception", exception);
        /// <summary>
        /// DrawLine and DrawRay draw nothing here, unlike Unity, which shows the lines in the Scene
        /// view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f) { }
    }

    public static class Application
    {
        public static string version { get; internal set; } = "1.0.0";
        public static bool isPlaying => true;
        public static string persistentDataPath { get; internal set; } = DefaultDataPath;
        internal static bool Quitted { get; private set; }
        internal static string LastURL { get; private set; }
        static string DefaultDataPath => Path.Combine(Path.GetTempPath(), "unity-persistent");

        /// <summary>
        /// Quit only sets a flag and OpenURL only stores the URL, unlike Unity, which quits the
        /// player and opens the URL.
        /// </summary>
        public static void Quit() => Quitted = true;
        public static void OpenURL(string url) => LastURL = url;

        internal static void Reset()
        {
            version = "1.0.0";
            persistentDataPath = DefaultDataPath;
            Quitted = false;
            LastURL = null;
        }
    }

    public struct Resolution
    {
        public int width, height, refreshRate;
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, Windowed = 3 }

    public static class Screen
    {
        static FullScreenMode s_Mode;
        public static Resolution[] resolutions { get; internal set; }
        public static Resolution currentResolution { get; internal set; }
        public static int width => currentResolution.width;
        public static int height => currentResolution.height;
        public static bool fullScreen { get => s_Mode != FullScreenMode.Windowed; set => s_Mode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
        public static FullScreenMode fullScreenMode { get => s_Mode; set => s_Mode = value; }
        static Screen() => Reset();

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            currentResolution = new Resolution { width = width, height = height, refreshRate = currentResolution.refreshRate };
            fullScreen = fullscreen;
        }

        /// <summary>
        /// The two resolutions are fixed here, unlike Unity, which lists what the display supports.
        /// </summary>
        internal static void Reset()
        {
            resolutions = new[]
            {
                new Resolution { width = 1280, height = 720, refreshRate = 60 },
                new Resolution { width = 1920, height = 1080, refreshRate = 60 }
            };
            currentResolution = resolutions[1];
            s_Mode = FullScreenMode.FullScreenWindow;
        }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public enum DeviceType { Handheld = 1, Desktop = 3 }

    public static class SystemInfo
    {
        public static string operatingSystem { get; internal set; }
        public static DeviceType deviceType { get; internal set; }
        static SystemInfo() => Reset();

        internal static void Reset()
        {
            operatingSystem = "Windows 11  (10.0.22631) 64bit";
            deviceType = DeviceType.Desktop;
        }
    }

    public static class Resources
    {
        public static Object Load(string path) => Load<Object>(path);
        /// <summary>
        /// Looks the path up in EngineHost's in-memory table rather than loading an asset from a
        /// Resources folder as Unity does.
        /// </summary>
        public static T Load<T>(string path) where T : Object => EngineHost.s_Resources.TryGetValue(path, out var o) ? o as T : null;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => EngineHost.RequestLoad(sceneName, null);

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            EngineHost.RequestLoad(sceneName, op);
            return op;
        }
    }
}
