// Stand-in for SteamManager (the Steamworks.NET sample script): Steam is never initialized unless a test says so.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    public static bool Initialized { get; private set; }
    internal static void SetInitializedForTests(bool value) => Initialized = value;
}
