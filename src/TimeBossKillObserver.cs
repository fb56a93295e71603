/*
 * Unlocks an achievement when the main boss is killed within minKillSeconds of spawning.
 * spawnAction starts a coroutine that counts whole seconds. deathAction unsubscribes, stops that
 * coroutine and compares the count once.
 */
using Boss;
using System.Collections;
using System.Linq;
using UnityEngine;

public class TimeBossKillObserver : AchievementObserver
{
    /// <summary>
    /// The count is compared with &lt;= and only rises after each full second. A kill at 120.9 s
    /// counts as 120 and unlocks, while 121.2 s gives 121 and does not.
    /// </summary>
    [SerializeField] private int minKillSeconds = 120; // 2 Minutes
    private BossMainHealth bossMainHealth;
    private int secondsCounted;

    public override void Register()
    {
        bossMainHealth = FindObjectsOfType<BossMainHealth>(true).FirstOrDefault();

        if (bossMainHealth != null)
        {
            bossMainHealth.spawnAction += StartTimer;
            bossMainHealth.deathAction += StopEvaluateTimer;
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    public override void Unregister()
    {
        if (bossMainHealth != null)
        {
            bossMainHealth.spawnAction -= StartTimer;
            bossMainHealth.deathAction -= StopEvaluateTimer;
        }
    }

    private void StartTimer()
    {
        StartCoroutine(TimerCoroutine());
    }

    private void StopEvaluateTimer()
    {
        Unregister();
        StopAllCoroutines();

        if (secondsCounted <= minKillSeconds)
        {
            AchievementSystem.Instance.Unlock(AchievementEntry);
            AchievementSystem.Instance.UnlockSteam(AchievementEntry);
        }
    }

    private IEnumerator TimerCoroutine()
    {
        secondsCounted = 0;
        while (true)
        {
            yield return new WaitForSeconds(1);
            secondsCounted++;
        }
    }
}
