/*
 * Unlocks an achievement after dodges consecutive dodges with no player hit in between. Each Dodge
 * from PlayerBehaviour raises the count, and the static PlayerHealth.OnPlayerHit resets it to
 * zero. Reaching the target unsubscribes both events before unlocking. With the default of 3, the
 * sequence dodge, dodge, hit, dodge leaves the count at 1.
 */
using UnityEngine;

public class DodgeTreeTimesObserver : AchievementObserver
{
    [SerializeField] private int dodges = 3;
    [SerializeField] private int dodgeCount;


    public override void Register()
    {
        dodgeCount = 0;

        PlayerBehaviour.Instance.Dodge += IncreaseCount;
        PlayerHealth.OnPlayerHit += ResetCount;
    }

    public override void Unregister()
    {
        PlayerBehaviour.Instance.Dodge -= IncreaseCount;
        PlayerHealth.OnPlayerHit -= ResetCount;
    }

    private void IncreaseCount()
    {
        dodgeCount++;
        if (dodgeCount >= dodges)
        {
            Unregister();
            AchievementSystem.Instance.Unlock(AchievementEntry);
            AchievementSystem.Instance.UnlockSteam(AchievementEntry);
        }
    }

    private void ResetCount()
    {
        dodgeCount = 0;
    }
}
