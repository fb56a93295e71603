/*
 * Unlocks an achievement when a boss dies after its rage phase began, while the player is left
 * with exactly 1 HP. Register subscribes CheckRage to every BossStartRageAction, inactive ones
 * included. It subscribes CheckCondition to the death events of whichever of BossMainHealth,
 * BossSlimeOrganisator and WallBossManager exist. The first rage event sets isRage and drops all
 * rage subscriptions. A death event then checks HP and unlocks.
 */
using UnityEngine;
using Boss;

public class SurviveRageBossObserver : AchievementObserver
{
    private BossStartRageAction[] rageActions;
    /// <summary>
    /// Only CheckRage sets this, and nothing here clears it, so a rage at any point before the
    /// death counts.
    /// </summary>
    [SerializeField] private bool isRage;
    /// <summary>
    /// These serialized values are replaced in Register by whatever FindObjectOfType returns,
    /// including null.
    /// </summary>
    [SerializeField] private BossMainHealth bossMainHealth;
    [SerializeField] private BossSlimeOrganisator bossSlimeOrganisator;
    [SerializeField] private WallBossManager wallBossManager;

    public override void Register()
    {
        rageActions = FindObjectsOfType<BossStartRageAction>(true);
        // Without any rage action the condition can never be met, so the observer deactivates its
        // GameObject and subscribes to nothing.
        if (rageActions == null || rageActions.Length == 0)
        {
            gameObject.SetActive(false);
            return;
        }

        foreach (BossStartRageAction rageAction in rageActions)
        {
            if (rageAction == null)
            {
                continue;
            }
            rageAction.BossRageStarted += CheckRage;
        }

        bossMainHealth = FindObjectOfType<BossMainHealth>(true);
        if (bossMainHealth != null)
        {
            bossMainHealth.deathAction += CheckCondition;
        }

        bossSlimeOrganisator = FindObjectOfType<BossSlimeOrganisator>(true);
        if (bossSlimeOrganisator != null)
        {
            bossSlimeOrganisator.OnDeath += CheckCondition;
        }

        wallBossManager = FindObjectOfType<WallBossManager>(true);
        if (wallBossManager != null)
        {
            wallBossManager.OnDeath += CheckCondition;
        }
    }

    public override void Unregister()
    {
        foreach (BossStartRageAction rageAction in rageActions)
        {
            if (rageAction == null)
            {
                continue;
            }
            rageAction.BossRageStarted -= CheckRage;
        }

        if (bossMainHealth != null)
        {
            bossMainHealth.deathAction -= CheckCondition;
        }

        if (bossSlimeOrganisator != null)
        {
            bossSlimeOrganisator.OnDeath -= CheckCondition;
        }

        if (wallBossManager != null)
        {
            wallBossManager.OnDeath -= CheckCondition;
        }
    }

    private void CheckRage()
    {
        isRage = true;

        foreach (BossStartRageAction rageAction in rageActions)
        {
            if (rageAction == null)
            {
                continue;
            }
            rageAction.BossRageStarted -= CheckRage;
        }
    }

    private void CheckCondition()
    {
        // HP must equal 1 exactly: a boss death with the player at 2 HP does not count, and
        // neither does a death before any rage event. The check repeats on each death event until
        // it passes.
        if (isRage && PlayerBehaviour.Instance.GetComponent<PlayerHealth>().CurrentHP.Value == 1)
        {
            Unregister();
            AchievementSystem.Instance.Unlock(AchievementEntry);
            AchievementSystem.Instance.UnlockSteam(AchievementEntry);
        }
    }
}
