/*
 * A flying enemy state machine: in NORMAL it moves sideways and steers toward flyHight each frame,
 * and a repeating TryCharging call shakes it as a wind-up, then launches it at the player. A
 * charge ends only when TurnAround switches it to RETURN; stuns freeze it and then also go to
 * RETURN.
 */
using System;
using DG.Tweening;
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class Flying : Enemy
{
    [SerializeField] private bool charge = true;
    [SerializeField] private Vector2 _FlyDirection;
    [SerializeField] private float chargeSpeed = 10f;
    [SerializeField] private float flyHight;
    [SerializeField] private float chargeFrequency = 5f;

    [Header("RageMode")]
    [SerializeField]private float flySpeedMultiply = 1.4f;
    [SerializeField] private float chargeFreqMultiply = 3f;

    Rigidbody2D rb;
    FlyingState _state;

    Vector3 _playerDirection;

    [SerializeField] private Animator anim;
    private static readonly int Attack = Animator.StringToHash("Attack");

    enum FlyingState
    {
        NORMAL,
        PRE_CHARGE,
        CHARGING,
        RETURN,
        STUNNED,
    }

    void Start()
    {
        Init();
        rb = GetComponent<Rigidbody2D>();
        if (charge)
            InvokeRepeating(nameof(TryCharging), (5), chargeFrequency);
        StartNormal();
    }

    void TryCharging()
    {
        if (PlayerBehaviour.Instance != null && _state == FlyingState.NORMAL)
        {
            _playerDirection = PlayerBehaviour.Instance.transform.position - transform.position;
            // Only charges when the player is within about 6.7 units (squared distance 45).
            if (_playerDirection.sqrMagnitude < 45)
            {
                //flip to player dir
                Vector3 scale = transform.localScale;
                scale.x = MathF.Sign(_playerDirection.x) * Mathf.Abs(scale.x);
                transform.localScale = scale;

                _state = FlyingState.PRE_CHARGE;
                anim.SetBool(Attack, true);
                transform.DOShakePosition(.5f, Vector3.one * .05f, 30, 90).SetEase(Ease.InCubic)
                    .OnComplete(StartCharge);
            }
        }
    }

    void StartCharge()
    {
        // The shake moves the object on every axis, so z is put back to 0 first; a stun during the
        // wind-up cancels the charge.
        transform.position = new Vector3(transform.position.x, transform.position.y, 0);
        if (_state == FlyingState.STUNNED) return;

        // Aims along the direction captured in TryCharging, not the player's current position.
        rb.velocity = _playerDirection.normalized * chargeSpeed;

        _state = FlyingState.CHARGING;
    }

    void StartNormal()
    {
        var velocity = rb.velocity;
        velocity.x = _FlyDirection.x;
        rb.velocity = velocity;

        TurnInFlyDirection();
        anim.SetBool(Attack, false);
    }

    void ReturnToHeight()
    {
        var v = rb.velocity;
        // Vertical speed equals the height gap, e.g. 3 units below gives 3 units per second
        // upward.
        v.y = flyHight - transform.position.y;
        v.x = 0;
        rb.velocity = v ;
    }

    void Update()
    {
        Vector2 vel = rb.velocity;
        switch (_state)
        {
            case FlyingState.NORMAL:
                // Proportional steering: at y 3 with flyHight 5 the vertical speed becomes 2,
                // shrinking as it closes in.
                if (transform.position.y != flyHight)
                {
                    vel.y = flyHight - transform.position.y;
                }

                rb.velocity = vel;
                break;
            case FlyingState.RETURN:
                // RETURN hands back to NORMAL within 1 unit of flyHight, leaving the rest of the
                // correction to NORMAL's steering.
                if (Mathf.Abs(transform.position.y - flyHight) < 1f)
                {
                    _state = FlyingState.NORMAL;
                    StartNormal();
                }

                break;
        }
    }

    void TurnInFlyDirection()
    {
        var scale = transform.localScale;
        scale.x = MathF.Sign(_FlyDirection.x) * Mathf.Abs(scale.x);
        transform.localScale = scale;
    }

    /// <summary>
    /// Reverses horizontal direction; a charging enemy aborts into RETURN, any other state restarts
    /// horizontal flight.
    /// </summary>
    public void TurnAround()
    {
        _FlyDirection.x = -_FlyDirection.x;
        TurnInFlyDirection();
        if (_state == FlyingState.CHARGING)
        {
            _state = FlyingState.RETURN;
            anim.SetBool(Attack, false);
            ReturnToHeight();
        }
        else
        {
            StartNormal();
        }
    }

    protected override void StunStart()
    {
        _state = FlyingState.STUNNED;
        rb.velocity = Vector2.zero;
        anim.SetBool(Attack, false);
        anim.SetTrigger("Idle");
        anim.speed = 0f;
    }

    protected override void StunEnd()
    {
        anim.speed = 1f;
        _state = FlyingState.RETURN;
        ReturnToHeight();
    }

    protected override void RageModeStart()
    {
        _FlyDirection *= flySpeedMultiply;
        StartNormal();
        CancelInvoke(nameof(TryCharging));
        if (charge)
            InvokeRepeating(nameof(TryCharging), (2), chargeFrequency / chargeFreqMultiply);
    }

    protected override void ApplyIndividualDifficultyScales()
    {
        // Each level cuts AttackCooldownScale percent of the charge interval: 5 s with scale 10 at
        // level 2 becomes 4 s.
        chargeFrequency -= abstractStageController == null
            ? 0
            : chargeFrequency / 100 * abstractStageController.difficultyStats.AttackCooldownScale *
              abstractStageController.EnemyLevel;
    }
}
