/*
 * Lets the ball absorb kicks instead of moving, then releases them all at once as one damaging
 * launch. Outside damage mode, each kick adds a velocity increased by a stat percentage to a
 * stored total. The first kick freezes the body and starts a timer coroutine. When the timer ends,
 * the ball is unfrozen, launched with the stored total and put into damage mode. StopBall cancels
 * a charge in progress and throws away the stored velocity.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using FMODUnity;

/// <summary>
/// Loadable weapon
/// The hitbox stops and charges power up when you hit the wall, if charge limit is reached the dmg gets activated
/// </summary>
public class Charge : Ball
{
    [SerializeField]
    float chargeTime = 2;
    [Range(0,100)]
    [SerializeField]
    int velocityPercentFaktor = 10;

    [SerializeField] 
    private ParticleSystem dirParticles;
    [SerializeField] 
    private float animSpeedAdd;

    /// <summary>
    /// Sum of all boosted kick velocities since the charge started. It is cleared on release or on
    /// cancel.
    /// </summary>
    Vector2 currentChargedVelocity;
    bool chargeMode;
    bool dmgMode;
    Coroutine chargeTimer;

    #region Sound 
    [Header("Sound")] 
    [SerializeField] private StudioEventEmitter _chargeSound;
    [SerializeField] private string _parameterName = "Ball_Charge";
    [SerializeField] private float kickCount;
    #endregion

    protected override void Start()
    {
        base.Start();

        // Replaces the inspector percentage with the "velocity" stat, so the Range attribute only
        // limits the value in the editor.
        velocityPercentFaktor = Stats.StatValues[Stats.StatNames.IndexOf("velocity")];
        EnterDmgMode += ChargeEnterDmgMode;
        LeaveDmgMode += ChargeLeaveDmgMode;
    }

    private void ChargeEnterDmgMode()
    {
        dmgMode = true;
    }

    private void ChargeLeaveDmgMode()
    {
        dmgMode = false;
    }

    public override void Kick(Vector2 velocity)
    {
        // Once in damage mode, a kick moves the ball directly and raises Kicked instead of
        // charging.
        if (dmgMode)
        {
            SetVelocity(velocity);
            Kicked?.Invoke();
            return;
        }

        // Calculating charge
        Vector2 chargedVelocity = (velocityPercentFaktor / 100f * velocity) + velocity;
        currentChargedVelocity = currentChargedVelocity + chargedVelocity;

        // Start VFX
        dirParticles.transform.up = -chargedVelocity;

        ballAnimator.speed += animSpeedAdd;
        
        // Increments the field and passes the new count, which sets the charge sound parameter.
        float kicks = kickCount += 1;
        PlayChargeSound(kicks);

        // Active Charge Mode and freeze
        if (chargeMode == false)
        {
            RBody.constraints = RigidbodyConstraints2D.FreezeAll;
            dirParticles.Play();
            ballAnimator.SetTrigger("DMG");
            chargeMode = true;
            chargeTimer = StartCoroutine(StartTimer(chargeTime));
        }
    }

    IEnumerator StartTimer(float time)
    {
        // Gravity is removed and velocity cleared before waiting, so the frozen ball stays still
        // for chargeTime seconds.
        RBody.gravityScale = 0;
        SetVelocity(Vector2.zero);

        yield return new WaitForSeconds(time);
        _chargeSound.Stop();
        RBody.gravityScale = 1;
        
        RBody.constraints = RigidbodyConstraints2D.None;
        dirParticles.Stop();
        SetVelocity(currentChargedVelocity);
        // Sets damage mode after the launch velocity is applied, then resets the charge state for
        // the next cycle.
        _dmgMode = true;

        currentChargedVelocity = Vector2.zero;
        chargeMode = false;
        ballAnimator.speed = 1;
        kickCount = 0;
    }

    public override void StopBall(Vector2 velocity)
    {
        SetVelocity(velocity);
        BallStopped?.Invoke();

        // Stopping mid-charge cancels it, its timer and the stored velocity.
        if (chargeMode)
        {
            // chargeTimer is always set while chargeMode is true, because both are assigned
            // together in Kick.
            StopCoroutine(chargeTimer);
            _chargeSound.Stop();
            kickCount = 0;
            RBody.constraints = RigidbodyConstraints2D.None;
            dirParticles.Stop();
            chargeMode = false;
            currentChargedVelocity = Vector2.zero;
            ballAnimator.speed = 1;
            ballAnimator.SetTrigger("NoDMG");
            RBody.gravityScale = 1;
        }
    }

    private void PlayChargeSound(float kicks)
    {
        if (!_chargeSound.IsPlaying())
        {
            _chargeSound.Play();
        }
        _chargeSound.SetParameter(_parameterName, kicks);
    }
}
