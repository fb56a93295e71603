/*
 * Runs the appear, charge, explode and hide sequence of an exploding enemy as one coroutine.
 * peakCycle acts as a run id: each PeakRoutine takes a new value and exits after any wait once it
 * no longer matches. That is how StunStart cancels the running sequence before StunEnd starts a
 * fresh one.
 */
using System.Collections;
using UnityEngine;

public class SmallExploderBase : Enemy
{
    [Header("Phases")]
    [SerializeField] private float visibleDuration = 3f;
    protected float APPEAR_ANIMATION_DURATION = 0.3f; //referenced by inheriting classes
    [SerializeField] private float damageBoxActiveTime = 0.2f;
    [SerializeField] private float chargeAnimDuration = 3f;
    [SerializeField] private float chargeAnimSpeedDivider = 1f;

    [Header("Explosion")]
    [SerializeField] private ParticleSystem explosion;
    [SerializeField] protected GameObject explosionDamageBox;
    protected Collider2D coll;
    private int peakCycle;
    [SerializeField] private Animator anim;
    [SerializeField] private FMODUnity.StudioEventEmitter _explosionSound;

    [Header("RageMode")]
    [SerializeField] private float chargeAnimSpeedScale = 2f;

    protected virtual void Start()
    {
        Init();
        coll = GetComponent<Collider2D>();
        explosionDamageBox.SetActive(false);
    }

    protected IEnumerator PeakRoutine()
    {
        int cycle = ++peakCycle;
        ToggleCollider(false);
        anim.SetTrigger("Appear");
        yield return new WaitForSeconds(APPEAR_ANIMATION_DURATION);
        if (cycle != peakCycle) yield break;

        anim.SetTrigger("Explode");
        ToggleCollider(true);

        // The divider speeds up the charge animation and shortens the wait below by the same
        // factor: 3 s at 1, 1.5 s after rage mode at 2.
        anim.speed = chargeAnimSpeedDivider;

        // Needed to toggle parameter only after animator switched to exploding state
        yield return new WaitForEndOfFrame();
        if (cycle != peakCycle) yield break;

        // Play Sound 
        _explosionSound.SetParameter("Animation_Speed", chargeAnimSpeedDivider);

        yield return new WaitForSeconds(chargeAnimDuration / chargeAnimSpeedDivider);
        if (cycle != peakCycle) yield break;

        anim.speed = 1;
        anim.SetTrigger("Idle");

        explosion.Play();
        explosionDamageBox.SetActive(true);

        yield return new WaitForSeconds(damageBoxActiveTime);
        if (cycle != peakCycle) yield break;

        explosionDamageBox.SetActive(false);

        // The rest of visibleDuration after the blast: 3 - 0.2 = 2.8 s by default.
        yield return new WaitForSeconds(visibleDuration - damageBoxActiveTime);
        if (cycle != peakCycle) yield break;

        anim.SetTrigger("Hide");
        yield return new WaitForSeconds(0.3f);
        if (cycle != peakCycle) yield break;
        ToggleCollider(false);
    }

    protected void ToggleCollider(bool isActive)
    {
        if (coll != null)
        {
            coll.enabled = isActive;
        }
    }

    #region Effects
    protected override void StunEnd()
    {
        StartCoroutine(PeakRoutine());

    }

    protected override void StunStart()
    {
        peakCycle++;
        explosionDamageBox.SetActive(false);
    }

    protected override void RageModeStart()
    {
        chargeAnimSpeedDivider *= chargeAnimSpeedScale;
    }

    protected override void ApplyIndividualDifficultyScales()
    {
        // Example: divider 1, scale 10, level 3 gives 1 + 1 / 100 * 10 * 3 = 1.3, so the charge
        // lasts about 2.31 s; with no stage controller nothing changes.
        chargeAnimSpeedDivider += abstractStageController == null ? 0 : chargeAnimSpeedDivider / 100f * abstractStageController.difficultyStats.AttackCooldownScale * abstractStageController.EnemyLevel;
    }
    #endregion
}
