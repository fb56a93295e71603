/*
 * Drives a slope-walking enemy that stops at intervals to fire a laser in the direction it faces.
 * Spawned runs once the spawn clip has played and starts the first cooldown. When a cooldown
 * coroutine clears isCooldown, the next FixedUpdate starts LaserRoutine. That routine halts
 * walking, steps both animators and the laser through charge, fire and fade, then starts the next
 * cooldown. isCooldown and isWalking are shared between these coroutines and the base movement.
 */
using System.Collections;
using UnityEngine;

public class LaserLurk : SlopeWalk
{
    [SerializeField] private LaserDoubleSpriteInverse laser;
    [Header("Laser")]
    [SerializeField] private float shootCooldown = 5f;
    /// <summary>
    /// Starts true so nothing fires before the first cooldown started by Spawned has run out.
    /// </summary>
    private bool isCooldown = true;

    [Space]
    [SerializeField] private float startWaitDuration = 2f;
    [SerializeField] private float announceDuration = .25f;
    [SerializeField] private float shootDuration = .1f;

    [SerializeField] private float disappearDuration = .2f;

    [Header("Laser Activation Animation")]
    private const string LASER_BUILDUP_TRIGGER = "Buildup";
    private const string LASER_LASER_TRIGGER = "Laser";
    private const string LASER_DISSIPATE_TRIGGER = "Dissipate";

    [Header("Lurk Animation")]
    [SerializeField] private Animator anim;
    [SerializeField] private AnimationClip spawnClip;
    private const string TRIGGER_HITWALL = "Hit Wall";
    private const string TRIGGER_PREPARE_ATTACK = "PrepareAttack";
    private const string BOOL_IS_ATTACKING = "IsAttacking";

    [Header("Sound")]
    [SerializeField] private FMODLaserlurkSoundController _soundController;

    private void OnEnable()
    {
        // OnEnable can run before the base Start assigns rb, so it is fetched here first.
        if (rb == null)
        {
            rb = GetComponent<Rigidbody2D>();
        }
        isWalking = false;
        rb.gravityScale = 0;
        Invoke("Spawned", spawnClip.length);
    }

    private void Spawned()
    {
        isCooldown = true;
        isWalking = true;

        StartCoroutine(LaserCooldown());
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        if (isWalking)
        {
            _soundController.PlayMovementSound();
        } else
        {
            _soundController.StopMovementSound();
        }

        if (!isCooldown)
        {
            ShootLaser();
        }
    }

    public override void Flip()
    {
        // Only turns while walking, so a wall contact during a shot does not change facing.
        if (isWalking)
        {
            base.Flip();
            anim.SetTrigger(TRIGGER_HITWALL);
        }
    }

    private void ShootLaser()
    {
        StartCoroutine(LaserRoutine());
    }

    private IEnumerator LaserRoutine()
    {
        // Set first so later FixedUpdate calls do not start a second routine while this one waits;
        // clearing isWalking also makes the base FixedUpdate hold velocity at zero.
        isCooldown = true;
        isWalking = false;
        rb.velocity = Vector2.zero;

        // rotate laser in direction of lurk;
        Vector3 laserScale = laser.transform.localScale;
        // Mirrors and turns the laser to match facing: a positive x scale gives x scale 1 and 90
        // degrees, a negative one gives -1 and -90 degrees.
        laserScale.x = transform.localScale.x > 0 ? 1 : -1;
        laser.transform.localScale = laserScale;

        Vector3 newLaserRotation = new(0, 0, transform.localScale.x > 0 ? 90 : -90);
        laser.transform.localEulerAngles = newLaserRotation;

        laser.HandleLaserSize(true);

        anim.SetTrigger(TRIGGER_PREPARE_ATTACK);
        // With the defaults a shot lasts 2 + 0.25 + 0.1 + 0.2 = 2.55 s, and the damage box is live
        // only during the 0.1 s shoot step.
        yield return new WaitForSeconds(startWaitDuration);
        anim.SetBool(BOOL_IS_ATTACKING, true);
        laser.SetAnimationTrigger(LASER_BUILDUP_TRIGGER);
        _soundController.PlayLaserSound();
        yield return new WaitForSeconds(announceDuration);
        laser.SetAnimationTrigger(LASER_LASER_TRIGGER);
        laser.SetDMGBoxActivation(true);
        yield return new WaitForSeconds(shootDuration);
        laser.SetAnimationTrigger(LASER_DISSIPATE_TRIGGER);
        laser.SetDMGBoxActivation(false);
        anim.SetBool(BOOL_IS_ATTACKING, false);
        _soundController.StopLaserSound();
        yield return new WaitForSeconds(disappearDuration);
        laser.HandleLaserSize(false);

        // Walking resumes right away while the next shootCooldown (5 s by default) counts down.
        StartCoroutine(LaserCooldown());
        isWalking = true;
    }

    private IEnumerator LaserCooldown()
    {
        yield return new WaitForSeconds(shootCooldown);
        isCooldown = false;
    }

    private void OnDestroy()
    {
        // Stopping the routine mid-shot would leave the damage box on, so it is switched off
        // explicitly.
        StopAllCoroutines();
        laser.SetDMGBoxActivation(false);
    }

    #region Effects

    protected override void StunStart()
    {
        base.StunStart();
        // Freezes the current animation frame, while the base call stops walking.
        anim.speed = 0;
    }

    protected override void StunEnd()
    {
        base.StunEnd();
        anim.speed = 1;
    }
    #endregion
}
