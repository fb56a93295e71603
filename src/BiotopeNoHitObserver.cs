/*
 * Tracks a no-hit streak across stages for one achievement, in the game save and in a Steam stat.
 * Leaving a stage adds one to progress, and a player hit or death resets it to zero. Every handler
 * first removes all six subscriptions, so each registration handles only the first such event.
 */
using Databox;
using Steamworks;
using UnityEngine;

public class BiotopeNoHitObserver : AchievementObserver
{
    [SerializeField] DataboxObject gameSave;
    [SerializeField] DataboxObject runSave;
    
    public override void Register()
    {
        // A hit and a death both reset the local and Steam progress.
        PlayerHealth.OnPlayerHit += ResetProgress;
        PlayerHealth.OnPlayerDeath += ResetProgress;
        PlayerHealth.OnPlayerHit += ResetSteamProgress;
        PlayerHealth.OnPlayerDeath += ResetSteamProgress;
        AbstractStageController.Instance.LeaveStageCallback += IncreaseProgress;
        AbstractStageController.Instance.LeaveStageCallback += IncreaseSteamProgress;
    }

    public override void Unregister()
    {
        PlayerHealth.OnPlayerHit -= ResetProgress;
        PlayerHealth.OnPlayerDeath -= ResetProgress;
        PlayerHealth.OnPlayerHit -= ResetSteamProgress;
        PlayerHealth.OnPlayerDeath -= ResetSteamProgress;
        AbstractStageController.Instance.LeaveStageCallback -= IncreaseProgress;
        AbstractStageController.Instance.LeaveStageCallback -= IncreaseSteamProgress;
    }

    private void IncreaseProgress()
    {
        Unregister();
        
        int currentValue = DataBoxTools.GetAchievementCurrentProgress(gameSave, AchievementEntry).Value;
        int goalValue = DataBoxTools.GetAchievementGoalProgress(gameSave, AchievementEntry).Value;

        // Example: goal 4 at current stage 3 with progress 2: 2+1 < 4, so progress resets instead
        // of becoming 3. With progress 3 it increments to 4 and unlocks.
        if (DataBoxTools.GetCurrentStageX(runSave) == goalValue - 1 && currentValue + 1 < goalValue)
        {
            ResetProgress();
            return;
        }
        
        AchievementSystem.Instance.IncreaseProgressAchievement(AchievementEntry, 1);
    }

    private void ResetProgress()
    {
        Unregister();
        
        Debug.Log(AchievementEntry + " resetted.");

        // The zero is written straight into the save and saved, without going through
        // AchievementSystem.
        DataBoxTools.GetAchievementCurrentProgress(gameSave, AchievementEntry).Value = 0;
        gameSave.SaveDatabase();
    }
    
    private void IncreaseSteamProgress()
    {
        Unregister();

        if (!SteamManager.Initialized)
        {
            return;
        }

        SteamUserStats.GetAchievement(AchievementEntry, out bool result);
        
        if (result)
        {
            return;
        }

        SteamUserStats.GetStat($"stat_{AchievementEntry}", out int currentValue);
        SteamUserStats.GetAchievementProgressLimits(AchievementEntry, out int min, out int goalValue);
        
        // Same rule checked against the Steam stat, which it resets.
        if (DataBoxTools.GetCurrentStageX(runSave) == goalValue - 1 && currentValue + 1 < goalValue)
        {
            ResetSteamProgress();
            return;
        }
        
        AchievementSystem.Instance.IncreaseProgressAchievementSteam(AchievementEntry, 1);
    }

    private void ResetSteamProgress()
    {
        // Unregisters even when Steam is unavailable.
        Unregister();
        
        if (!SteamManager.Initialized)
        {
            return;
        }
        
        Debug.Log(AchievementEntry + " resetted.");

        SteamUserStats.SetStat($"stat_{AchievementEntry}", 0);

        if (SteamUserStats.StoreStats())
        {
            Debug.Log($"stat_{AchievementEntry} updated");
        }
        else
        {
            Debug.Log($"stat_{AchievementEntry} couldn't be updated");
        }
    }
}
