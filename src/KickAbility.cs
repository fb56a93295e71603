/*
 * Charges and performs a player's kick against a ball. While isCharging is set by the subclass's
 * ChargeAttack, Update calls Charge every frame, which raises the shared
 * PlayerBehaviour.KickChargeLevel toward _maxPower and drives the FMOD charge parameters and the
 * outline shader. StartAbility is gated by KickDebuffHandler; it lets the subclass arm its hit
 * detection in KickOn and then picks an animation. TriggerStay kicks any enabled Ball collider
 * passed to it, scales the velocity by the charge the subclass stored in tmpKickChargeLevel, and
 * raises HitBall and HitBallCharged. Subclasses supply the shot direction, the charge input
 * handling and the kick start.
 */
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

public abstract class KickAbility : PlayerAbility
{
    [SerializeField] protected PlayerBehaviour _playerBehaviour;
    [SerializeField] protected Renderer shader;
    /// <summary>
    /// Per-renderer material instance taken in Awake. Charge, KickOn and the effect coroutine write
    /// its _OutlineAlpha and _EffectAlpha floats.
    /// </summary>
    protected Material mat;
    [SerializeField] protected GameObject ChargingParticle;
    [SerializeField] protected ChargeKickParticle chargeKickParticle;
    [SerializeField] protected LayerMask layerMask;
    /// <summary>
    /// Reused by PickRightAnimation, which replaces its contents on every call.
    /// </summary>
    protected Collider2D[] hitColliders;

    [SerializeField] private KickDebuffHandler kickDebuffHandler;

    /// <summary>
    /// Upper bound for KickChargeLevel in Charge. The ratio KickChargeLevel/_maxPower drives the
    /// FMOD charge parameter and the outline.
    /// </summary>
    protected float _maxPower;
    protected float _powerLoadingSpeed;
    protected float _kickVelocity;
    /// <summary>
    /// Charge level captured when the charge is released. Kick reads it once and then resets it to
    /// zero.
    /// </summary>
    protected float tmpKickChargeLevel;

    [SerializeField] protected FMODUnity.EventReference kickSoundEvent;
    [SerializeField] protected FMODUnity.StudioEventEmitter loadingSoundEvent;

    protected bool isCharging, isCharged;
    protected bool overCharge;

    protected abstract Vector2 GetShootDirection(Ball ball);
    protected abstract void ChargeAttack(bool charging);
    protected abstract void KickOn();

    protected void Awake()
    {
        mat = shader.material;
    }

    private void Start()
    {
        // Start value only; SetOverCharge replaces it with MaxEnergy or twice MaxEnergy. An
        // OverCharge chip added before the player became active keeps its value.
        if (!overCharge)
            _maxPower = 2;
        _powerLoadingSpeed = _playerBehaviour.Stats.PowerLoadingSpeed.Value;
        SetAbilityMultiplier();
    }
    protected virtual void Update()
    {
        if (isCharging)
        {
            Charge();
        }
    }

    public virtual void TriggerStay(Collider2D other)
    {
        if (other.TryGetComponent<Ball>(out Ball ball))
        {
            // A disabled Ball component gets no kick and raises no hit events.
            if (!ball.enabled)
                return;
            Kick(ball);
            HitBall?.Invoke(ball);
            // isCharged stays true from a charged Kick until KickAttack.EndAbility clears it, so
            // later hits in the same attack still raise HitBallCharged.
            if(isCharged)
            {
                HitBallCharged?.Invoke(ball);
            }
        }
    }
	public IEnumerator DeaktivateKickingEffect(float t)
	{
		yield return new WaitForSeconds(t);
		// Ends the kick flash that KickAttack.KickOn sets to 1; KickOn starts this with
		// AttackDuration as t.
		mat.SetFloat("_EffectAlpha", 0);
	}

	public override void SetOverCharge(bool isOverCharge)
    {
        overCharge = isOverCharge;
        if (isOverCharge)
        {
            _maxPower = 2 * _playerBehaviour.Stats.MaxEnergy.Value;
        }
        else
        {
            _maxPower = _playerBehaviour.Stats.MaxEnergy.Value;
        }
    }
    protected void Charge()
    {
            FMODUnity.RuntimeManager.StudioSystem.setParameterByName("Player_Is_Charging", 1f);
            // Uses half the frame time, so the charge grows by _powerLoadingSpeed/2 per second:
            // with a speed of 2 and a _maxPower of 2, it fills in two seconds.
            float t = Time.deltaTime * 0.5f;
            _playerBehaviour.KickChargeLevel += _powerLoadingSpeed * t;

            FMODUnity.RuntimeManager.StudioSystem.setParameterByName("Player_Kick_Charge",
                _playerBehaviour.KickChargeLevel / _maxPower);
            // Clamps at the cap and stops charging. The outline keeps its last value until
            // ChargeAttack(false) clears it.
            if (_playerBehaviour.KickChargeLevel >= _maxPower)
            {
                _playerBehaviour.KickChargeLevel = _maxPower;
                ChargingParticle.SetActive(false);
                isCharging = false;
            }
            else
            {
                ChargingParticle.SetActive(true);
                // The ratio is doubled, so the outline reaches 1 at half of _maxPower and keeps
                // rising past it.
                mat.SetFloat("_OutlineAlpha", (_playerBehaviour.KickChargeLevel / _maxPower) * 2);
            }
    }
    protected void Kick(Ball ball)
    {
        Vector3 velocity = GetShootDirection(ball) * _kickVelocity;
        // A charge of at least 2 multiplies the speed by its whole part: 2.7 gives twice the
        // velocity and 4.0 gives four times. Below 2, the base velocity is used.
        if (tmpKickChargeLevel >= 2)
        {
            isCharged = true;
            FMODUnity.RuntimeManager.PlayOneShot(kickSoundEvent, this.transform.position);
            Vector3 chargedVelocity = velocity * Mathf.Floor(tmpKickChargeLevel);
            ball.Kick(chargedVelocity);
            Effector.Instance.CamShake(.15f, 6, 6);
            chargeKickParticle.HitCircle(ball.transform.position, chargedVelocity);
        }
        else
        {
            FMODUnity.RuntimeManager.PlayOneShot(kickSoundEvent, this.transform.position);
            ball.Kick(velocity);
        }

        FMODUnity.RuntimeManager.StudioSystem.setParameterByName("Player_Is_Charging", 0f);
        // Clearing the snapshot makes any further contact in the same attack an uncharged kick.
        tmpKickChargeLevel = 0;
        // The facing follows the x sign of the uncharged vector, which has the same sign as the
        // charged one.
        FlipModel(velocity);

    }

