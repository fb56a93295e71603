/*
 * Waits for the scene's AimingLevelManagerScript to raise OnSuccess, then unsubscribes and unlocks
 * this observer's achievement through both AchievementSystem calls. If there is no manager, the
 * observer deactivates its own GameObject, and Unregister's null check covers that case.
 */
using UnityEngine;

public class CompleteTargetChallengeObserver : AchievementObserver
{
    private AimingLevelManagerScript aimingLevelManager;


    public override void Register()
    {
        aimingLevelManager = FindObjectOfType<AimingLevelManagerScript>();
        if (aimingLevelManager == null)
        {
            gameObject.SetActive(false);
            return;
        }
        aimingLevelManager.OnSuccess += HandleAimingLevelEnd;
    }

    public override void Unregister()
    {
        if (aimingLevelManager != null)
        {
            aimingLevelManager.OnSuccess -= HandleAimingLevelEnd;
        }
    }

    private void HandleAimingLevelEnd()
    {
        Unregister();
        AchievementSystem.Instance.Unlock(AchievementEntry);
        AchievementSystem.Instance.UnlockSteam(AchievementEntry);
    }
}
