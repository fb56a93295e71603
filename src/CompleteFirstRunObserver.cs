/*
 * Unlocks an achievement locally and on Steam when the main boss dies after at least four biotopes
 * were cleared in the current run. Without a BossMainHealth in the scene, the observer
 * deactivates.
 */
using Boss;
using Databox;
using UnityEngine;

public class CompleteFirstRunObserver : AchievementObserver
{
    [SerializeField] DataboxObject runSave;
    private BossMainHealth bossMainHealth;

    public override void Register()
    {
        bossMainHealth = FindObjectOfType<BossMainHealth>(true);

        if (bossMainHealth != null)
        {
            bossMainHealth.deathAction += CheckRunComplete;
            return;
        }
        
        gameObject.SetActive(false);
    }

    public override void Unregister()
    {
        if (bossMainHealth != null)
        {
            bossMainHealth.deathAction -= CheckRunComplete;
        }
    }

    private void CheckRunComplete()
    {
        var biotopes = DataBoxTools.GetCurrentClearedBiotopes(runSave).Value;

        // Example: 3 cleared biotopes leave it subscribed, while 4 or more unlock it and
        // unsubscribe.
        if (biotopes.Count >= 4)
        {
            AchievementSystem.Instance.Unlock(AchievementEntry);
            AchievementSystem.Instance.UnlockSteam(AchievementEntry);
            Unregister();
        }
    }
}
