/*
 * Keeps achievement progress and unlock state in the local game save and mirrors it to Steam user
 * stats. On Start it spawns an observer prefab for each achievement that is locked on Steam or in
 * the save, filtered by createType. The observers then call the Increase, Set and Unlock methods
 * here. Local unlocks are saved, may grant a character and coins, and are queued in
 * unlockAchievementEntries. InvokeShowAchievements hands that queue to the display, and
 * InvokeAchievementsDisplayed replaces it and raises AchievementsDisplayed. Steam progress lives
 * in a stat named "stat_" plus the entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Databox;
using Steamworks;
using UnityEngine;

public class AchievementSystem : MonoBehaviour
{
    public static AchievementSystem Instance { get; private set; }
    /// <summary>
    /// Raised with the pending unlock list; AchievementDisplay subscribes to it.
    /// </summary>
    public Action<List<string>> ShowAchievements;
    /// <summary>
    /// Raised after the pending list has been shown, or at once when there was nothing to show.
    /// </summary>
    public Action AchievementsDisplayed;

    /// <summary>
    /// Matches one letter, then digits, then "BossKill", for example "U1BossKill"; spawn failures
    /// for such entries are not logged.
    /// </summary>
    private Regex regex = new Regex("^[A-Za-z][0-9]+BossKill$");

    [SerializeField] DataboxObject gameSave;
    public DataboxObject RunSave => runSave;
    [SerializeField] DataboxObject runSave;
    public DataboxObject GameSave => gameSave;
    public DataboxObject Initial => initial;
    [SerializeField] DataboxObject initial;

    /// <summary>
    /// None spawns no observers, All spawns every type, and any other value spawns only
    /// achievements of that type.
    /// </summary>
    [SerializeField] AchievementType createType;

    /// <summary>
    /// Unlocks recorded since the last display; null until the first local unlock.
    /// </summary>
    List<string> unlockAchievementEntries;


    private void Awake()
    {
        // A newer instance takes over: Destroy is called on the previous Instance before this one
        // is assigned.
        if (Instance != null)
        {
            Destroy(Instance);
            Instance = null;
        }

        Instance = this;
    }

    private void Start()
    {
        CreateObservers();
    }

    private void CreateObservers()
    {
        if (createType == AchievementType.None)
        {
            Debug.Log("Doesn't spawn observers!");
            return;
        }
        
        var unlockedAchievements = DataBoxTools.GetUnlockedAchievements(gameSave).Value;
        
        foreach (var entry in gameSave.GetEntriesFromTable(DataTable_KEYS.Achievements.TableName).Keys)
        {
            // Steam is checked first. If Steam reports the achievement unlocked, is unavailable,
            // or the call fails, the local unlocked list decides. An achievement locked on Steam
            // but unlocked locally still gets an observer, so its Steam handlers can run.
            if (SteamManager.Initialized && SteamUserStats.GetAchievement(entry, out bool result) && !result)
            {
                SpawnObserver(entry);
            }
            else if (!unlockedAchievements.Contains(entry))
            {
                SpawnObserver(entry);
            }
        }
    }

    private void SpawnObserver(string achievementEntry)
    {
        var type = DataBoxTools.GetAchievementType(gameSave, achievementEntry).Value;

        // Entries whose type differs from createType are skipped, unless createType is All.
        if (createType != AchievementType.All && createType != type)
        {
            return;
        }

        try
        {
            // A failure in the prefab lookup, instantiation, GetComponent or Register is caught,
            // so one bad entry does not stop the loop in CreateObservers.
            AchievementObserver obs = Instantiate(DataBoxTools.GetAchievementObserver(gameSave, achievementEntry), transform).GetComponent<AchievementObserver>();
            obs.AchievementEntry = achievementEntry;
            obs.Register();
        }
        catch (Exception e)
        {
            if (!regex.IsMatch(achievementEntry))
            {
                Debug.LogWarning($"Could not spawn observer: {achievementEntry}.\n{e}");
            }
        }
    }

    public void IncreaseProgressAchievement(string achievementEntry, int amount)
    {
        // An achievement that is already unlocked is never advanced.
        var unlockedAchievements = DataBoxTools.GetUnlockedAchievements(gameSave).Value;

        if (unlockedAchievements.Contains(achievementEntry))
        {
            return;
        }

        int currentValue = DataBoxTools.GetAchievementCurrentProgress(gameSave, achievementEntry).Value;
        int goalValue = DataBoxTools.GetAchievementGoalProgress(gameSave, achievementEntry).Value;
        
        // Clamped at the goal. Example: current 8, amount 5, goal 10 gives 10, which unlocks.
        int newValue = Mathf.Min(currentValue + amount, goalValue);
        Debug.Log($"<color=yellow>{achievementEntry} Progress: {newValue}/{goalValue}</color>");
        
        DataBoxTools.GetAchievementCurrentProgress(gameSave, achievementEntry).Value = newValue;

        if (newValue >= goalValue)
        {
            // Unlock saves the database itself, so returning here avoids a second save.
            Unlock(achievementEntry);
            return;
        }

        gameSave.SaveDatabase();
    }

    public void IncreaseProgressAchievementSteam(string achievementEntry, int amount)
    {
        if (!SteamManager.Initialized)
        {
            return;
        }

        // Progress stops once Steam already reports the achievement as achieved.
        SteamUserStats.GetAchievement(achievementEntry, out bool result);
        
        if (result)
        {
            return;
        }

        // Progress is read from the stat "stat_<entry>", and the goal is the upper progress limit
        // configured for the achievement on Steam.
        SteamUserStats.GetStat($"stat_{achievementEntry}", out int currentValue);
        SteamUserStats.GetAchievementProgressLimits(achievementEntry, out int min, out int goalValue);
        int newValue = Mathf.Min(currentValue + amount, goalValue);
        
        Debug.Log($"<color=yellow>{achievementEntry} Progress: {newValue}/{goalValue}</color>");
        
        SteamUserStats.SetStat($"stat_{achievementEntry}", newValue);

        // If StoreStats fails, the method returns before any unlock, even when the goal is
        // reached.
        if (SteamUserStats.StoreStats())
        {
            Debug.Log($"{$"stat_{achievementEntry}"} updated with {newValue}");
        }
        else
        {
            Debug.Log($"{$"stat_{achievementEntry}"} couldn't be updated ({newValue})");
            return;
        }
            
        if (newValue >= goalValue)
        {
            UnlockSteam(achievementEntry);
        }
    }
    
    public void SetProgressAchievement(string achievementEntry, int currentAmount)
    {
        var unlockedAchievements = DataBoxTools.GetUnlockedAchievements(gameSave).Value;

        if (unlockedAchievements.Contains(achievementEntry))
        {
            return;
        }

        int goalValue = DataBoxTools.GetAchievementGoalProgress(gameSave, achievementEntry).Value;
        // Sets rather than adds, so this can lower local progress. Example: stored 7,
        // currentAmount 3 gives 3.
        int newValue = Mathf.Min(currentAmount, goalValue);
        Debug.Log($"<color=yellow>{achievementEntry} Progress: {newValue}/{goalValue}</color>");
        
        DataBoxTools.GetAchievementCurrentProgress(gameSave, achievementEntry).Value = newValue;

        if (newValue >= goalValue)
        {
            Unlock(achievementEntry);
            return;
        }

        gameSave.SaveDatabase();
    }
    
    public void SetSteamProgress(string achievementEntry, int currentAmount)
    {
        if (!SteamManager.Initialized)
        {
            return;
        }

        SteamUserStats.GetAchievement(achievementEntry, out bool result);
        
        if (result)
        {
            return;
        }

        SteamUserStats.GetStat($"stat_{achievementEntry}", out int currentValue);
        SteamUserStats.GetAchievementProgressLimits(achievementEntry, out int min, out int goalValue);
        // Takes the larger of currentAmount and the stored stat, so Steam progress never goes down
        // here. Example: stat 5, amount 3, goal 10 gives 5.
        int newValue = Mathf.Min(currentAmount > currentValue ? currentAmount : currentValue, goalValue);
        
        Debug.Log($"<color=yellow>{achievementEntry} Progress: {newValue}/{goalValue}</color>");
        
        SteamUserStats.SetStat($"stat_{achievementEntry}", newValue);
        
        if (SteamUserStats.StoreStats())
        {
            Debug.Log($"{$"stat_{achievementEntry}"} updated with {newValue}");
        }
        else
        {
            Debug.Log($"{$"stat_{achievementEntry}"} couldn't be updated ({newValue})");
            return;
        }
            
        if (newValue >= goalValue)
        {
            UnlockSteam(achievementEntry);
        }
    }

    public void Unlock(string achievementEntry)
    {
        // Duplicate unlocks return here, so rewards and display entries happen once per
        // achievement.
        var unlockedAchievements = DataBoxTools.GetUnlockedAchievements(gameSave).Value;

        if (unlockedAchievements.Contains(achievementEntry))
        {
            return;
        }

        Debug.Log($"<color=green>Achievement '{achievementEntry}' unlocked!</color>");

        DataBoxTools.AddUnlockedAchievement(gameSave, achievementEntry);

        string characterEntry = DataBoxTools.GetAchievementItemKey(gameSave, achievementEntry).Value;

        // A character is granted only when the item key is non-empty and the item type is
        // Character; it moves from the locked to the unlocked list.
        if (characterEntry != string.Empty &&
            DataBoxTools.GetAchievementItemType(gameSave, achievementEntry).Value == ItemEnum.Character)
        {
            DataBoxTools.AddUnlockedCharacter(gameSave, characterEntry);
            DataBoxTools.RemoveLockedCharacter(gameSave, characterEntry);
        }
        
        var coins = DataBoxTools.GetAchievementGumCoins(gameSave, achievementEntry).Value;
        
        if (coins > 0)
        {
            DataBoxTools.IncreaseGumCoins(gameSave, coins);
        }
        
        // The unlock and its rewards are saved before the entry is queued for display.
        gameSave.SaveDatabase();

        if (unlockAchievementEntries == null)
        {
            unlockAchievementEntries = new List<string>();
        }

        unlockAchievementEntries.Add(achievementEntry);
    }
    
    public void UnlockSteam(string achievementEntry)
    {
        if (!SteamManager.Initialized)
        {
            return;
        }
        
        SteamUserStats.GetAchievement(achievementEntry, out bool result);
        
        Debug.Log($"Checking Steam");
        
        // The achievement is set and stored only when Steam does not already report it; the
        // StoreStats result is not checked.
        if (!result)
        {
            SteamUserStats.SetAchievement(achievementEntry);
            SteamUserStats.StoreStats();
            Debug.Log($"Steam Achievement Unlocked");
        }
    }

    public void InvokeShowAchievements()
    {
        // With nothing queued, the display is skipped and completion is signalled directly, so
        // AchievementsDisplayed listeners still run.
        if (unlockAchievementEntries != null && unlockAchievementEntries.Any())
        {
            ShowAchievements?.Invoke(unlockAchievementEntries);
        }
        else
        {
            InvokeAchievementsDisplayed();
        }
    }

    public void InvokeAchievementsDisplayed()
    {
        // A new list is assigned instead of clearing the old one, so the list already passed to
        // ShowAchievements is not altered.
        unlockAchievementEntries = new List<string>();
        AchievementsDisplayed?.Invoke();
    }
}
