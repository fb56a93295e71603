// Stand-in for Steamworks.NET (namespace Steamworks): stats, achievements, cloud and gamepad text input kept in memory; no Steam.
using System.Collections.Generic;

namespace Steamworks
{
    public enum EGamepadTextInputMode { k_EGamepadTextInputModeNormal = 0 }
    public enum EGamepadTextInputLineMode { k_EGamepadTextInputLineModeSingleLine = 0 }

    public struct GamepadTextInputDismissed_t { }

    public static class SteamUserStats
    {
        // Kept in memory; tests read or preset them. ProgressLimits: achievement -> (min, max).
        internal static readonly Dictionary<string, bool> Achievements = new Dictionary<string, bool>();
        internal static readonly Dictionary<string, int> Stats = new Dictionary<string, int>();
        internal static readonly Dictionary<string, (int min, int max)> ProgressLimits = new Dictionary<string, (int, int)>();
        internal static int StoreCount;

        /// <summary>
        /// These return true even for names the app does not define or before stats arrive; Steam
        /// returns false then.
        /// </summary>
        public static bool GetAchievement(string pchName, out bool pbAchieved) { Achievements.TryGetValue(pchName, out pbAchieved); return true; }
        public static bool SetAchievement(string pchName) { Achievements[pchName] = true; return true; }
        public static bool GetStat(string pchName, out int pData) { Stats.TryGetValue(pchName, out pData); return true; }
        public static bool SetStat(string pchName, int nData) { Stats[pchName] = nData; return true; }
        public static bool StoreStats() { StoreCount++; return true; }
        public static bool GetAchievementProgressLimits(string pchName, out int pnMinProgress, out int pnMaxProgress)
        {
            bool found = ProgressLimits.TryGetValue(pchName, out var l);
            pnMinProgress = l.min; pnMaxProgress = l.max;
            return found;
        }
    }

    public static class SteamRemoteStorage
    {
        internal static int LocalFileChangeCount;
        public static int GetLocalFileChangeCount() => LocalFileChangeCount;
    }

    public static class SteamUtils
    {
        // The text the player "typed" (set by a test) and whether the text input overlay was opened.
        internal static string EnteredGamepadText = "";
        internal static bool GamepadTextInputShown;

        public static bool ShowGamepadTextInput(EGamepadTextInputMode eInputMode, EGamepadTextInputLineMode eLineInputMode, string pchDescription, uint unCharMax, string pchExistingText)
        { GamepadTextInputShown = true; return true; }
        public static uint GetEnteredGamepadTextLength() => (uint)(EnteredGamepadText ?? "").Length;
        public static bool GetEnteredGamepadTextInput(out string pchText, uint cchText)
        {
            pchText = EnteredGamepadText ?? "";
            if (pchText.Length > cchText) pchText = pchText.Substring(0, (int)cchText);
            return true;
        }
    }

    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);
        readonly DispatchDelegate func;
        Callback(DispatchDelegate func) { this.func = func; }

        /// <summary>
        /// The handler is stored but never called; Steamworks.NET calls it from
        /// SteamAPI.RunCallbacks.
        /// </summary>
        public static Callback<T> Create(DispatchDelegate func) => new Callback<T>(func);
    }
}
