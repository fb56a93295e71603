/*
 * When Steam is initialized, polls once a second and compares the wall-clock time between polls.
 * If a gap of at least a minute is seen, which happens only when the polls themselves were held up
 * that long, it asks Steam Remote Storage for changed local files. If any are reported, it reloads
 * the MainScreen scene.
 */
using UnityEngine;
using Steamworks;
using UnityEngine.SceneManagement;
using System;

public class SteamCloudLoad : MonoBehaviour
{
    private DateTime timeStamp;

    private void Start ()
    {
        if (!SteamManager.Initialized)
        {
            return;
        }
        
        Debug.Log("Checking DCS changes");

        timeStamp = DateTime.Now;

        InvokeRepeating("SetAndCompareTimestamps", 1f, 1f);
    }

    private void SetAndCompareTimestamps ()
    {
        var currentTimestamp = DateTime.Now;
        // A normal 1-second gap does not trigger the check; a 65-second gap does.
        if (IsNewer(timeStamp, currentTimestamp, TimeSpan.FromMinutes(1)))
            CheckCloudStorage();
        // The stamp is updated on every tick, so the gap always measures only the time since the
        // previous poll.
        timeStamp = currentTimestamp; 
    }
    private bool IsNewer (DateTime oldTimeStamp, DateTime newTimeStamp, TimeSpan timeSpan)
    {
        return newTimeStamp - oldTimeStamp >= timeSpan;
    }

    private void CheckCloudStorage ()
    {
        if (SteamRemoteStorage.GetLocalFileChangeCount() > 0)
        {
            Debug.Log("Updated Steam cloud files detected! Loading menu...");
            SceneManager.LoadScene("MainScreen");
        }
    }
}
