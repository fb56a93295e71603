/*
 * Drives a four-shell boss through a flight-in intro, a dash phase and a rotating phase, then a
 * timed death. After arrival, phase one repeatedly dashes toward the player until a wall trigger
 * stops each dash, and opens its shells after a set number of dashes. NextPhase switches to phase
 * two, where the shells are pushed to the walls and orbit the boss while the core hops between set
 * points. Timing is chained through Invoke, InvokeRepeating, coroutines and DOTween callbacks, and
 * shared flags such as _rotationMode, _shellsOpen, _moveToPlayer and _isDead gate what Update,
 * FixedUpdate and those callbacks do. BossArrived must run before the shells first open, since it
 * records the rest pose they return to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Boss;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;

public class NutBoss : Enemy
{
    [SerializeField] private Transform[] _shells;
    [SerializeField] private Collider2D[] _shellDMGColliders;
    [SerializeField] private Transform _shellsParent;
    [SerializeField] private Transform _core;
    [SerializeField] private Transform _eye;
    private Transform _coreSpriteHolder;
    [SerializeField] private ParticleSystem _chargeParticles;
    [SerializeField] private ParticleSystem _deathParticles;
    [SerializeField] private Animator _coreAnimator;
    [SerializeField] private Animator[] _shellAnimator;
    [SerializeField] private ParticleSystem[] _shellParticles;
    [SerializeField] private Renderer[] _allRenderers;
    /// <summary>
    /// Filled in Awake from _shells in order. Its fixed length of four matches the 0..3 loops used
    /// for shells throughout, so _shells, _shellAnimator and _shellConnectors are expected to hold
    /// four entries each.
    /// </summary>
    private NutBossShells[] _shellsScripts = new NutBossShells[4];
    
    [SerializeField] private Transform[] _coreConnectorPivots;
    [SerializeField] private Transform[] _shellConnectors;
    [SerializeField] private GameObject _midConnectionsHolder;

    [SerializeField] private Transform _rayController;
    [SerializeField] private float _rayLength = 12f;
    [SerializeField] private Transform _deathRemainsCorePool;
    [SerializeField] private Transform _deathRemainsShellPool;
    [SerializeField] private LayerMask _levelElementsLayer;
    [SerializeField] private Transform[] _deathRemainsCore;
    [SerializeField] private Transform[] _deathRemainsShell;
    private int _deathRemainsCoreCount;
    private int _deathRemainsShellCount;
    /// <summary>
    /// Shell positions and Euler angles captured in BossArrived. CloseShells tweens each shell back
    /// to these.
    /// </summary>
    private Vector3[] _initShellPos = new Vector3[4];
    private Vector3[] _initShellRot = new Vector3[4];

    private Rigidbody2D _rb;
    private Rigidbody2D _rayControllerRB;

    [Header("PhaseOne")] [SerializeField] 
    private bool _skipIntro;
    [SerializeField] private bool _skipPhaseOne;
    [SerializeField] private Vector3 _initPos;
    [SerializeField] private float _introDuration = 5f;
    [SerializeField] private float _waitTillP1Start = 3f;
    [SerializeField] private int _attacksTillOpen = 4;
    [SerializeField] private float _moveBackDuration = 1f;
    [SerializeField] private float _moveToPlayerDuration = 1f;
    [SerializeField] private float _waitAtWallsDuration = 2f;
    [SerializeField] private float _waitTillNextDash = 1.5f;
    /// <summary>
    /// Interval of the PhaseOne repeat: one dash charge, the dash, the wait at the wall, the return
    /// and the pause. With the defaults, 0.5 + 1 + 2 + 1 + 1.5 gives 6 seconds per dash.
    /// </summary>
    private float _P1DashCycleDuration;
    [SerializeField] private float _shellOpenedDuration = 1f;
    private Collider2D _checkIfCrashCollider;
    private Coroutine _phaseOneShellOpen;
    
    [Header("PhaseTwo")]
    [SerializeField] private float _waitTillP2Start = 5f;
    [SerializeField] private Transform[] _coreRandomPositions;
    [SerializeField] private float _coreMoveDuration = 0.5f;
    [SerializeField] private float _coreBetweenMoveDuration = 1f;
    [SerializeField] private Sprite _smallEyeSprite;
    [SerializeField] private float _rotationDuration = 10f;
    [SerializeField] private float _accelerationDuration = 1.5f;
    [SerializeField] private float _rotationSpeed = 30f;
    [SerializeField] private bool _rotateClockwise;
    [SerializeField] private float _shellAlignDuration = 0.15f;
    [SerializeField] private bool _closeAgain;
    [SerializeField] private float _waitTillNextP2 = 3f;
    [SerializeField] private bool _changeRotDirOnReopen;
    /// <summary>
    /// Z angle in degrees applied to _rayController during phase two. Update advances it and keeps
    /// it within (-360, 360) with the remainder operator.
    /// </summary>
    private float _rotation;
    private float _initRotation;
    /// <summary>
    /// A 0..1 factor that ramps the rotation speed up over _accelerationDuration after each start.
    /// </summary>
    private float _rotationSpeedAccelerator;
    private float _rotationTimer;
    private float _prevAngle;
    /// <summary>
    /// +1 for counterclockwise and -1 when _rotateClockwise is set; assigned in ActivateRotation.
    /// </summary>
    private int _rotationDirection;
    private bool _rotationMode;
    private bool _endRotation;
    private Vector2 _coreInitLocalPos;
    /// <summary>
    /// One closing tween per shell, kept so Death can kill any that are still running.
    /// </summary>
    private DG.Tweening.Tween[] _closeShells = new DG.Tweening.Tween[4];

    [Header("General")]
    [SerializeField] private float _coreLookAtPlayerDelay = 1f;
    [SerializeField] private float _openChargeDuration = 0.5f;
    [SerializeField] private float _dashChargeDuration = 0.5f;
    [SerializeField] private float _shellOpeningDuration = 0.3f;
    [SerializeField] private float _shellClosingDuration = 3f;

    private Transform _player;
    private Vector2 _playerDirection;
    private int _attackCounter;

    private bool _moveToPlayer;

    private bool _idle;
    private bool _isDead;
    private bool _isPhaseTwo;
    private bool _shellsOpen;
    /// <summary>
    /// Set only when a stun interrupts phase-two rotation, so StunEnd knows to resume it.
    /// </summary>
    private bool _secondPhaseStun;

    [Header("RageMode")]
    [SerializeField] private float _shellClosingDurationMultiplier = .8f;
    [SerializeField] private float _p1WaitTillNextDashMultiplier = .7f;
    [SerializeField] private float _p2WaitTillNextMultiplier = .7f;
    
    [Header("Sound")]
    [SerializeField] private FMODNutBossSoundController _soundController;


    /// <summary>
    /// _movingTowardsPlayer is killed on wall impact and on phase change. _openShellsCharge is
    /// checked in NextPhase and Death so the shell parent's angle can be reset.
    /// </summary>
    private DG.Tweening.Tween _movingTowardsPlayer;
    private DG.Tweening.Tween _coreLookAtPlayer;
    private DG.Tweening.Tween _openShells;
    private DG.Tweening.Tween _openShellsCharge;

    #region start

    private void Awake()
    {
        var idx = 0;
        foreach (var shellTransform in _shells)
        {
            _shellsScripts[idx] = shellTransform.GetComponent<NutBossShells>();
            idx++;
        }
        // The core's rest offset, restored when phase-two rotation ends.
        _coreInitLocalPos = _core.localPosition;
        // Takes the core's second child, so the core needs at least two children.
        _coreSpriteHolder = _core.GetChild(1);
        _rb = GetComponent<Rigidbody2D>();
        _rayControllerRB = _rayController.GetComponent<Rigidbody2D>();
        _checkIfCrashCollider = GetComponent<Collider2D>();
 
        // Each pool's children are cached as death remains. The pools are then hidden until
        // DestroyBoss places and shows them.
        _deathRemainsCoreCount = _deathRemainsCorePool.transform.childCount;
        _deathRemainsCore = new Transform[_deathRemainsCoreCount];
        for (int i = 0; i < _deathRemainsCoreCount; i++)
        {
            _deathRemainsCore[i] = _deathRemainsCorePool.GetChild(i);
        }

        _deathRemainsShellCount = _deathRemainsShellPool.transform.childCount;
        _deathRemainsShell = new Transform[_deathRemainsShellCount];
        for (int i = 0; i < _deathRemainsShellCount; i++)
        {
            _deathRemainsShell[i] = _deathRemainsShellPool.GetChild(i);
        }

        _deathRemainsCorePool.gameObject.SetActive(false);
        _deathRemainsShellPool.gameObject.SetActive(false);
        
        //PhaseOneStart
        _P1DashCycleDuration = _dashChargeDuration + _moveToPlayerDuration + _waitAtWallsDuration + _moveBackDuration + _waitTillNextDash;
    }

    private void Start()
    {
        // PlayerBehaviour.Instance must exist by Start. The cached transform feeds the dash aim
        // and the eye.
        _player = PlayerBehaviour.Instance.transform;
        Init();
        
        
        // Either flies in from the scene position after a three-second delay, or snaps to _initPos
        // and starts at once.
        if (!_skipIntro)
        {
            Invoke(nameof(Introduction), 3f);
        }
        else
        {
            transform.position = _initPos;
            BossArrived();
        }
    }

    private void FixedUpdate()
    {
        if (_rotationMode)
        {
            // Skips the tick while the angle is exactly zero or the speed factor is still zero.
            if(_rotation == 0f || _rotationSpeedAccelerator == 0f) return;
            // Rotates the ray rig through its Rigidbody2D, then re-casts the four axis rays. Each
            // shell is moved onto the wall point along its rotated axis and turned to match the
            // wall normal.
            _rayControllerRB.MoveRotation(_rotation);
            Vector3 contactPointOUT, normalOUT;
            for (int i = 0; i < 4; i++)
            {
                GetWallElement(i, out contactPointOUT, out normalOUT);
                _shells[i].GetComponent<Rigidbody2D>().MovePosition(contactPointOUT);
                AlignRotationWithNormal(normalOUT, _shells[i], _shellAlignDuration);
            }
        }
    }

    private void Update()
    {
        // Runs every frame in both phases, so the connector pivots follow the core and shells
        // wherever tweens or physics have moved them.
        UpdateCoreConnectors();
        
        //Rotationmechanic for second phase
        if (_rotationMode)
        {
            // Degrees per second equal _rotationSpeed * ramp * direction. With a speed of 30 and a
            // full ramp, one turn takes 12 seconds.
            _rotation += Time.deltaTime * _rotationSpeed * _rotationSpeedAccelerator * _rotationDirection;
            _rotation %= 360f;
            
            _rotationTimer += Time.deltaTime;
            // Lerp clamps its factor, so the ramp reaches 1 after _accelerationDuration and stays
            // there. For example, 0.75 s into a 1.5 s ramp gives 0.5.
            _rotationSpeedAccelerator = Mathf.Lerp(0f, 1f, _rotationTimer / _accelerationDuration);

            if (_endRotation)
            {
                // Clockwise rotation runs negative, so the stop target is the start angle minus
                // 360; start 0 clockwise stops between -363 and -357. The window is tested only
                // once _endRotation is set, so the rig keeps turning until its next pass near the
                // target.
                var endRot = _rotateClockwise ? _initRotation - 360f : _initRotation;
                if (_rotation < endRot + 3f && _rotation > endRot - 3f)
                {
                    // Ending the rotation stops the scrape sounds and freezes the rig at its start
                    // angle, optionally flipping direction for the next round. It also stops the
                    // core hops, returns the core, closes the shells and schedules the next
                    // PhaseTwo after closing time plus _waitTillNextP2.
                    _soundController.StopShellScrapeSounds();
                    _endRotation = false;
                    _rotationMode = false;
                    _rotation = _initRotation;
                    if (_changeRotDirOnReopen)
                    {
                        _rotateClockwise = !_rotateClockwise;
                    }
                    CancelInvoke("MoveCore");
                    _core.DOLocalMove(_coreInitLocalPos, .5f);
                    CloseShells();
                    StartCoroutine("PhaseTwo", _shellClosingDuration + _waitTillNextP2);
                }
            }
        }
    }

    #endregion

    #region Boss Behaviour

    private void Introduction()
    {
        _soundController.PlayIntroductionSound();
        // Tweens the body to _initPos; BossArrived runs on completion.
        _rb.DOMove(_initPos, _introDuration).OnComplete(BossArrived);
    }

    private void BossArrived()
    {
        _soundController.StopIntroductionSound();
        // Records the rotation rig's start angle and each shell's rest pose. Both the rotation end
        // check and CloseShells depend on these values.
        _initRotation = _rayController.rotation.eulerAngles.z;
        _rotation = _initRotation;
        for (int i = 0; i < 4; i++)
        {
            _initShellPos[i] = _shells[i].position;
            _initShellRot[i] = _shells[i].rotation.eulerAngles;
        }

        for (int i = 0; i < _allRenderers.Length; i++)
        {
            // Moves every listed renderer to the Enemy sorting layer once the boss has arrived.
            _allRenderers[i].sortingLayerName = "Enemy";
        }
        PlayShellIdles(true);
        if (!_skipPhaseOne)
        {
            // The first dash comes after _waitTillP1Start, then one PhaseOne tick follows every
            // dash cycle.
            InvokeRepeating(nameof(PhaseOne), _waitTillP1Start, _P1DashCycleDuration);
        }
        else
        {
            NextPhase();
        }
        // The eye re-aims every 0.1 s until Death cancels all invokes.
        InvokeRepeating(nameof(EyeLookAtPlayer), 0f, .10f);
        UpdateCoreConnectors();
    }
    
    private void PhaseOne()
    {
        // Each tick starts one dash until _attacksTillOpen is reached; the next tick stops the
        // repeat and opens the shells instead. With 4 dashes and a 6 s cycle, the shells open on
        // the fifth tick, 24 s after the first dash.
        if (_attackCounter < _attacksTillOpen)
        {
            StartCoroutine(nameof(MoveToPlayer));
            _attackCounter += 1;
        }
        else if (!_shellsOpen)
        {
            CancelInvoke(nameof(PhaseOne));
            _phaseOneShellOpen = StartCoroutine(nameof(PhaseOneShellOpen));
        }
    }

    private IEnumerator PhaseOneShellOpen()
    {
        // Runs a charge spin, a 0.2 s margin, the opening, a hold while open, then the closing.
        // CloseShells resets _attackCounter so the dash count starts again.
        PlayShellIdles(false);
        OpenShellsCharge(_openChargeDuration);
        yield return new WaitForSeconds(_openChargeDuration + 0.2f);
        OpenShells();
        yield return new WaitForSeconds(_shellOpeningDuration + _shellOpenedDuration);
        CloseShells();
        
        // The cycle is rebuilt with the longer of the dash and open charge times, so a rage-mode
        // _waitTillNextDash takes effect here. The restart waits for the shells to finish closing
        // plus one second.
        var shellAttackDuration = _dashChargeDuration > _openChargeDuration ? _dashChargeDuration : _openChargeDuration;
        _P1DashCycleDuration = shellAttackDuration + _moveToPlayerDuration + _waitAtWallsDuration + _moveBackDuration + _waitTillNextDash;
        InvokeRepeating(nameof(PhaseOne), _shellClosingDuration + 1f, _P1DashCycleDuration);
    }
    private IEnumerator MoveToPlayer()
    {
        // The charge plays particles and sound and shakes the shells and core for
        // _dashChargeDuration.
        _chargeParticles.Play();
        _soundController.PlayAttackChargeFullSound();
        PlayShellIdles(false);
        
        WiggleShells(_dashChargeDuration);
        WiggleCore(_dashChargeDuration);
        
        yield return new WaitForSeconds(_dashChargeDuration + 0.1f);
        
        // After the charge, aims from the boss toward the player's current position and dashes to
        // the first level element hit within _rayLength. The crash collider is enabled for the
        // dash so OnTriggerEnter2D can end it.
        Vector2 playerDirection = _player.position - transform.position;
        RaycastHit2D hit = Physics2D.Raycast(transform.position, playerDirection, _rayLength, _levelElementsLayer);
        _checkIfCrashCollider.enabled = true;
        _movingTowardsPlayer = _rb.DOMove(hit.point, _moveToPlayerDuration).SetEase(Ease.InSine);

        // Set after the tween starts; the trigger reacts only while it is true.
        _moveToPlayer = true;
    }
    
    private void OnTriggerEnter2D(Collider2D collision)
    {
        // On hitting a level element mid-dash, stops velocity and the dash tween, shakes the
        // camera and shells, and disables the crash collider. The boss returns after
        // _waitAtWallsDuration.
        if (_moveToPlayer && collision.CompareTag("LevelElements"))
        {
            _soundController.PlayShellImpactFullSound();
            _moveToPlayer = false;
            _rb.velocity = Vector3.zero;
            _movingTowardsPlayer.Kill();
            
            Effector.Instance.CamShake(.15f, 6f, 6f);
            WiggleShells(_dashChargeDuration);
            
            Invoke(nameof(MoveBack), _waitAtWallsDuration);
            _checkIfCrashCollider.enabled = false;
        }
    }

    private void MoveBack()
    {
        _soundController.PlayAttackFullRetreatSound();
        // Shell idles resume only when the return tween completes.
        _rb.DOMove(_initPos, _moveBackDuration).OnComplete(() =>
        {
            PlayShellIdles(true);
        });
    }

    public void NextPhase()
    {
        // Guarded so only the first call switches phase.
        if (_isPhaseTwo) return;
        _isPhaseTwo = true;
        CancelInvoke(nameof(PhaseOne));

        // A charge spin cut short would leave the shell parent turned, so it is reset to zero.
        if (_openShellsCharge != null && _openShellsCharge.IsPlaying())
        {
            _openShellsCharge.Kill();
            _shellsParent.eulerAngles = Vector3.zero;
        }

        if (_movingTowardsPlayer != null && _movingTowardsPlayer.IsPlaying())
        {
            _movingTowardsPlayer.Kill();
        }

        if (_phaseOneShellOpen != null)
        {
            StopCoroutine(_phaseOneShellOpen);
        }

        // During a dash, the boss first returns and phase two waits that much longer. If the
        // shells are open, they close and the wait grows by the closing time. For example, the
        // default 5 s plus a 1 s return gives 6 s.
        if (_moveToPlayer)
        {
            MoveBack();
            _waitTillP2Start += _moveBackDuration;
        }
        else if (_shellsOpen)
        {
            if (_openShells != null)
            {
                _openShells.Kill();
            }

            CloseShells();
            _waitTillP2Start += _shellClosingDuration;
        }

        // Switches the eye sprite and disables the dash collider for the rest of the fight.
        _eye.GetComponent<SpriteRenderer>().sprite = _smallEyeSprite;
        _checkIfCrashCollider.enabled = false;
        // Started by name so StartCoroutine can pass the wait time as its argument.
        StartCoroutine(nameof(PhaseTwo), _waitTillP2Start);
    }

    private IEnumerator PhaseTwo(float waitTime)
    {
        // Each round waits, spins the shells for the charge, and opens them toward the walls.
        // Rotation starts once they land, and the core hops every _coreMoveDuration +
        // _coreBetweenMoveDuration seconds beginning after 1 s.
        yield return new WaitForSeconds(waitTime);
        PlayShellIdles(false);
        OpenShellsCharge(_openChargeDuration);
        yield return new WaitForSeconds(_openChargeDuration + 0.25f);
        OpenShells();
        StartCoroutine(nameof(ActivateRotation));
        InvokeRepeating(nameof(MoveCore), 1f, _coreMoveDuration + _coreBetweenMoveDuration);
    }
    

    private IEnumerator ActivateRotation()
    {
        // Waits for the opening tweens to finish before turning on rotation, so FixedUpdate takes
        // over the shells once they reach the walls.
        yield return new WaitForSeconds(_shellOpeningDuration);
        PlayShellParticles(true);
        _rotationMode = true;
        _rotationTimer = 0f;
        // Resets the speed ramp and sets the sign used by Update.
        _rotationDirection = _rotateClockwise ? -1 : 1;
        _soundController.PlayShellScrapeSounds();
        // When _closeAgain is false, the rotation never ends on its own and no further round is
        // scheduled.
        if (_closeAgain)
        {
            yield return new WaitForSeconds(_rotationDuration);
            _endRotation = true;
        }
    }

    private void MoveCore()
    {
        // The int overload of Random.Range excludes the upper bound, so any listed point can be
        // picked, including the current one again.
        int posIndex = UnityEngine.Random.Range(0, _coreRandomPositions.Length);
        _soundController.PlayConnectorStretchSounds();
        _core.DOMove(_coreRandomPositions[posIndex].position, _coreMoveDuration);
    }
    
    private void WiggleShells(float duration)
    {
        for (int i = 0; i < 4; i++)
        {
            var index = i;
            // index copies i for the closure. After shaking, each shell snaps to the boss root's x
            // and y with z set to zero.
            _shells[i].DOShakePosition(duration, Vector3.one * .05f, 30, 90, false, false).SetEase(Ease.OutQuad)
                .OnComplete(() =>
                {
                    _shells[index].position = new Vector3(transform.position.x, transform.position.y, 0f);
                });
        }
    }

    private void WiggleCore(float duration)
    {
        _core.DOShakePosition(duration, Vector3.one * .05f, 30, 90, false, false).SetEase(Ease.OutQuad)
            .OnComplete(() =>
            {
                // Only z is reset after the shake; x and y stay where the shake left them.
                _core.position = new Vector3(_core.position.x, _core.position.y, 0f);
            });
    }

    private void OpenShells()
    {
        _soundController.PlayConnectorStretchSounds();
        
        for (int i = 0; i < 4; i++)
        {
            var shell_transform = _shells[i];
            var shell_animator = _shellAnimator[i];
            
            Rigidbody2D shell_rb = shell_transform.GetComponent<Rigidbody2D>();
            Vector3 contactPointOUT, normalOUT;
            // Each shell casts along its own axis of the rotation rig and tweens to the hit point.
            // On arrival it snaps to the wall normal and plays its crash animation, unless the
            // boss has died.
            GetWallElement(i, out contactPointOUT, out normalOUT);
            _soundController.PlaySoloAttackShootSound(shell_transform.gameObject);
            // _openShells ends up holding the tween of the last shell in the loop.
            _openShells = shell_rb.DOMove(contactPointOUT, _shellOpeningDuration).SetEase(Ease.OutSine).OnComplete(() =>
            {
                if (_isDead) return;
                _soundController.StopConnectorStretchSounds();
                AlignRotationWithNormal(normalOUT, shell_transform, 0f);
                shell_animator.SetTrigger("ExtendCrash");
            });
            _shellAnimator[i].SetTrigger("Extend");
        }

        // Set immediately, before the tweens finish; PhaseOne and NextPhase read it.
        _shellsOpen = true;
    }

    private void OpenShellsCharge(float duration)
    {
        // A quarter-turn of the shell parent; on completion the parent snaps back to a zero angle.
        var angle = new Vector3(0f, 0f, -90f);
        _soundController.PlaySoloAttackRotateSound();
        _openShellsCharge = _shellsParent.DORotate(angle, duration).SetEase(Ease.InOutSine).OnComplete(() =>
        {
            _shellsParent.eulerAngles = Vector3.zero;
        } );
    }

    private void CloseShells()
    {
        _soundController.PlaySoloAttackRetreatSounds();
        for (int i = 0; i < 4; i++)
        {
            Rigidbody2D shell_rb = _shells[i].GetComponent<Rigidbody2D>();
            var shell_animator = _shellAnimator[i];
            var index = i;
            // Each shell tweens back to its recorded rest position. Only shell 0's completion
            // restarts the idles, so they restart once per closing.
            _closeShells[i] = shell_rb.DOMove(_initShellPos[i], _shellClosingDuration).SetEase(Ease.OutSine).OnComplete(() =>
            {
                if (_isDead) return;
                _soundController.StopSoloAttackRetreatSounds();
                shell_animator.SetTrigger("MergeBack");
                if (index == 0) PlayShellIdles(true);
            });
            PlayShellParticles(false);
        }
        
        for (int i = 0; i < 4; i++)
        {
            // Rotations return to their rest angles over the same duration.
            _shells[i].DORotate(_initShellRot[i], _shellClosingDuration);
        }

        _shellsOpen = false;
        // Resetting the counter gives phase one a full set of dashes before the next opening.
        _attackCounter = 0;
    }

    private RaycastHit2D GetWallElement(int shellIndex, out Vector3 hitPoint, out Vector3 normal)
    {
        var dir = new Vector3();
        // Shell indices map to the rig's axes: 0 up, 1 right, 2 down, 3 left, all turning with
        // _rayController. Each ray starts at the boss root and sees only _levelElementsLayer
        // within _rayLength.
        switch (shellIndex)
        {
            case 0:
                dir = _rayController.up;
                break;
            case 1:
                dir = _rayController.right;
                break;
            case 2:
                dir = -_rayController.up;
                break;
            case 3:
                dir = -_rayController.right;
                break;
        }
        
        RaycastHit2D hit = Physics2D.Raycast(transform.position, dir, _rayLength, _levelElementsLayer);
        hitPoint = hit.point;
        normal = hit.normal;
        return hit;
    }

    private void EyeLookAtPlayer()
    {
        if (_player != null)
        {
            // Offsets the eye 0.17 units from the core's center toward the player, eased over
            // _coreLookAtPlayerDelay. The tween is kept so Death can kill it.
            var distance = _player.transform.position - _core.position; 
            Vector2 playerDirection = distance.normalized * 0.17f;
            _coreLookAtPlayer = _eye.DOLocalMove(playerDirection, _coreLookAtPlayerDelay);
            
        }
    }

    private void AlignRotationWithNormal(Vector3 normal, Transform shell_transform, float rotationDuration)
    {
        // Converts the normal to a z angle with x and y swapped in Atan2 and the sign flipped,
        // then turns it 180 degrees. For example, normal (0, 1) gives -180, and normal (1, 0)
        // gives -270, the same facing as 90.
        var angle = Mathf.Atan2(normal.x, normal.y) * Mathf.Rad2Deg;
        angle *= -1;
        angle -= 180;

        if (angle == _prevAngle) return;
        
        var q = Quaternion.AngleAxis(angle, Vector3.forward);
        shell_transform.DORotateQuaternion(q, rotationDuration);
    }

    private void PlayShellIdles(bool play)
    {
        foreach (var shell in _shellsScripts)
        {
            shell.PlayIdle(play);
        }
    }

    /// <summary>
    /// Both branches stop scanning at the first system already in the requested state.
    /// </summary>
    private void PlayShellParticles(bool play)
    {
        if (play)
        {
            foreach (var shellPart in _shellParticles)
            {
                if (shellPart.isPlaying) return;
                shellPart.Play();
            }
        }
        else
        {
            foreach (var shellPart in _shellParticles)
            {
                if (!shellPart.isPlaying) return;
                shellPart.Stop();
            }
        }
    }

    private void UpdateCoreConnectors()
    {
        // Points each connector pivot's up axis from the core toward its shell connector; only the
        // direction is set.
        for (int i = 0; i < 4; i++)
        {
            Vector2 shellPos = _shellConnectors[i].position;
            Vector2 corePos = _core.position;
            Vector2 direction = shellPos - corePos;
            _coreConnectorPivots[i].up = direction;
        }
    }
    #endregion

    #region Death
    public void Death()
    {
        // _isDead is set first so pending open and close tween callbacks return early.
        _isDead = true;
        // Stops every invoke and coroutine on this object: phase ticks, eye tracking, core hops
        // and queued phase-two rounds.
        CancelInvoke();
        StopAllCoroutines();
        PlayShellParticles(false);
        _secondPhaseStun = false;
        _soundController.StopAllSounds();
        //Shutdown rotation
        _core.GetComponent<Collider2D>().enabled = false;
        _stressVeignObject.SetActive(false);
        _rotationMode = false;
        
        // Shells stop dealing damage and their idles are killed. Closing tweens still running are
        // killed so the shells stay where they died.
        foreach (var coll in _shellDMGColliders)
        {
            coll.enabled = false;
        }

        foreach (var shell in _shellsScripts)
        {
            shell.KillIdle();
        }
        
        foreach (var closeShell in _closeShells)
        {
            if (closeShell != null && closeShell.IsPlaying())
            {
                closeShell.Kill();
            }
        }
        
        if (_openShellsCharge != null && _openShellsCharge.IsPlaying())
        {
            _openShellsCharge.Kill();
            _shellsParent.eulerAngles = Vector3.zero;
        }
        
        if(_coreLookAtPlayer != null) _coreLookAtPlayer.Kill();
        // The eye recentres, the shells and core shake for three seconds, and then DestroyBoss
        // runs.
        _eye.DOLocalMove(Vector2.zero, 0.1f);
        _deathParticles.transform.position = _core.position;
        _soundController.PlayDeathWiggleSounds();
        WiggleShells(3f);
        WiggleCore(3f);
        Invoke(nameof(DestroyBoss), 3f);
    }
    private void DestroyBoss()
    {
        _soundController.StopDeathWiggleSounds();
        //activate death remains
        for (int i = 0; i < _deathRemainsCoreCount; i++)
        {
            // All core remains start at the core's position.
            _deathRemainsCore[i].position = _core.position;
        }

        for (int i = 0; i < _deathRemainsShellCount; i++)
        {
            // Remains are shared out round-robin over the four shells with i % 4, and each sits
            // halfway between connector and shell. For example, a connector at (0,0) and a shell
            // at (2,0) gives (1,0). The negated y of that offset goes to SetYDirection.
            var connectorDirection = _shells[i % 4].position - _shellConnectors[i % 4].position;
            _deathRemainsShell[i].position = _shellConnectors[i % 4].position + .5f * connectorDirection;
            _deathRemainsShell[i].GetComponent<BossDeathRemains>().SetYDirection(-connectorDirection.y, true);
        }
        
        // The pools become active only after their children are placed. Then the core, connectors
        // and shells are hidden.
        _deathRemainsCorePool.gameObject.SetActive(true);
        _deathRemainsShellPool.gameObject.SetActive(true);

        _core.gameObject.SetActive(false);
        _midConnectionsHolder.SetActive(false);
        foreach (var shell in _shells)
        {
            shell.gameObject.SetActive(false);
        }

        ((StageController)AbstractStageController.Instance).RunFinish();
    }
    #endregion
    
    protected override void StunStart()
    {
        // A stun matters only during phase-two rotation. Rotation and core hops pause, and
        // _secondPhaseStun marks that they must resume.
        if (_rotationMode)
        {
            CancelInvoke("MoveCore");
            _rotationMode = false;
            _secondPhaseStun = true;
        }
    }

    protected override void StunEnd()
    {
        if (_secondPhaseStun)
        {
            _secondPhaseStun = false;
            // _rotationTimer is not reset, so rotation resumes at the ramp value it had reached.
            // Core hops restart after 1 s.
            _rotationMode = true;
            InvokeRepeating("MoveCore", 1f, _coreMoveDuration + _coreBetweenMoveDuration);
        }
    }

    protected override void RageModeStart()
    {
        // Rage mode scales timings: the default 3 s closing and 1.5 s dash pause become 2.4 s and
        // 1.05 s. PhaseOne's running repeat keeps its interval until PhaseOneShellOpen rebuilds
        // it.
        _shellClosingDuration *= _shellClosingDurationMultiplier;
        _waitTillNextDash *= _p1WaitTillNextDashMultiplier;
        _waitTillNextP2 *= _p2WaitTillNextMultiplier;
    }

    protected override void ApplyIndividualDifficultyScales()
    {
        // Each value drops by AttackCooldownScale * EnemyLevel percent, and stays unchanged with
        // no controller. For example, 1.5 s with scale 2 at level 5 loses 10% and becomes 1.35 s.
        _waitTillNextDash -= abstractStageController == null ? 0f : _waitTillNextDash / 100f * abstractStageController.difficultyStats.AttackCooldownScale * abstractStageController.EnemyLevel;
        _moveBackDuration -= abstractStageController == null ? 0f : _moveBackDuration / 100f * abstractStageController.difficultyStats.AttackCooldownScale * abstractStageController.EnemyLevel;
        _waitTillNextP2 -= abstractStageController == null ? 0f : _waitTillNextP2 / 100f * abstractStageController.difficultyStats.AttackCooldownScale * abstractStageController.EnemyLevel;
        _shellClosingDuration -= abstractStageController == null ? 0f : _shellClosingDuration / 100f * abstractStageController.difficultyStats.AttackCooldownScale * abstractStageController.EnemyLevel;
    }

    public void InstaKill_INSPECTORBUTTON()
    {
        // Deals 5000 to the core's BossMainHealth, with the second argument true.
        _core.GetComponent<BossMainHealth>().DecreaseHealth(5000, true);
    }

    private void OnDrawGizmos()
    {
        // Draws the four cast directions at full _rayLength in the editor.
        Gizmos.color = Color.red;
        Gizmos.DrawRay(transform.position, _rayController.up * _rayLength);
        Gizmos.DrawRay(transform.position, -_rayController.up * _rayLength);
        Gizmos.DrawRay(transform.position, _rayController.right * _rayLength);
        Gizmos.DrawRay(transform.position, -_rayController.right * _rayLength);
    }
}
