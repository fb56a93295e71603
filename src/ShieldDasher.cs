/*
 * Runs an enemy that walks, turns at walls and periodically charges a dash along its last walking
 * direction. Spawn shows the spawn visuals for the spawn clip's length, then switches to walking
 * and enables dashing after dashActivationDelay. PrepareDash holds it in place for the
 * anticipation and PerformDash launches it. CancelDash runs when the dash time is up or a wall is
 * hit mid-dash; it stops all coroutines and runs the exhaust, resume-walking and cooldown steps.
 * canDash, isWalking and isDashing decide which path OnWallHit and Update take.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using FMODUnity;

public class ShieldDasher : Walker
{
    [Header("Spawn")]
    [SerializeField] private AnimationClip spawnClip;
    [SerializeField] private GameObject[] visuals;
    [SerializeField] private Collider2D[] colliders;
    [SerializeField] private ParticleSystem dashSmokeVFX;

    private const string ANIM_BOOL_IS_MOVING = "IsMoving";
    private const string ANIM_BOOL_IS_CHARGING = "IsCharging";
    private const string ANIM_TRIGGER_TURN = "Turn";

    [Header("Shield")]
    [SerializeField] private Animator shieldAnim;
    [SerializeField] private ParticleSystem hitParticlesVFX;

    private const string ANIM_TRIGGER_HIT = "Hit";

    [Header("Dash")]
    [SerializeField] private float dashActivationDelay = 3f;
    [SerializeField] private float dashSpeed = 20f;
    [SerializeField] private float dashAnticipationDuration = 2f;
    [SerializeField] private float dashDuration = 1f;
    [SerializeField] private float dashCooldown = 5f;
    [SerializeField] private float dashExhaustDuration = 1f;

    [Header("Flags")]
    [SerializeField] private bool canDash;
    [SerializeField] private bool isDashing;
    [SerializeField] private bool isWalking;
    [SerializeField] private Vector2 lastWalkDirection;

    [Header("RageMode")]
    [SerializeField] private float dashCooldownMultiplier = .6f;
    [SerializeField] private float dashSpeedMultiplier = 1.2f;

    private Tween dashTween;

    [Header("Sound")]
    [SerializeField] private FMODShieldDasherSoundController _soundController;

    protected override void Start()
    {
        base.Start();
        StartCoroutine(Spawn());
    }

    private IEnumerator Spawn()
    {
        ToggleSpawn(true);
        yield return new WaitForSeconds(spawnClip.length);
        ToggleSpawn(false);
        isWalking = true;
        anim.SetBool(ANIM_BOOL_IS_MOVING, true);
        Invoke(nameof(ActivateCanDash), dashActivationDelay);
    }

    /// <summary>
    /// Index 2 of visuals is used, so at least three entries are expected; during spawn gravity and
    /// all colliders are off and animator layer 2 has weight zero.
    /// </summary>
    private void ToggleSpawn(bool isSpawn)
    {
        anim.SetLayerWeight(2, isSpawn ? 0 : 1);
        visuals[0].SetActive(isSpawn);
        visuals[1].SetActive(!isSpawn);
        visuals[2].SetActive(!isSpawn);
        rb.gravityScale = isSpawn ? 0 : 1;
        foreach (var coll in colliders)
        {
            coll.enabled = !isSpawn;
        }
    }

    private void ActivateCanDash()
    {
        canDash = true;
    }

    protected override void Update()
    {
        // Base walking logic runs only while walking, so it is paused for the whole charge, dash
        // and exhaust.
        if (isWalking)
        {
            base.Update();

            if (!_soundController.IsMovementSoundPlaying()) {
                _soundController.PlayMovementSound();
            }

        }
    }

    public override void TurnAround()
    {
        base.TurnAround();

        anim.SetBool(ANIM_TRIGGER_TURN, true);
        shieldAnim.SetTrigger(ANIM_TRIGGER_TURN);
    }

    public void OnWallHit()
    {
        if (isWalking)
        {
            TurnAround();
        }
        else
        {
            // A wall hit during the anticipation step, when the enemy is neither walking nor
            // dashing, is ignored.
            if (isDashing)
            {
                CancelDash(true);
            }
        }
    }

    public void PrepareDash()
    {
        if (canDash)
        {
            StartCoroutine(PrepareDashRoutine());
        }
    }

    private IEnumerator PrepareDashRoutine()
    {
        // Cleared at once so a second PrepareDash call cannot start another charge.
        canDash = false;
        isWalking = false;

        _soundController.StopMovementSound();

        // Stored because both the dash and the later return to walking read it after walking has
        // stopped.
        lastWalkDirection = _walkDirection;
        rb.velocity = Vector2.zero;
        // Locks the x position during the anticipation so the charge happens in place.
        SetRigidbodyFreeze(true);

        anim.speed = 2;
        anim.SetBool(ANIM_BOOL_IS_CHARGING, true);
        dashSmokeVFX.Play();

        _soundController.PlayAttackSound();

        yield return new WaitForSeconds(dashAnticipationDuration);

        yield return StartCoroutine(PerformDash());
    }

    private IEnumerator PerformDash()
    {
        isDashing = true;
        SetRigidbodyFreeze(false);
        // Example: a direction of (1, 0) and dashSpeed 20 give a velocity of (20, 0); in rage mode
        // (24, 0).
        rb.velocity = lastWalkDirection * dashSpeed;

        yield return new WaitForSeconds(dashDuration);

        CancelDash(false);
    }

    private IEnumerator CancelDashRoutine(bool flipDirection)
    {
        Debug.Log("CancelDashRoutine");

        dashSmokeVFX.Stop();
        isDashing = false;
        rb.velocity = Vector2.zero;

        anim.speed = 1;
        anim.SetBool(ANIM_BOOL_IS_CHARGING, false);
        anim.SetBool(ANIM_BOOL_IS_MOVING, false);
        shieldAnim.SetTrigger(ANIM_TRIGGER_HIT);
        yield return new WaitForSeconds(dashExhaustDuration);

        Debug.Log("dashExhaustDuration");
        isWalking = true;
        anim.SetBool(ANIM_BOOL_IS_MOVING, true);
        _walkDirection = lastWalkDirection;
        rb.velocity = lastWalkDirection;

        if (flipDirection)
        {
            TurnAround();
            yield return new WaitForSeconds(0.1f);
        }

        // Invoke is not cancelled by StopAllCoroutines, so the cooldown runs on its own; by
        // default canDash returns 1 s exhaust + 5 s = 6 s after the dash ends.
        Invoke(nameof(ResetCooldown), dashCooldown);
    }

    private void CancelDash(bool flipDirection)
    {
        _soundController.StopAttackSound();

        // This ends PerformDash or PrepareDashRoutine, including the one calling here, so the
        // timed end cannot fire after a wall cancel; the new routine starts afterwards so it is
        // not stopped too.
        StopAllCoroutines();
        StartCoroutine(CancelDashRoutine(flipDirection));
    }

    private void ResetCooldown()
    {
        canDash = true;
    }

    private void SetRigidbodyFreeze(bool isFrozen)
    {
        RigidbodyConstraints2D currentConstraints = rb.constraints;

        if (isFrozen)
        {
            // OR adds only the x freeze; AND with the complement removes only it, leaving any
            // other constraint flags as they were.
            currentConstraints |= RigidbodyConstraints2D.FreezePositionX;
        }
        else
        {
            currentConstraints &= ~RigidbodyConstraints2D.FreezePositionX;
        }

        rb.constraints = currentConstraints;
    }

    public void TriggerBallShieldHit(Collision2D coll)
    {
        shieldAnim.SetTrigger(ANIM_TRIGGER_HIT);
        // Places the burst at the hitting object's position; the impact sound is scaled by the
        // collision's relative speed.
        hitParticlesVFX.transform.position = coll.gameObject.transform.position;
        hitParticlesVFX.Play();

        _soundController.PlayShieldImpactSound(coll.relativeVelocity.magnitude);
    }

    #region Effects
    protected override void RageModeStart() {
        // With the defaults the cooldown drops from 5 to 3 s and the dash speed rises from 20 to
        // 24.
        dashCooldown *= dashCooldownMultiplier;
        dashSpeed *= dashSpeedMultiplier;
    }

    protected override void ApplyIndividualDifficultyScales() {
        // The reduction is truncated to whole seconds: cooldown 5, scale 10, level 3 gives 5 / 100
        // * 10 * 3 = 1.5, cast to 1, so 4 s; with no stage controller nothing changes.
        dashCooldown -= abstractStageController == null ? 0 : (int)(dashCooldown / 100f * abstractStageController.difficultyStats.AttackCooldownScale * abstractStageController.EnemyLevel);
    }
    #endregion
}
