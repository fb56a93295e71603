/*
 * Hub of the player. Awake caches components, binds Interact and copies speed and jump power from
 * the settings. Start then builds the state machine from the serialized state assets. Each physics
 * step runs the ground check before the state machine's fixed step, so states read a fresh
 * OnGrounded. The class also holds public flags (hit, knockback, dodge, jump count, speed) that
 * the state classes read and write. The ground check drives the FMOD grounded and movement
 * parameters, the landing sound and the Land event, and lets the player drop through one-way
 * platforms.
 */
using System;
using System.Collections.Generic;
using FMOD;
using FMODUnity;
using Overtime.FSM;
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(CapsuleCollider2D), typeof(PlayerAnimationHandler))]
public class PlayerBehaviour : MonoBehaviour
{
    /// <summary>
    /// Colliders with this tag are treated as one-way platforms by both the ground check and the
    /// ceiling check.
    /// </summary>
    private const string platformTag = "LevelElements/OneWayPlatform";
    
    [SerializeField] private Vector2 groundCheckBoxOrigin;
    [SerializeField] private Vector2 groundCheckBoxSize;

    [SerializeField] private Transform chipContainer;
    
    [field: SerializeField] public PlayerInput Input { get; private set; }
    [field: SerializeField] public PlayerControlSettings ControlSettings { get; private set; }
    public PlayerAnimationHandler AnimationHandler { get; private set; }
    public PlayerStats Stats { get; private set; }
    
    public bool OnGrounded { get; private set; }
    public float AttackChargeTime { get; private set; }
    
    private float _attackChargeStart;
    public bool PlayerHit = false;
    public bool PlayerKnockback = false;
    public bool PlayerDodge = false;
    public float KickChargeLevel;
    public int JumpCount;
    public float MaxSpeed;
    public float JumpPower;
    public bool PressingJump { get; private set; }

    private PlayerHealth health;

    public PlayerHealth Health { get { return health; } }

    private CapsuleCollider2D _playerCollider;
    public Rigidbody2D Body;
    
    /// <summary>
    /// The casts store at most two hits, so each hit count is 0, 1 or 2.
    /// </summary>
    private readonly RaycastHit2D[] _groundHits = new RaycastHit2D[2];
    private readonly RaycastHit2D[] _ceilingHits = new RaycastHit2D[2];

    private int _groundHitCount = 0;
    private int _ceilingHitCount = 0;
    public event Action<bool> Jump;
    public void InvokeJump(bool inAir) => Jump?.Invoke(inAir);
    public event Action Land;
    public void InvokeLand() => Land?.Invoke();
    public event Action Dodge;
    public void InvokeDodge() => Dodge?.Invoke();
    public Action TriggerInteraction;
    
    /// <summary>
    /// Set in Awake, so the most recently awakened player is the one exposed.
    /// </summary>
    public static PlayerBehaviour Instance;

    [Header("Sound")]   
    [SerializeField] private FMODPlayerSoundController _soundController;
    [SerializeField] private FMODCheckGroundSurfaceType _checkGroundSurfaceType;
    [SerializeField] private string _playerMovementStateParam = "Player_Movement_State";
    [SerializeField] private string _isPlayerGroundedParam = "Player_Is_Grounded";

    [Header("States")]
    public PlayerStateID m_InitialState;
    public ScriptableObject[] m_States;
    public bool m_Debug;

    public PlayerAbility AttackAbility;
    public PlayerAbility StopBallAbility;

    public StateMachine<PlayerBehaviour, PlayerStateID, PlayerStateTransition> FSM { get; private set; }

    private void Awake()
    {
        Instance = this;

        _playerCollider = GetComponent<CapsuleCollider2D>();
        AnimationHandler = GetComponent<PlayerAnimationHandler>();
        health = GetComponent<PlayerHealth>();
        Body = GetComponent<Rigidbody2D>();
        Input.Interact += Interact;

        // These are copied out so runtime code can change this player's speed and jump power
        // without writing to ControlSettings.
        MaxSpeed = ControlSettings.MaxSpeed;
        JumpPower = ControlSettings.JumpPower;
    }

    public void AddChip(CharChip chip, List<string> statNames, List<int> statValues)
    {
        // The stat lists are paired by index: a chip looks up a name and reads the value at the
        // same position.
        chip.transform.SetParent(chipContainer);

        chip.Init(this,statNames,statValues);
    }

    public void SetPlayerStats(PlayerStats playerStats)
    {
        Stats = playerStats;
    }

    private void Start()
    {
        // Built in Start, after every Awake, so the states can use the components cached above.
        // Update and FixedUpdate rely on FSM existing by then.
        FSM = new StateMachine<PlayerBehaviour, PlayerStateID, PlayerStateTransition>(this, m_States, m_InitialState, m_Debug);
    }

    private System.Collections.IEnumerator ReactivatePlatform( Collider2D col)
    {
        // The platform's collider stays off for 0.4 s, which gives the player time to fall below
        // it.
        yield return new WaitForSeconds(0.4f);
        col.enabled = true;
    }

