/*
 * Makes a flower attack on a repeating timer. Each attack triggers the animation, plays a sound
 * and, 0.2 s later, starts the particle system. The first attack comes after a random delay. Rage
 * and difficulty scaling only shorten the time between attacks, and stuns have no effect on it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;

public class SeedFlower : Enemy
{
    [SerializeField] private float startAttackDelay = 4f;
    [SerializeField] private float delayBetweenAttacks = 8f;
    [SerializeField] ParticleSystem ps;
    [SerializeField] Animator anim;

    [SerializeField] private FMODUnity.EventReference _attackSound;

    [Header("RageMode")]
    [SerializeField] private float attackDelayMultiplier = 0.8f;

    void Start()
    {
        Init();
        // Random.Range with float bounds adds between -2 and 2 seconds, so the default first
        // attack falls between 2 s and 6 s.
        Invoke("StartAttackRoutine", Random.Range(-2.0f, 2.0f) + startAttackDelay);
    }

    private void StartAttackRoutine()
    {
        StartCoroutine(AttackRoutine());
    }

    private IEnumerator AttackRoutine()
    {
        anim.SetTrigger("Attack");
        FMODUnity.RuntimeManager.PlayOneShot(_attackSound, transform.position);
        yield return new WaitForSeconds(0.2f);
        ps.Play();

        yield return new WaitForSeconds(delayBetweenAttacks);
        // Each run starts a new coroutine for the next attack rather than looping.
        // StopAllCoroutines still ends the chain because only one run is active at a time.
        StartCoroutine(AttackRoutine());
    }

    protected override void StunStart()
    {
    }

    protected override void StunEnd()
    {
    }

    protected override void RageModeStart()
    {
        delayBetweenAttacks *= attackDelayMultiplier;
        // Stops the waiting run and attacks at once, so the shorter delay applies from this attack
        // on.
        StopAllCoroutines();
        StartAttackRoutine();
    }

    protected override void ApplyIndividualDifficultyScales()
    {
        // Takes off a percentage of the delay equal to scale times level. With delay 8, scale 5
        // and level 2 it becomes 8 − 0.08 × 10 = 7.2. Without a stage controller the delay stays
        // as it is.
        delayBetweenAttacks -= abstractStageController == null
            ? 0
            : delayBetweenAttacks / 100 * abstractStageController.difficultyStats.AttackCooldownScale * abstractStageController.EnemyLevel;
    }
}
