/*
 * Runs an eye that hangs on a rope and moves in a timed cycle: it drops with a bounce tween, stays
 * down, climbs back, idles on a small circular path, then drops again. Each stage hands off to the
 * next through tween OnComplete or Invoke. While falling, Update watches for the first bounce,
 * fires one volley of projectiles and links each projectile back to this enemy. A projectile that
 * hits the player calls StickPlayerToGround, which freezes the player's movement for a short time.
 * The collider is on only from the start of the fall until the eye is back up, so the enemy can
 * only be hit in that window.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class RopeEnemy : Enemy
{
    [SerializeField] Rigidbody2D _eyeRB;
    [SerializeField] List<Vector2> _shootingDirections = new List<Vector2>();
    [SerializeField] GameObject _projectilePrefab;
    [SerializeField] private Transform _projectileHolder;
    [SerializeField] float _waitTillStart = 2f;
    [SerializeField] Animator _animator;

    public float fallHeight = 2.0f;
    [SerializeField] float _fallDuration = 0.5f;
    [SerializeField] float _moveUpDuration = 1.0f;
    [SerializeField] float _stayDownDuration = 2.0f;
    [SerializeField] float _stayUpDuration = 2.5f;
    [SerializeField] float _stunPlayerDuration = 0.5f;

    [SerializeField] float _waitTillIdleMovement = 1f;
    [SerializeField] float _idleMovingSpeed = 3f;
    [SerializeField] Vector2 _idleMovingRange;

    [SerializeField] MonsterHealth health;

    private State EnemyState;
    private Collider2D _collider;

    private Tween _moveUpTween;
    private Tween _fallDownTween;

    private Coroutine _rhythm;
    /// <summary>
    /// This is the world Y target of the fall. With the eye starting at y 5 and fallHeight 2, the
    /// target is 3.
    /// </summary>
    private float _yDestination;
    private float _initPosY;
    /// <summary>
    /// Holds the eye's local Y from the previous frame. Update compares against it to tell which
    /// way the eye is moving during the bounce.
    /// </summary>
    private float _tmpLocalPosY;

    /// <summary>
    /// This is true while the eye is moving up during a bounce.
    /// </summary>
    private bool _bounceImpact;
    /// <summary>
    /// Limits each fall to a single volley, even though the OutBounce ease bounces several times.
    /// </summary>
    private bool _shotsFired;

    private float _idleTimer;
    private bool _playIdle;

    [Header("Sound")]
    [SerializeField] private FMODRopeEnemySoundController _soundController;

    private enum State
    {
        Up,
        Down,
        MoveUp,
        FallDown
    }

    private void Awake()
    {
        _collider = GetComponentInChildren<Collider2D>();
        _initPosY = _eyeRB.position.y;
        _tmpLocalPosY = _eyeRB.transform.localPosition.y;
        _yDestination = _initPosY - fallHeight;
    }

    void Start()
    {
        Init();
        MakeViolable(false);
        // The first idle loop and the first drop are set on their own timers, so the drop can
        // start while the idle path is still playing.
        Invoke("StartIdleMovement", _waitTillIdleMovement);
        Invoke("FallDown", _waitTillStart);
    }

    private void OnDestroy()
    {
        // An Invoke does not run once its object is destroyed, so this puts the player's speed and
        // jump back if the enemy dies during a stick.
        UnstickPlayer();
    }

    private void Update()
    {
        switch (EnemyState)
        {
            case State.Up:
                if (_playIdle)
                {
                    _idleTimer += Time.deltaTime;
                    IdleMovement(_idleTimer * _idleMovingSpeed);
                }
                break;
            
            case State.FallDown:
                // The eye's local Y going up during the fall means the first bounce off the
                // bottom, and that triggers the volley.
                if (!_bounceImpact && _tmpLocalPosY < _eyeRB.transform.localPosition.y)
                {
                    if (!_shotsFired)
                    {
                        Shoot();
                        _animator.SetTrigger("BounceImpact");
                        _shotsFired = true;
                    }
                    _bounceImpact = true;
                }
                else if (_bounceImpact && _tmpLocalPosY > _eyeRB.transform.localPosition.y)
                {
                    _bounceImpact = false;
                }
                _tmpLocalPosY = _eyeRB.transform.localPosition.y;
                break;
        }
    }

    private void FallDown()
    {
        _soundController.PlayFallSound();

        EnemyState = State.FallDown;

        // Clearing the local offset takes away the position the idle path left behind before the
        // drop begins.
        _eyeRB.transform.localPosition = Vector3.zero;
        _tmpLocalPosY = _eyeRB.transform.localPosition.y;
        _bounceImpact = false;
        _shotsFired = false;
        MakeViolable();

        _fallDownTween = _eyeRB.DOMoveY(_yDestination, _fallDuration)
            .SetEase(Ease.OutBounce)
            .OnComplete(StayDown);
    }

    private void MoveUp()
    {
        // Up to this point the eye is still hittable. The collider is only turned off once StayUp
        // runs.
        _soundController.PlayClimpSound();

        EnemyState = State.MoveUp;
        _moveUpTween = _eyeRB.DOMoveY(_initPosY, _moveUpDuration)
            .SetEase(Ease.Linear)
            .OnComplete(StayUp);
    }

    private void StayUp()
    {
        _soundController.StopClimbSound();

        EnemyState = State.Up;
        Invoke("StartIdleMovement", _waitTillIdleMovement);
        MakeViolable(false);
        Invoke("FallDown", _stayUpDuration);
    }

    private void StayDown()
    {
        EnemyState = State.Down;
        float waitTime = _stayDownDuration;
        Invoke("MoveUp", waitTime);
    }

    private void Shoot()
    {
        _soundController.PlayBounceSound();
        for (int i = 0; i < _shootingDirections.Count; i++)
        {
            Vector2 pos = _eyeRB.position;
            // Each projectile spawns 0.2 units out from the eye's centre along its direction.
            pos += _shootingDirections[i].normalized * 0.2f;
            var projectile = Instantiate(_projectilePrefab, pos, _eyeRB.transform.rotation, _projectileHolder);
            projectile.transform.right = _shootingDirections[i];
            var projectileClass = projectile.GetComponent<Projectile>();
            projectileClass.FlipXSprite(true);
            projectileClass.Fire();
            // Sets the back-reference that RopeEnemyProjectile uses to report a hit.
            projectile.GetComponent<RopeEnemyProjectile>().ropeEnemy = this;
        }
    }

    private void MakeViolable(bool isViolable = true)
    {
        _collider.enabled = isViolable;
    }

    private void StartIdleMovement()
    {
        _soundController.PlayMovementSound();

        _idleTimer = 0;
        _playIdle = true;
    }

    private void IdleMovement(float x)
    {
        // One idle loop ends when the angle passes 2π. With _idleMovingSpeed 3 that is about 2.09
        // s.
        if (x > Mathf.PI * 2)
        {
            _playIdle = false;
            return;
        }

        // The Vector3 becomes a Vector2, so the scaling is component-wise: the offset is (sin x ·
        // range.x, cos x · range.y), and it starts and ends at (0, range.y).
        _eyeRB.transform.localPosition = new Vector3(Mathf.Sin(x), Mathf.Cos(x), 0) * _idleMovingRange;
    }

    public void StickPlayerToGround()
    {
        PlayerBehaviour.Instance.MaxSpeed = 0f;
        PlayerBehaviour.Instance.JumpPower = 0f;
        Effector.Instance.Slow(true);
        float waitTime = _stunPlayerDuration;
        Effector.Instance.StickToGround(waitTime);
        // A new hit during a stick calls this again and sets up another UnstickPlayer, and the
        // first one to run restores the values from ControlSettings.
        Invoke("UnstickPlayer", waitTime);
    }

    private void UnstickPlayer()
    {
        PlayerBehaviour.Instance.MaxSpeed = PlayerBehaviour.Instance.ControlSettings.MaxSpeed;
        PlayerBehaviour.Instance.JumpPower = PlayerBehaviour.Instance.ControlSettings.JumpPower;
        Effector.Instance.Slow(false);
    }

    protected override void StunStart()
    {
        switch (EnemyState)
        {
            case State.MoveUp:
                _moveUpTween.TogglePause();
                break;
            case State.Down:
                // In Up no case matches, so the pending FallDown and idle Invokes keep running
                // through a stun.
                CancelInvoke("MoveUp");
                break;
            case State.FallDown:
                _fallDownTween.TogglePause();
                break;
        }
    }

    protected override void StunEnd()
    {
        switch (EnemyState)
        {
            case State.MoveUp:
                _moveUpTween.TogglePause();
                break;
            case State.Down:
                float waitTime = _stayDownDuration;
                // After a stun the down time starts over at the full _stayDownDuration, not the
                // time that was left.
                Invoke("MoveUp", waitTime);
                break;
            case State.FallDown:
                _fallDownTween.Play();
                break;
        }
    }

    protected override void RageModeStart()
    {
        // With the defaults, the player stick goes from 0.5 s to 1 s and the down time from 2 s to
        // 1 s.
        _stunPlayerDuration *= 2f;
        _stayDownDuration *= 0.5f;
    }

    private void Death()
    {
        // Destroying the parent also removes the rope and the other objects under it.
        Destroy(transform.parent.gameObject);
    }

    private void OnDisable()
    {
        health.OnDeath -= Death;
    }

    private void OnEnable()
    {
        health.OnDeath += Death;
    }

    private void OnDrawGizmos()
    {
        foreach (Vector2 direction in _shootingDirections)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawRay(transform.position, direction * 2);
        }
    }

    protected override void ApplyIndividualDifficultyScales()
    {
    }
}
