/*
 * Unlocks one boss-kill achievement when a boss in the scene dies. It uses the serialized
 * achievementEntry, not the inherited AchievementEntry. Register searches the scene, including
 * inactive objects, for three boss kinds and hooks both the local and the Steam handler to each
 * one found; if none exists, the object deactivates. The handlers raise OnKillObserved, which
 * AllBossKillObserver uses to recount.
 */
using System;
using System.Linq;
using Boss;
using Steamworks;
using UnityEngine;

public class BossKillObserver : AchievementObserver
{
    /// <summary>
    /// This field, not AchievementEntry, is what both handlers unlock.
    /// </summary>
    [SerializeField] private string achievementEntry = "U1BossKill";

    [SerializeField] private BossMainHealth bossMainHealth;
    [SerializeField] private BossSlimeOrganisator bossSlimeOrganisator;
    [SerializeField] private WallBossManager wallBossManager;

    public Action OnKillObserved;

    private void Start()
    {
        Register();
    }

    public override void Register()
    {
        bossMainHealth = FindObjectOfType<BossMainHealth>(true);

        if (bossMainHealth != null)
        {
            bossMainHealth.deathAction += HandleBossDeath;
            bossMainHealth.deathAction += HandleBossDeathSteam;
        }
        
        bossSlimeOrganisator = FindObjectOfType<BossSlimeOrganisator>(true);

        if (bossSlimeOrganisator != null)
        {
            bossSlimeOrganisator.OnDeath += HandleBossDeath;
            bossSlimeOrganisator.OnDeath += HandleBossDeathSteam;
        }

        wallBossManager = FindObjectOfType<WallBossManager>(true);

        if (wallBossManager != null)
        {
            wallBossManager.OnDeath += HandleBossDeath;
            wallBossManager.OnDeath += HandleBossDeathSteam;
        }

        if (bossMainHealth == null && bossSlimeOrganisator == null && wallBossManager == null)
        {
            gameObject.SetActive(false);
        }
    }

    public override void Unregister()
    {
        if (bossMainHealth != null)
        {
            bossMainHealth.deathAction -= HandleBossDeath;
            bossMainHealth.deathAction -= HandleBossDeathSteam;
        }

        if (bossSlimeOrganisator != null)
        {
            bossSlimeOrganisator.OnDeath -= HandleBossDeath;
            bossSlimeOrganisator.OnDeath -= HandleBossDeathSteam;
        }

        if (wallBossManager != null)
        {
            wallBossManager.OnDeath -= HandleBossDeath;
            wallBossManager.OnDeath -= HandleBossDeathSteam;
        }
    }

    private void OnDestroy()
    {
        Unregister();
    }

    public void HandleBossDeath()
    {
        var dummy = DataBoxTools.GetUnlockedAchievements(AchievementSystem.Instance.GameSave).Value;

        // Unlocks only when the entry is not already listed; OnKillObserved is raised either way.
        if (!dummy.Any() || !dummy.Contains(achievementEntry))
        {
            AchievementSystem.Instance.Unlock(achievementEntry);
        }

        OnKillObserved?.Invoke();
    }
    
    public void HandleBossDeathSteam()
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
        
        AchievementSystem.Instance.UnlockSteam(achievementEntry);
        // Here OnKillObserved is raised only after a fresh Steam unlock; it is skipped when Steam
        // is unavailable or already reports the achievement.
        OnKillObserved?.Invoke();
    }
}
