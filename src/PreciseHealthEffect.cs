/*
 * Setup reads the "chance" stat. An enemy hit then rolls against it to drop a heart and starts a
 * cooldown. A level-element hit also starts the cooldown. The looping hearts effect plays only
 * while no cooldown is running.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Gives a precise chance to drop heart on an enemy hit.
/// Starts a cooldown when heart was dropped or when damage mode is exited cause miss.
/// </summary>
public class PreciseHealthEffect : BallChip
{
    [Header("Effect Settings"), SerializeField]
    private float cooldownDuration = 15f;

    [SerializeField]
    private ParticleSystem cooldownHeartsVFX;
    [SerializeField]
    private ParticleSystem heartExplosionVFX;

    bool isCooldown;
    int _chance;

    public override void Setup()
    {
        int v = StatNames.IndexOf("chance");
        // As with any integer roll against 0 to 99 using <=, a chance of 20 succeeds on 21 of 100
        // values.
        if (v >= 0) _chance = StatValues[v];
        cooldownHeartsVFX.Play();
        isCooldown = false;
    }

    public override void ActionBind()
    {
        MyBall.EnemyHit += OnEnemyHit;
        MyBall.LevelElementHit += OnLevelElementsHit;
    }

    public override void ActionUnBind()
    {
        MyBall.EnemyHit -= OnEnemyHit;
        MyBall.LevelElementHit -= OnLevelElementsHit;
    }

    /// <summary>
    /// Stopping the hearts effect for the duration shows that no heart can drop.
    /// </summary>
    IEnumerator HandleCooldown()
    {
        isCooldown = true;
        cooldownHeartsVFX.Stop();
        yield return new WaitForSeconds(cooldownDuration);
        cooldownHeartsVFX.Play();
        isCooldown = false;
    }

    private void OnEnemyHit(Health health)
    {
        // The isCooldown checks in both handlers keep a second cooldown coroutine from starting
        // while one is running.
        if (isCooldown)
            return;
        if (Random.Range(0, 100) <= _chance)
        {
            DropManager.Instance.HealthDrop(transform.position);
            heartExplosionVFX.Play();
            StartCoroutine(HandleCooldown());
        }
    }

    private void OnLevelElementsHit(Collision2D collision)
    {
        if (isCooldown)
            return;
        StartCoroutine(HandleCooldown());
    }
}
