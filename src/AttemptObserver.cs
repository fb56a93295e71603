/*
 * Counts run attempts: when the first level starts it adds one to local and Steam progress.
 * Without a BetweenController it deactivates itself.
 */
using UnityEngine;

public class AttemptObserver : AchievementObserver
{
    public override void Register()
    {
        if (BetweenController.instance == null)
        {
            gameObject.SetActive(false);
            return;
        }

        BetweenController.instance.OnFirstLevelStarted += UpdateAttemptProgress;
    }

    public override void Unregister()
    {
        if (BetweenController.instance != null)
        {
            BetweenController.instance.OnFirstLevelStarted -= UpdateAttemptProgress;
        }
    }

    private void UpdateAttemptProgress()
    {
        // Unregistering first limits each observer instance to one increment.
        Unregister();
        AchievementSystem.Instance.IncreaseProgressAchievement(AchievementEntry, 1);
        AchievementSystem.Instance.IncreaseProgressAchievementSteam(AchievementEntry, 1);
    }
}
