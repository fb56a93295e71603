/*
 * Runs a ball's gameplay rules. A poll every 0.1 seconds compares squared speed with the squared
 * damage-activation speed and switches damage mode on or off. Collisions and enemy trigger calls
 * are turned into the public Action events. Chips added through AddChip subscribe to those events,
 * so the ball raises events and the chips supply the effects. A five-slot ring buffer pairs enemy
 * trigger entries with exits so that one pass through an enemy counts as one hit. Velocity checks
 * run only while the component is enabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Ball : MonoBehaviour
{
    public Rigidbody2D RBody { get; set; }

    public ParticleSystem _wallHitParticle;

    public Animator ballAnimator;

    public ParticleSystem particleTrace;

    [SerializeField]
    private Transform ballChipContainer;

    /// <summary>
    /// Ring buffer of main objects hit on trigger entry; _bufferIndex is the next slot to overwrite
    /// and wraps at the array length.
    /// </summary>
    private GameObject[] _HitBuffer;
    private int _bufferIndex;

    private float _sqrDamageActivation;

    public int CritChance { get; set; }

    private bool doVelocityCheck;

    public BallStats Stats;

    #region Action

    public Action<Health> EnemyHit;
    public Action<Collision2D> LevelElementHit;
    public Action<Collision2D, Ball> NonDamageModeLevelElementHit;
    public Action EnterDmgMode;
    public Action LeaveDmgMode;
    public Action StartMoving;
    public Action StopMoving;
    public Action Kicked;
    public Action BallStopped;
    public Action BallHit;
    public Action BallSetup;

    #endregion

    [SerializeField] private FMODBallSoundController _soundController;

    [HideInInspector] public bool _dmgMode;

    [HideInInspector] public bool unstoppable;

    public float SqrDamageActivation
    {
        get
        {
            return _sqrDamageActivation;
        }
        set
        {
            _sqrDamageActivation = value;
        }
    }

    private void Awake()
    {
        _HitBuffer = new GameObject[5];
    }

    protected virtual void Start()
    {
        // Squared so CheckVelocity can compare against sqrMagnitude without a square root; a
        // DmgActivationSpeed of 8 gives 64.
        _sqrDamageActivation = Stats.DmgActivationSpeed * Stats.DmgActivationSpeed;
        RBody = GetComponent<Rigidbody2D>();
        StartCheckVelocity();

        BallSetup?.Invoke();
    }

    public void StartCheckVelocity()
    {
        InvokeRepeating("CheckVelocity", 0, 0.1f);
    }

    public void StopCheckVelocity()
    {
        CancelInvoke("CheckVelocity");
    }

    public void AddChip(GameObject ballChipPrefab, List<string> statNames, List<int> statValues)
    {
        BallChip ballChip = Instantiate(ballChipPrefab, ballChipContainer).GetComponent<BallChip>();
        ballChip.Init(this, statNames, statValues);
    }

    public void SetVelocity(Vector2 velocity)
    {
        RBody.velocity = velocity;

        // Checked at once so damage mode follows the new velocity without waiting up to 0.1
        // seconds for the next poll.
        CheckVelocity();
    }

    public virtual void Kick(Vector2 velocity)
    {
        // Kicked fires before the new velocity is set, so listeners reset their state before
        // SetVelocity may raise EnterDmgMode.
        Kicked?.Invoke();
        SetVelocity(velocity);

        _soundController.PlayBounceSound();
    }

    public virtual void StopBall(Vector2 velocity)
    {
        BallStopped?.Invoke();
        SetVelocity(velocity);

        _soundController.PlayBounceSound();
    }

    public void SetSpeed(float value)
    {
        RBody.velocity = RBody.velocity.normalized * value;
    }

    public void AccelerateSpeed(float value)
    {
        RBody.velocity *= value;
    }

    /// <summary>
    /// Invoked in InvokeRepeating
    /// </summary>
    public void CheckVelocity()
    {
        if (doVelocityCheck)
            SetDamageMode(RBody.velocity.sqrMagnitude > _sqrDamageActivation);
    }

    public void SetDamageMode(bool isActive)
    {
        // Events, animation and sound fire only on a change of state, so repeated polls with the
        // same result do nothing.
        if (isActive && !_dmgMode)
        {
            _dmgMode = true;
            ballAnimator.SetTrigger("DMG");
            particleTrace.Play();
            EnterDmgMode?.Invoke();

            _soundController.PlayDamageModeSound();
        }
        else if (!isActive && _dmgMode)
        {
            _dmgMode = false;
            ballAnimator.SetTrigger("NoDMG");
            particleTrace.Stop();
            LeaveDmgMode?.Invoke();

            _soundController.StopDamageModeSound();
        }
    }

    private void OnCollisionEnter2D(Collision2D other)
    {
        if (other.gameObject.tag.Equals("LevelElements"))
        {
            _soundController.PlayBounceSound();

            // LevelElementHit receives level hits only in damage mode; otherwise
            // NonDamageModeLevelElementHit receives them together with this ball.
            if (_dmgMode)
            {
                _wallHitParticle.Play();
                LevelElementHit?.Invoke(other);
            }
            else
            {
                NonDamageModeLevelElementHit?.Invoke(other, this);
            }
        }

        if (other.gameObject.tag.Equals("Ball"))
        {
            BallHit?.Invoke();
            _soundController?.PlayBounceSound();
        }
    }

    public void EnterEnemyTrigger(Collider2D col)
    {
        if (_dmgMode)
        {
            _soundController.PlayHitSound();

            if (col.gameObject.TryGetComponent(out Health health))
            {
                // The enemy's main object is stored so the matching exit can be recognised as the
                // same pass.
                _HitBuffer[_bufferIndex] = health.GetMainObject();
                _bufferIndex++;
                if (_bufferIndex >= _HitBuffer.Length)
                {
                    _bufferIndex = 0;
                }

                EnemyHit?.Invoke(health);
            }
        }
    }

    public void ExitEnemyTrigger(Collider2D col)
    {
        if (_dmgMode)
        {
            Health health = col.gameObject.GetComponent<Health>();
            if (health != null)
            {
                // A found entry means the hit was already counted on entry, so the slot is only
                // cleared. When there is no entry, for example because the ball entered outside
                // damage mode or five later hits overwrote the slot, the exit counts as the hit.
                int collisionIndex = ContainsInBuffer(health.GetMainObject());
                if (collisionIndex != -1)
                {
                    _HitBuffer[collisionIndex] = null;
                }
                else
                {
                    _soundController.PlayHitSound();
                    
                    EnemyHit?.Invoke(health);
                }
            }
        }
    }

    private int ContainsInBuffer(GameObject obj)
    {
        int index = 0;
        foreach (GameObject go in _HitBuffer)
        {
            if (go == obj)
                return index;
            index++;
        }

        return -1;
    }

    private void ClearBuffer()
    {
        for (int i = 0; i < _HitBuffer.Length; i++)
        {
            _HitBuffer[i] = null;
        }
    }

    public int CalculateCritDamage(out bool isCrit)
    {
        return CalculateCritDamage(Stats.Dmg, out isCrit);
    }

    public int CalculateCritDamage(int damage, out bool isCrit)
    {
        // Random.Range with ints excludes 100, so the roll is 0 to 99. A CritChance of 25 crits 25
        // percent of the time, 0 never, and 100 or more always; a crit doubles the damage.
        if (UnityEngine.Random.Range(0, 100) < CritChance)
        {
            Debug.Log("<color=red>Crit!!</color>");
            isCrit = true;
            return damage * 2;
        }
        else
        {
            isCrit = false;
            return damage;
        }
    }

    private void OnEnable()
    {
        doVelocityCheck = true;
    }

    private void OnDisable()
    {
        if (_soundController != null)
        {
            _soundController.StopDamageModeSound();
        }

        doVelocityCheck = false;
    }
}
