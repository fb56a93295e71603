/*
 * Tracks a "kill every boss" achievement by counting unlocked boss-kill achievements. Locally it
 * matches entry names against the pattern, and on Steam it queries a fixed list of ten entries. It
 * recounts once in Start and again after the first kill reported by the scene's BossKillObserver,
 * then unsubscribes. The count goes to SetProgressAchievement and SetSteamProgress.
 */
using System.Text.RegularExpressions;
using Databox;
using Steamworks;
using UnityEngine;

/// <summary>
/// Executes after components with the default order 0.
/// </summary>
[DefaultExecutionOrder(1)]
public class AllBossKillObserver : AchievementObserver
{
    private readonly Regex regex = new Regex("^[A-Za-z][0-9]+BossKill$");
    private readonly string[] bossKillObserverEntries = { "U1BossKill", "U2BossKill", "L1BossKill", "L2BossKill", "J1BossKill", "J2BossKill", "S1BossKill", "S2BossKill", "W1BossKill", "W2BossKill" };
    
    private BossKillObserver bossKillObserver;

    private void Start()
    {
        UpdateBossDeathProgress();
        UpdateBossDeathProgressSteam();

        bossKillObserver = FindObjectOfType<BossKillObserver>(true);

        if (bossKillObserver != null)
        {
            bossKillObserver.OnKillObserved += OnKillTrigger;
        }
    }

    public override void Register() { }

    public override void Unregister()
    {
        if (bossKillObserver != null)
        {
            bossKillObserver.OnKillObserved -= OnKillTrigger;
        }
    }
    
    private void OnKillTrigger()
    {
        // Unsubscribing first means only the first kill event recounts. The event fires after
        // BossKillObserver's unlock, so the new kill is included.
        Unregister();
        UpdateBossDeathProgress();
        UpdateBossDeathProgressSteam();
    }

    private void UpdateBossDeathProgress()
    {
        var unlockedAchievements = DataBoxTools.GetUnlockedAchievements(AchievementSystem.Instance.GameSave).Value;
        int killedBosses = 0;

        foreach (var entry in unlockedAchievements)
        {
            if (regex.IsMatch(entry))
            {
                killedBosses++;
            }
        }

        AchievementSystem.Instance.SetProgressAchievement(AchievementEntry, killedBosses);
    }

    private void UpdateBossDeathProgressSteam()
    {
        if (!SteamManager.Initialized)
        {
            return;
        }

        int killedBosses = 0;
        
        foreach (var entry in bossKillObserverEntries)
        {
            SteamUserStats.GetAchievement(entry, out bool result);

            if (result)
            {
                killedBosses++;
            }
        }

        var unlockedAchievements = DataBoxTools.GetUnlockedAchievements(AchievementSystem.Instance.GameSave).Value;
        int gameSaveValue = 0;

        foreach (var entry in unlockedAchievements)
        {
            if (regex.IsMatch(entry))
            {
                gameSaveValue++;
            }
        }

        Debug.Log($"gameSaveValue: {gameSaveValue}, killedBosses: {killedBosses}");
        // Sends the larger of the local and Steam counts. Example: 4 locally and 3 on Steam sends
        // 4.
        AchievementSystem.Instance.SetSteamProgress(AchievementEntry, gameSaveValue > killedBosses ? gameSaveValue : killedBosses);
    }
}
