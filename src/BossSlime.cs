/*
 * Drives one boss slime as a state machine polled in Update: a grounded Wait starts a delayed jump
 * coroutine, Jump switches to Fall once the slime starts dropping, and landing in Fall returns it
 * to Wait. Big slimes may instead make a tweened leap toward the player that ends in a hover and
 * then a downward slam, and they drop a prefab on landing. Raycasts to the sides pick a direction
 * away from a lone wall and stop horizontal motion when a wall is ahead. The organiser calls
 * DeathWiggle and the inviolability methods, and the stun, rage and difficulty overrides change
 * the state and the wait time.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BossSlime : Enemy
{
    /// <summary>
    /// Serialized, but Awake always overwrites it with Fall.
    /// </summary>
    [SerializeField] private SlimeState State = SlimeState.Wait;
    private Transform _playerTransform;
    private BossSlimeOrganisator _organisator;

    [Header("States")]
    [SerializeField] public SLIME_TYPE SlimeType;
    /// <summary>
    /// Set by CheckWall on a hit and cleared when the next jump is prepared, so the Jump and Fall
    /// states cast the wall ray only until the first hit.
    /// </summary>
    private bool _wallDetected = false;
    /// <summary>
    /// Absolute spread computed in Awake, e.g. speed 3 and 10 percent give 0.3, so each jump's
    /// horizontal speed lies between 2.7 and 3.3.
    /// </summary>
    private float _horizontalVariation;
    /// <summary>
    /// Non-null while JumpAfterDelay runs; the Wait branch starts a new jump only when it is null,
    /// so this also works as a re-entry guard.
    /// </summary>
    private Coroutine _jumpCoroutine;

    [Header("Jump")]
    public Vector2 jumpDirection = new Vector2(1, 0);
    [SerializeField] private float _jumpForce = 10;
    [SerializeField] private float _horizontalSpeed = 3;
    [SerializeField] private float _horizontalVariationPercent = 10; // (+-)
    [SerializeField] private float _waitTime = 2f; // how long the enemy will wait after landing
    private float _resetRoutineTime = 1f; 

    #region GP
    [Header("GroundPound (BigSlime only)")]
    [SerializeField] private GameObject _slimeDropPrefab;
    [SerializeField] private Transform _slimeDropPos;
    /// <summary>
    /// Random.Range with ints excludes the max, so the chance of a ground pound per jump is 1 in
    /// this value, e.g. 2 gives one half.
    /// </summary>
    [SerializeField] private int _avgJmpsTillGP = 2;
    [SerializeField] private float _gpDuration = 2f; // time from takeoff until impact
    [SerializeField] private float _jumpBoost = 7f;
    [SerializeField] private float _holdSeconds = 1f;
    [SerializeField] private float _poundPower = 4;
    /// <summary>
    /// Captured in Awake so GroundPound can restore gravity after zeroing it for the hover.
    /// </summary>
    private float _initGravityScale;
    /// <summary>
    /// Created empty in Awake so Kill and IsPlaying are valid before the first ground pound.
    /// </summary>
    private Sequence _gpSequence;
    #endregion

    #region Rays
    [Header("Rays")]
    [SerializeField] LayerMask _wallLayer;
    [SerializeField] float _wallRayLengthLong = 1f;
    [SerializeField] float _wallRayLengthShort = 1f;
    /// <summary>
    /// Added for rays cast right or forward and subtracted for rays cast left.
    /// </summary>
    [SerializeField] Vector2 _wallRaysOffset; // offset from the slimes center pos
    [SerializeField] float _findPlayerDownRayLength = 12;
    [SerializeField] LayerMask _playerLayer;
    private bool _isLeftWall;
    private bool _isRightWall;
    #endregion

    [Header("Stuff")]
    [SerializeField] private ParticleSystem _landVFX;

    [Header("RageMode")]
    [SerializeField] float _waitTimeMultiply = 0.5f;

    [Header("Sounds")]
    [SerializeField] private FMODSlimeDividerBossSoundController _soundController;

    private Rigidbody2D _rb;
    private GroundCheck _groundCheck;
    private Animator _anim;

    private Transform _miniContainer;
    /// <summary>
    /// Set when a slam starts and consumed on the next landing, so a Big slime drops slimes once
    /// per ground pound.
    /// </summary>
    private bool _gpFalling = false;

    public enum SLIME_TYPE
    {
        Big,
        Middle,
        Mini
    }

    private enum SlimeState
    {
        Jump,
        GroundPound,
        Wait,
        Anticipate,
        Fall,
        Stunned
    }

    #region Init
    void Awake()
    {
        Init();

        _organisator = GetComponentInParent<BossSlimeOrganisator>();
        _gpSequence = DOTween.Sequence();
        _rb = GetComponent<Rigidbody2D>();
        _anim = GetComponentInChildren<Animator>();
        _groundCheck = GetComponent<GroundCheck>();

        _initGravityScale = _rb.gravityScale;
        // E.g. speed 3 and 10 percent give a variation of 0.3.
        _horizontalVariation = _horizontalSpeed * _horizontalVariationPercent / 100;
        State = SlimeState.Fall;
    }

    public void Init(Transform miniContainer)
    {
        this._miniContainer = miniContainer;
    }
    #endregion

    #region Main
    void Update()
    {
        _groundCheck.Check();
        // Checked every frame, before the state switch, so both the animator and the states below
        // see this frame's ground result.
        _anim.SetBool("IsGrounded", _groundCheck.IsGrounded);
        switch (State)
        {
            case SlimeState.Wait:
                if (_groundCheck.IsGrounded && _jumpCoroutine == null)
                {
                    // Component-wise multiply by (0, 1) clears the x velocity and keeps the y
                    // velocity.
                    _rb.velocity *= Vector2.up;
                    // JumpAfterDelay switches to Anticipate at once, so this branch does not start
                    // a second coroutine next frame.
                    _jumpCoroutine = StartCoroutine(JumpAfterDelay());
                }
                break;
            case SlimeState.Jump:
                if (!_wallDetected) CheckWall();
                // A negative vertical speed means the apex has passed, so landing detection in
                // Fall takes over.
                if (_rb.velocity.y < 0)
                {
                    State = SlimeState.Fall;
                }
                break;
            case SlimeState.GroundPound:
                // Ends the leap early if the player is below or a wall is ahead; GroundPound sets
                // Fall before its first yield, so this branch fires only once.
                if (CheckBelowForPlayer() || CheckWall())
                {
                    StartCoroutine(nameof(GroundPound));                    
                }    
                break;
            case SlimeState.Fall:
                if (!_wallDetected) CheckWall();
                if (_groundCheck.IsGrounded)
                {
                    Grounded();
                }
                break;
            // Anticipate waits for JumpAfterDelay; Stunned falls to the default and does nothing
            // until StunEnd.
            case SlimeState.Anticipate:
                break;
            default:
                break;
        }
    }

    IEnumerator JumpAfterDelay() // waiting state
    {
        State = SlimeState.Anticipate;
        _wallDetected = false;

        // Sequence: wait _waitTime, start the anticipation animation, jump 0.36 s later, then
        // clear the handle after _resetRoutineTime; a slime that lands sooner stays in Wait until
        // the handle is cleared.
        yield return new WaitForSeconds(_waitTime);
        _anim.SetBool("IsStartJump", true);

        yield return new WaitForSeconds(.36f);
        _anim.SetBool("IsJump", true);
        _anim.SetBool("IsStartJump", false);
        Jump();

        yield return new WaitForSeconds(_resetRoutineTime);
        _jumpCoroutine = null;
        _anim.SetBool("IsJump", false);
    }

    void Jump()
    {
        State = SlimeState.Jump;
        // Clearing velocity first makes the impulse below the whole launch speed.
        _rb.velocity = Vector2.zero;
        _soundController.PlayJumpSound();

        if (SlimeType == SLIME_TYPE.Big)
        {
            if(Random.Range(0, _avgJmpsTillGP) == 0)
            {
                GroundPoundFindPlayer();
                return;
            }
            else if (!CheckWallsSetDirection())
            {
                if (!_playerTransform)
                {
                    _playerTransform = PlayerBehaviour.Instance.transform;
                }
                if (_playerTransform)
                {
                    jumpDirection.x = _playerTransform.position.x - transform.position.x;
                    // With y at its default of 0, x becomes -1 or 1; with zero horizontal distance
                    // the vector stays zero and the jump goes straight up.
                    jumpDirection.Normalize();
                }
                else
                {
                    // Range(0, 2) gives 0 or 1, mapped to -1 or 1.
                    jumpDirection.x = Random.Range(0, 2) * 2 - 1;
                }
            }                
        }
        else
        {
            // Middle and Mini slimes keep their last direction unless a lone wall turns them.
            CheckWallsSetDirection();
        }

        float horizontalSpeed = _horizontalSpeed + Random.Range(-_horizontalVariation, _horizontalVariation);

        // E.g. direction (1, 0), speed 3.2 and jump force 10 give an impulse of (3.2, 10).
        _rb.AddForce(jumpDirection * horizontalSpeed 
            + Vector2.up * _jumpForce, ForceMode2D.Impulse);
    }

    void GroundPoundFindPlayer()
    {
        if (!_playerTransform)
        {
            _playerTransform = PlayerBehaviour.Instance.transform;
        }
        if (_playerTransform)
        {
            State = SlimeState.GroundPound;
            // Holds the raw distance here, not a unit value, until the next Jump resets it.
            jumpDirection.x = _playerTransform.position.x - transform.position.x;
            Vector3 targetPos = new Vector3(_playerTransform.position.x, transform.position.y);
            // The target is the player's x plus the offset again, so the leap aims past the
            // player; e.g. a slime at x 0 and a player at 4 give a target x of 8.
            _gpSequence = transform.DOJump(targetPos + (Vector3)jumpDirection, _jumpBoost, 1, _gpDuration);

            // Forces the slam a little before the tween's midpoint if nothing triggered it
            // earlier, e.g. at about 0.87 s of a 2 s leap.
            Invoke(nameof(GroundPoundCancleSearch), _gpDuration/2.3f);
        }
        else
        {
            State = SlimeState.Wait;
        }
    }

    void GroundPoundCancleSearch()
    {
        // The tween is killed once a slam starts, so this does nothing if Update already began
        // one.
        if (_gpSequence.IsPlaying()) StartCoroutine(nameof(GroundPound));
    }

    IEnumerator GroundPound()
    {
        _gpFalling = true;
        // Fall stops the GroundPound branch from retriggering and lets the landing detection in
        // Update run.
        State = SlimeState.Fall;
        _anim.SetTrigger("InAirTransform");
        _gpSequence.Kill();
        _rb.velocity = Vector2.zero;
        // Zero gravity with zero velocity holds the slime in place for _holdSeconds before the
        // downward impulse.
        _rb.gravityScale = 0;
        yield return new WaitForSeconds(_holdSeconds);
        _anim.SetTrigger("GP_Falling");
        _rb.gravityScale = _initGravityScale;
        _rb.AddForce(Vector2.down * _poundPower, ForceMode2D.Impulse);
    }

    bool CheckWallsSetDirection()
    {
        // Long rays on both sides; the result is true only when exactly one side has a wall, and
        // then the direction points away from it.
        RaycastHit2D leftSide = Physics2D.Raycast((Vector2) transform.position - _wallRaysOffset, 
            Vector2.left, _wallRayLengthLong, _wallLayer);
        RaycastHit2D rightSide = Physics2D.Raycast((Vector2) transform.position + _wallRaysOffset, 
            Vector2.right, _wallRayLengthLong, _wallLayer);

        _isLeftWall = leftSide.collider != null;
        _isRightWall = rightSide.collider != null;

        if (_isLeftWall && !_isRightWall)
        {
            jumpDirection = Vector2.right;
            return true;
        }
        else if (!_isLeftWall && _isRightWall)
        {
            jumpDirection = Vector2.left;
            return true;
        }

        return false;
    }

    bool CheckWall()
    {
        Vector2 origin = transform.position;
        // Only an exactly leftward direction uses the left origin; every other direction casts
        // from the right side.
        if (jumpDirection.normalized == Vector2.left) origin -= _wallRaysOffset;
        else origin += _wallRaysOffset;

        RaycastHit2D hit = Physics2D.Raycast(origin, jumpDirection, _wallRayLengthShort, _wallLayer);

        if (hit.collider)
        {
            _wallDetected = true;
            // Stops sliding into the wall but keeps vertical motion.
            _rb.velocity = new Vector2(0, _rb.velocity.y);
            return true;
        }
        return false;
    }

    bool CheckBelowForPlayer()
    {
        RaycastHit2D hit = Physics2D.Raycast(transform.position, Vector2.down, _findPlayerDownRayLength, _playerLayer);
        if (hit.collider != null)
        {
            return true;
        }
        return false;
    }

    void Grounded()
    {
        if (SlimeType == SLIME_TYPE.Big)
        {
            if(_gpFalling)
            {
                _gpFalling = false;
                DropSlimes();
            }
        }
        _landVFX.Play();
        _soundController.PlayLandSound();
        _rb.velocity = Vector2.zero;
        // Landing always zeroes velocity and returns to Wait, whatever state led here.
        State = SlimeState.Wait;    
    }

    private void DropSlimes()
    {
        // Drops are parented to the organiser's collector object instead of to this slime.
        Instantiate(_slimeDropPrefab, _slimeDropPos.transform.position, Quaternion.identity, _organisator.slimeDropCollector.transform);
    }
    #endregion

    #region Invulnerable
    public void MakeInviolable()
    {
        BossSlimeHealth health;
        // The health component is optional here, while the contact-damage child is required.
        TryGetComponent<BossSlimeHealth>(out health);       
        if (health)
        {
            health.isInviolable = true;
        }
        GetComponentInChildren<DMGByContact>().gameObject.SetActive(false);
    }

    public IEnumerator MakeInviolableOverTime(float time)
    {
        BossSlimeHealth bossSlimeHealth = GetComponent<BossSlimeHealth>();
        GameObject dmg = GetComponentInChildren<DMGByContact>().gameObject;

        bossSlimeHealth.isInviolable = true;
        dmg.SetActive(false);

        yield return new WaitForSeconds(time);

        bossSlimeHealth.isInviolable = false;
        dmg.SetActive(true);
    }
    #endregion

    #region Death Wiggle

    public void DeathWiggle()
    {
        // Stops this component's coroutines, including a pending jump, so no jump or slam resumes
        // during the wiggle.
        StopAllCoroutines();
        _gpSequence.Kill();

        // Stunned makes Update do nothing, and zero gravity with zero velocity freezes the slime
        // in mid-air.
        State = SlimeState.Stunned;
        MakeInviolable();
        _rb.gravityScale = 0;
        _rb.velocity = Vector3.zero;

        switch (SlimeType)
        {
            case SLIME_TYPE.Big:
                _anim.SetTrigger("DeathWiggle");
                break;
            case SLIME_TYPE.Middle:
                // Shakes for 5 s with strength 0.1, vibrato 10 and randomness 90.
                transform.DOShakePosition(5, .1f, 10, 90); // death wiggle
                break;
            case SLIME_TYPE.Mini:
                break;
            default:
                break;
        }
    }
    #endregion

    #region Overrides

    protected override void StunStart()
    {
        State = SlimeState.Stunned;
        // Animator speed 0 freezes the current frame until StunEnd sets it back to 1.
        _anim.speed = 0f;
        _gpSequence.Kill();
        CancelInvoke(nameof(GroundPoundCancleSearch));
        if (_jumpCoroutine != null)
        {
            StopCoroutine(_jumpCoroutine);
        }
        // Cleared even when no coroutine ran, so the Wait branch can start a fresh jump after
        // StunEnd.
        _jumpCoroutine = null;
    }

    protected override void StunEnd()
    {
        // An airborne slime stays in Wait without jumping until it is grounded again.
        State = SlimeState.Wait;
        _anim.speed = 1f;
    }
    #endregion

    #region Ragemode
    public void StartRageMode()
    {
        // Gives the organiser public access to the base class's EnterRageMode.
        EnterRageMode();
    }

    protected override void RageModeStart()
    {
        // E.g. a wait of 2 s and a multiplier of 0.5 give 1 s.
        _waitTime *= _waitTimeMultiply;
    }

    protected override void ApplyIndividualDifficultyScales()
    {
        // Cuts the wait by a percentage, e.g. 2 s with a cooldown scale of 5 and enemy level 2
        // gives 2 - 0.2 = 1.8 s; with no stage controller it is unchanged.
        _waitTime -= abstractStageController == null ? 0 : _waitTime / 100 * abstractStageController.difficultyStats.AttackCooldownScale * abstractStageController.EnemyLevel;
    }
    #endregion

    #region Gizmos
    private void OnDrawGizmos()
    {
        // Long rays are drawn 0.5 units higher so they do not hide the short rays, which use the
        // same origins.
        Vector3 raysHeigt = new Vector3(0, .5f, 0);

        DrawRaycastGizmo((Vector2)(transform.position - (Vector3)_wallRaysOffset  + raysHeigt), Vector2.left, _wallRayLengthLong, Color.cyan);
        DrawRaycastGizmo((Vector2)(transform.position + (Vector3)_wallRaysOffset  + raysHeigt), Vector2.right, _wallRayLengthLong, Color.cyan);

        DrawRaycastGizmo((Vector2)(transform.position - (Vector3)_wallRaysOffset), Vector2.left, _wallRayLengthShort, Color.yellow);
        DrawRaycastGizmo((Vector2)(transform.position + (Vector3)_wallRaysOffset ), Vector2.right, _wallRayLengthShort, Color.yellow);

        if (SlimeType == SLIME_TYPE.Big)
            DrawRaycastGizmo(transform.position, Vector3.down, _findPlayerDownRayLength, Color.yellow);
    }

    private void DrawRaycastGizmo(Vector2 origin, Vector2 direction, float length, Color color)
    {
        Gizmos.color = color;
        Gizmos.DrawRay(origin, direction * length);
    }
    #endregion
}