    private void GroundCheck()
    {
        // The serialized origin is an offset from the player's position.
        Vector2 boxOrigin = groundCheckBoxOrigin;
        boxOrigin.x+=transform.position.x;
        boxOrigin.y+=transform.position.y;
        
        // Casts the box downward by GroundCheckDistance, against GroundMask only.
        _groundHitCount = Physics2D.BoxCastNonAlloc(
            boxOrigin, 
            groundCheckBoxSize, 
            0f, 
            Vector2.down,
            _groundHits,
            ControlSettings.GroundCheckDistance, 
            (int)ControlSettings.GroundMask);

        // With exactly one hit, a one-way platform needs special handling. Two hits always count
        // as grounded.
        if (_groundHitCount == 1)
        {
            _checkGroundSurfaceType.CheckGroundSurfaceType(_groundHits[0].collider);

            if (_groundHits[0].collider.CompareTag(platformTag))
            {
                // This is the world y of the capsule's bottom. For example, position 3, offset
                // -0.1 and height 2 give 1.9.
                float platformY = transform.position.y + _playerCollider.offset.y - _playerCollider.size.y/2;
                // Holding down past the threshold drops the player through. The platform's
                // collider is switched off now and switched back on by the coroutine.
                if (Input.MoveDirection.y < ControlSettings.OneWayPlatformYThreshold)
                {
                    OnGrounded = false;
                    _groundHits[0].collider.enabled = false;
                    StartCoroutine(ReactivatePlatform(_groundHits[0].collider));
                }
                else if (Body.velocity.y <= 0 && 
                         -0.5f < platformY - _groundHits[0].collider.bounds.max.y)
                {
                    // This branch is reached only when the player is not rising and the feet are
                    // less than 0.5 below the platform top. Feet at 1.9 with the top at 2.2 gives
                    // -0.3, so the player lands. The sound and the Land event fire only on the
                    // change from airborne to grounded.
                    if (!OnGrounded)
                    {
                        RuntimeManager.StudioSystem.setParameterByName(_playerMovementStateParam, 4);
                        _soundController.PlayLandSound();
                        InvokeLand();
                    }
                    OnGrounded = true;
                    
                    Vector3 position = transform.position;
                    // Snaps the player onto the platform. A top of 2.2 with a capsule height of 2
                    // puts the position at 3.2.
                    position.y = _groundHits[0].collider.bounds.max.y + _playerCollider.size.y / 2;
                    transform.position = position;
                }
                else OnGrounded = false;
            }
            else
            {
                if (!OnGrounded)
                {
                    RuntimeManager.StudioSystem.setParameterByName(_playerMovementStateParam, 4);
                    _soundController.PlayLandSound();
                    InvokeLand();
                }
                OnGrounded = true;
            }
        }
        else if (_groundHitCount>0)
        {
            // Both hits go to the surface check. The platform tag is not checked, so touching two
            // colliders always grounds the player.
            for(int i=0; i<_groundHits.Length; i++)
            {
                _checkGroundSurfaceType.CheckGroundSurfaceType(_groundHits[i].collider);
            }

            if (!OnGrounded)
            {
                RuntimeManager.StudioSystem.setParameterByName(_playerMovementStateParam, 4);
                _soundController.PlayLandSound();
                InvokeLand();
            }
            OnGrounded = true;
        }
        else
        {
            OnGrounded = false;
            // No hit, so the player is airborne and the surface checker is unblocked.
            _checkGroundSurfaceType.UnblockRaycast();
        }

        // Written on every physics step as 1 or 0, whether or not the state changed.
        RuntimeManager.StudioSystem.setParameterByName(_isPlayerGroundedParam, OnGrounded ? 1 : 0);
    }
    
    /// <summary>
    /// Casts the player's own capsule upward. It returns true when anything is above, except when
    /// the only hit is a one-way platform.
    /// </summary>
    public bool CeilingCheck()
    {
        Vector2 playerPosition = (Vector2)transform.position+_playerCollider.offset;
        
        _ceilingHitCount = Physics2D.CapsuleCastNonAlloc(
            playerPosition, 
            _playerCollider.size, 
            _playerCollider.direction,
            0f, 
            Vector2.up,
            _ceilingHits,
            ControlSettings.GroundCheckDistance, 
            (int)ControlSettings.GroundMask);
        if (_ceilingHitCount == 1 && _ceilingHits[0].collider.CompareTag(platformTag)) return false;
        return _ceilingHitCount>0;
    }

    private void JumpPressing(bool pressing)
    {
        PressingJump = pressing;
    }

    private void Interact()
    {
        TriggerInteraction?.Invoke();
    }

    private void OnDestroy()
    {
        // Null-conditional, because FSM is null if Start never ran.
        FSM?.Destroy();
    }


    private void OnEnable()
    {
        // Paired with OnDisable, so the handler is only bound while the player is enabled.
        Input.JumpPressing += JumpPressing;
    }

    private void OnDisable()
    {
        Input.JumpPressing -= JumpPressing;
    }

    private void Update()
    {
        FSM.Update();
    }

    private void FixedUpdate()
    {
        // Must run first, so the states' fixed step sees this step's OnGrounded.
        GroundCheck();

        FSM.FixedUpdate();
    }

    private void OnTriggerEnter(Collider collider) => FSM.OnTriggerEnter(collider);
    private void OnTriggerStay(Collider collider) => FSM.OnTriggerStay(collider);
    private void OnTriggerExit(Collider collider) => FSM.OnTriggerExit(collider);

    private void OnCollisionEnter(Collision collision) => FSM.OnCollisionEnter(collision);
    private void OnCollisionStay(Collision collision) => FSM.OnCollisionStay(collision);
    private void OnCollisionExit(Collision collision) => FSM.OnCollisionExit(collision);

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireCube(groundCheckBoxOrigin,groundCheckBoxSize);
    }

    public void KnockbackPlayer(Vector2 direction, float power)
    {
        // Replaces the velocity outright, for example direction (1,0) with power 20 gives (20,0).
        // It then extends the knockback state's shared timer. That timer only grows while a
        // countdown is still running.
        Body.velocity = direction * power;
        PlayerKnockback = true;

        PlayerState_HIT_KNOCKBACK.IncreaseTimer(ControlSettings.KnockbackDuration);
    }
}