    protected void PickRightAnimation()
    {
        bool kickBallOnTopSide = true;
        Vector3 averageBallVector = Vector3.zero;

        // Looks within radius 2 of the player, filtered by layerMask here and by the Ball tag
        // below.
        hitColliders = Physics2D.OverlapCircleAll(transform.position, 2, layerMask);

        if (hitColliders.Length != 0)
        {
            int ballCount = 0;
            for (int i = 0; i < hitColliders.Length; i++)
            {
                if (hitColliders[i].gameObject.tag.Equals("Ball"))
                {
                    Vector3 position = hitColliders[i].transform.position;
                    averageBallVector += position;
                    ballCount++;
                }
            }
            // Averages all nearby balls. With balls at offsets (1,1) and (1,-3), the mean offset
            // is (1,-1), which is below the player, so the flag stays true.
            if (ballCount > 0)
            {
                averageBallVector = averageBallVector / ballCount;
                averageBallVector = averageBallVector - transform.position;
                if (averageBallVector.y >= 0)
                {
                    // A mean ball position at or above the player's height selects the UP_
                    // triggers. When no ball is found, the flag stays true.
                    kickBallOnTopSide = false;
                }
            }
        }

        // A charge above 1 selects the power variants.
        if (_playerBehaviour.KickChargeLevel > 1)
        {
            if (kickBallOnTopSide)
            {
                _playerBehaviour.AnimationHandler.PlayerAnimator.SetTrigger(PlayerAnimationHandler.POWER_KICK);
            }
            else
            {
                _playerBehaviour.AnimationHandler.PlayerAnimator.SetTrigger(PlayerAnimationHandler.UP_POWERKICK);
            }
        }
        else
        {
            if (kickBallOnTopSide)
            {
                _playerBehaviour.AnimationHandler.PlayerAnimator.SetTrigger(PlayerAnimationHandler.KICK);
            }
            else
            {
                _playerBehaviour.AnimationHandler.PlayerAnimator.SetTrigger(PlayerAnimationHandler.UP_KICK);
            }
        }
    }
    public override void StartAbility()
    {
        // While buffActive is set, the kick is skipped entirely: no count, no detector and no
        // animation. The KICK state still runs for its full duration.
        if (kickDebuffHandler.buffActive)
            return;
        kickDebuffHandler.Kick();
        KickOn();
        PickRightAnimation();
    }

    public override float GetDuration()
    {
        return _playerBehaviour.ControlSettings.AttackDuration;
    }
    protected override void FlipModel(Vector3 Dir)
    {
        Vector3 scale = _playerBehaviour.AnimationHandler.transform.localScale;
        // An x of exactly zero leaves the facing unchanged. GetComponentInChildren checks the
        // renderer's own object first, so the renderer's own Transform is the one scaled.
        if (Dir.x > 0)
        {
            scale.x = 1;
            _playerBehaviour.AnimationHandler.Renderer.GetComponentInChildren<Transform>().localScale = scale;
        }
        else if (Dir.x < 0)
        {
            scale.x = -1;
            _playerBehaviour.AnimationHandler.Renderer.GetComponentInChildren<Transform>().localScale = scale;
        }
    }

    public override void SetAbilityMultiplier(float multiply = 1f)
    {
        // Velocity grows by a tenth per KickStrength point, scaled by multiply: a base of 25,
        // strength 4 and multiply 1 give 25 × 1.4 = 35.
        _kickVelocity = _playerBehaviour.ControlSettings.normalKickVelocity * (1f + _playerBehaviour.Stats.KickStrength.Value * multiply / 10f);
    }

    protected void OnEnable()
    {
        // Charge input reaches the subclass only while it is enabled. OnDisable removes the same
        // handler, so re-enabling does not add a second subscription.
        _playerBehaviour.Input.AttackCharge += ChargeAttack;
    }
    protected void OnDisable()
    {
        _playerBehaviour.Input.AttackCharge -= ChargeAttack;
    }
}
