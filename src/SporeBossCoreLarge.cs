/*
 * A larger core that adds a second animator and transform. It mirrors the base core's open, close
 * and squint states onto the large animator. Its wave attack squints only when the core is open
 * and not closed by damage, and plays no narrow-eyes sound. In death, its large transform shakes
 * alongside the small core.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class SporeBossCoreLarge : SporeBossCore
{
    [Header("Large Core")]
    [SerializeField] private Animator largeCoreAnim;
    [SerializeField] private Transform largeCore;

    protected override void Start()
    {
        base.Start();
        largeCoreAnim.SetBool(IS_CLOSE, true);
    }

    public override void SetCoreActivation(bool isActive)
    {
        base.SetCoreActivation(isActive);

        // Keeps the large animator's closed state matched to the base core on every call.
        largeCoreAnim.SetBool(IS_CLOSE, !isActive);
    }

    public override IEnumerator WaveRankAttack(float reverseDelay)
    {
        IsAttacking = true;
        // Squint Start
        bool isSquiting = false;
        // A core closed by damage stays unsquinted during wave attacks.
        if (IsCoreOpen && !IsCoreHPClosed)
        {
            coreAnim.SetBool(IS_SQUINT, true);
            largeCoreAnim.SetBool(IS_SQUINT, true);
            isSquiting = true;
        }

        // Rank Attack
        yield return StartCoroutine(waveRanks.AttackRoutine());

        // Squint End and Ranks Reverse
        yield return new WaitForSeconds(reverseDelay);

        if (isSquiting)
        {
            coreAnim.SetBool(IS_SQUINT, false);
            largeCoreAnim.SetBool(IS_SQUINT, false);
        }

        yield return StartCoroutine(waveRanks.ReverseRoutine());

        IsAttacking = false;
    }

    public override void Die(float deathDuration)
    {
        base.Die(deathDuration);
        // Uses the same shake values as the small core, with no completion step of its own.
        largeCore.DOShakePosition(deathDuration, deathStrength, deathVibrato, deathRandomness);
    }
}
