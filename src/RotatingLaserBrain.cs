/*
 * Runs a three-phase boss as a chain of coroutines that drive a RotatingLaserAttack component:
 * rotating the gun plate, switching which of the four guns are out, and firing bullets or lasers.
 * Each phase routine ends by starting itself again, so a pattern loops until IncreasePhase stops
 * every coroutine and SwitchPhase starts the next phase, which also sets which gun levers are
 * locked. activeGunIndices and isClockwise are shared by all routines; most patterns flip the
 * direction when they finish. The core animator gates the health hitbox, which is enabled only
 * after the open animation has fully played. RageModeStart shortens the rest and cycle durations
 * that later patterns read.
 */
using System.Collections;
using UnityEngine;

public class RotatingLaserBrain : Enemy
{
    [SerializeField] private Collider2D healthHitBox;
    [Header("Rotation Settings")]
    public bool isClockwise;
    
    // Attacks
    private RotatingLaserAttack attack;
    /// <summary>
    /// Guns used by the current pattern, replaced with a new array at the start of each pattern.
    /// </summary>
    private int[] activeGunIndices;
    
    [Header("Animation")]
    [SerializeField] private Animator coreAnim;
    [SerializeField] private Animator plateAnim;
    [SerializeField, Space(10)] private AnimationClip openAnim;
    [SerializeField] private AnimationClip closeAnim;
    
    private const string TRIGGER_OPEN = "Open";
    private const string TRIGGER_CLOSE = "Close";
    private const string TRIGGER_HIT = "Hit";
    private const string BOOL_IS_ROTATING = "isRotating";
    
    // Phase & Start
    [SerializeField] private int phase = 1;
    [SerializeField] private bool isStartRoutine = true;

    // Attack Settings
    [Header("Attack"), SerializeField] private float waitShootDelay = 1f;
    [SerializeField] private float restDuration = 1.5f;
        
    [Header("Phase 1")] 
    [SerializeField] private float p1cycleDuration = 10f;
    [SerializeField] private float p1shootDelay = .3f;
    [SerializeField] private float p1shootInterval = 1f;
    [SerializeField] private int p1shootTicks = 5;
        
    [Space, SerializeField] private int p1crossShootTicks = 1;
    [SerializeField] private int p1crossShootTurns = 5;
    [SerializeField] private float p1crossCycleDuration = 6f;
        
    [Header("Phase 2"), SerializeField] private float p2cycleDuration = 8f;
    [SerializeField] private float p2laserShootDuration = 3f;
    [Space, SerializeField] private float p2shootDelay = .3f;
    [SerializeField] private float p2shootInterval = 1f;
    [SerializeField] private int p2shootTicks = 5;
        
    [Header("Phase 3"), SerializeField] private float p3cycleDuration = 6f;
    [SerializeField] private float p3fastWaitShootDelay = 0.75f;
        
    [Header("Death"), SerializeField] private ParticleSystem deathVFX;
    [SerializeField] private GameObject deathRemainderHolder;
        
    [SerializeField, Space(10)] private float switchGunsDuration = 1.5f;

    [Header("RageMode")]
    [SerializeField] private float restDurationMultiplier = 0.8f;
    [SerializeField] private float p1CycleDurationMultiplier = 0.6f;
    [SerializeField] private float p2CycleDurationMultiplier = 0.6f;
    [SerializeField] private float p3CycleDurationMultiplier = 0.8f;

    private void Awake()
    {
        attack = GetComponent<RotatingLaserAttack>();
    }

    private void OnEnable()
    {
        coreAnim.SetTrigger(TRIGGER_OPEN);
        // All four levers start locked; the phase 1 tease unlocks them once its opening burst is
        // over.
        attack.SetLeverLocks(true, new [] {0, 1, 2, 3});
        
        if (isStartRoutine)
        {
            Init();
            StartRoutine();
        }
    }
    
    public void StartRotate()
    {
        attack.StartRotate(isClockwise, p1cycleDuration);
    }

    public void StartRoutine()
    {
        StartCoroutine(P1TeaseRoutine());
    }

    /// <summary>
    /// The hitbox changes only after waiting the full length of the matching clip, so it stays
    /// enabled while the core closes and stays disabled while it opens.
    /// </summary>
    private IEnumerator ToggleCore(bool isActivate)
    {
        coreAnim.SetTrigger(isActivate ? TRIGGER_OPEN : TRIGGER_CLOSE);
        
        yield return new WaitForSeconds(isActivate ? openAnim.length : closeAnim.length);

        healthHitBox.enabled = isActivate;
    }

    /// <summary>
    /// Guns are retracted before the plate spins and extended after it stops, so the guns only come
    /// out once the plate has settled.
    /// </summary>
    private IEnumerator SwitchGunsRotation(int[] activeGunIndices)
    {
        attack.DeactivateLaserGuns();
        plateAnim.SetBool(BOOL_IS_ROTATING, true);
        yield return new WaitForSeconds(switchGunsDuration);
        plateAnim.SetBool(BOOL_IS_ROTATING, false);
        attack.ActivateLaserGuns(activeGunIndices);
    }


    /// <summary>
    /// Opening burst: the core stays closed while all four guns come out, then it opens, rests and
    /// unlocks every lever before the looping phase 1 starts.
    /// </summary>
    private IEnumerator P1TeaseRoutine()
    {
        yield return StartCoroutine(ToggleCore(false));
        
        // All Open
        activeGunIndices = new[] { 0, 1, 2, 3 };
        attack.SetLaserGunSprites(activeGunIndices, true);
        attack.ActivateLaserGuns(activeGunIndices);
        
        yield return new WaitForSeconds(waitShootDelay);
        attack.DeactivateLaserGuns();
        
        yield return StartCoroutine(ToggleCore(true));
        
        // The out value returned by StopContinuousRotation is not needed here and is discarded.
        attack.StopContinuousRotation(out _);
        yield return new WaitForSeconds(restDuration);
        attack.SetLeverLocks(false, activeGunIndices);
        
        StartCoroutine(P1Routine());
    }

    private IEnumerator P1Routine()
    {
        // Top 2 Spin
        activeGunIndices = new[] { 2, 3 };
        attack.SetLaserGunSprites(activeGunIndices, true);
        yield return StartCoroutine(SwitchGunsRotation(activeGunIndices));
        yield return new WaitForSeconds(waitShootDelay);
        // Each turn rotates for waitShootDelay seconds, then stops and waits for the whole bullet
        // routine before the next turn, so a turn lasts the rotation time plus the full bullet
        // volley.
        for (int i = 0; i < 3; i++)
        {
            attack.StartRotate(isClockwise, p1cycleDuration);
            yield return new WaitForSeconds(waitShootDelay);
            attack.StopContinuousRotation(out _);
            yield return StartCoroutine(attack.ShootBulletsRoutine(p1shootDelay, p1shootInterval, p1shootTicks, activeGunIndices));
        }
        // The direction flips after each pattern, so the next pattern spins the other way.
        isClockwise = !isClockwise;
        attack.StopContinuousRotation(out _);
        
        yield return new WaitForSeconds(restDuration);

        // Left Right 2 Spin
        activeGunIndices = new [] { 1, 3 };
        attack.SetLaserGunSprites(activeGunIndices, true);
        yield return StartCoroutine(SwitchGunsRotation(activeGunIndices));

        yield return new WaitForSeconds(waitShootDelay);
        for (int i = 0; i < 3; i++)
        {
            attack.StartRotate(isClockwise, p1cycleDuration);
            yield return new WaitForSeconds(waitShootDelay);
            attack.StopContinuousRotation(out _);
            yield return StartCoroutine(attack.ShootBulletsRoutine(p1shootDelay, p1shootInterval, p1shootTicks, activeGunIndices));
        }

        isClockwise = !isClockwise;

        // All Cross Spin
        activeGunIndices = new [] { 0, 1, 2, 3 };
        attack.SetLaserGunSprites(activeGunIndices, true);
        yield return StartCoroutine(SwitchGunsRotation(activeGunIndices));

        yield return new WaitForSeconds(waitShootDelay);
        // The cross pattern uses its own turn count, cycle duration and tick count instead of the
        // fixed three turns above.
        for (int i = 0; i < p1crossShootTurns; i++)
        {
            attack.StartRotate(isClockwise, p1crossCycleDuration);
            yield return new WaitForSeconds(waitShootDelay);
            attack.StopContinuousRotation(out _);
            yield return StartCoroutine(attack.ShootBulletsRoutine(p1shootDelay, p1shootInterval, p1crossShootTicks, activeGunIndices));
        }
        isClockwise = !isClockwise;
        attack.StopContinuousRotation(out _);

        yield return new WaitForSeconds(restDuration);
        
        // Starting a new coroutine without yielding lets this one finish, so the loop does not
        // nest deeper on each pass.
        StartCoroutine(P1Routine());
    }

    private IEnumerator P2TeaseRoutine()
    {
        activeGunIndices = new[] { 0, 1,  2, 3 };
        attack.SetLaserGunSprites(activeGunIndices, false);
        yield return StartCoroutine(SwitchGunsRotation(activeGunIndices));

        yield return new WaitForSeconds(waitShootDelay);
        attack.ToggleLasers(true, activeGunIndices);
        // With the default p2laserShootDuration of 3, the tease sweep lasts 1.5 seconds.
        yield return new WaitForSeconds(p2laserShootDuration * 0.5f);
        attack.ToggleLasers(false, activeGunIndices);
        
        yield return StartCoroutine(ToggleCore(true));
        
        StartCoroutine(P2Routine());
    }

    private IEnumerator P2Routine()
    {
        isClockwise = !isClockwise;
        
        // Single clockwise shot
        activeGunIndices = new [] { 2, 3 };
        // In each mixed pattern of phase 2, guns given false get lasers and guns given true fire
        // bullets; this pairs gun 2's laser with gun 3's bullets.
        attack.SetLaserGunSprites(new [] { 2 }, false);
        attack.SetLaserGunSprites(new [] { 3 }, true);
        yield return StartCoroutine(SwitchGunsRotation(activeGunIndices));

        yield return new WaitForSeconds(waitShootDelay);
        attack.StartRotate(isClockwise, p2cycleDuration);
        attack.ToggleLasers(true, new[] { 2 });
        // The laser stays on exactly as long as the bullet routine runs and is switched off once
        // it finishes.
        yield return StartCoroutine(attack.ShootBulletsRoutine(p2shootDelay, p2shootInterval, p2shootTicks, new [] { 3 }));
        attack.ToggleLasers(false, new[] { 2 });
        attack.StopContinuousRotation(out _);
        
        isClockwise = !isClockwise;

        // Single counter clockwise shot
        activeGunIndices = new [] { 0, 1 };
        attack.SetLaserGunSprites(activeGunIndices, false);
        yield return StartCoroutine(SwitchGunsRotation(activeGunIndices));

        yield return new WaitForSeconds(waitShootDelay);
        attack.StartRotate(isClockwise, p2cycleDuration);
        attack.ToggleLasers(true, activeGunIndices);
        yield return new WaitForSeconds(p2laserShootDuration);
        attack.ToggleLasers(false, activeGunIndices);
        attack.StopContinuousRotation(out _);
        
        isClockwise = !isClockwise;

        // Biscross clockwise shot
        activeGunIndices = new[] { 0, 1,  2, 3 };
        // Guns 0 and 2 sweep lasers while guns 1 and 3 fire bullets, all during the same rotation.
        attack.SetLaserGunSprites(new [] { 0, 2 }, false);
        attack.SetLaserGunSprites(new [] { 1, 3 }, true);
        yield return StartCoroutine(SwitchGunsRotation(activeGunIndices));

        yield return new WaitForSeconds(waitShootDelay);
        attack.StartRotate(isClockwise, p2cycleDuration);
        attack.ToggleLasers(true, new[] { 0, 2 });
        yield return StartCoroutine(attack.ShootBulletsRoutine(p2shootDelay, p2shootInterval, p2shootTicks, new [] { 1, 3 }));
        attack.ToggleLasers(false, new[] { 0, 2 });
        attack.StopContinuousRotation(out _);

        isClockwise = !isClockwise;

        attack.StopContinuousRotation(out _);
        yield return new WaitForSeconds(restDuration);

        // All Spectrum shot
        activeGunIndices = new[] { 0, 1,  2, 3 };
        attack.SetLaserGunSprites(activeGunIndices, false);
        // The core is closed before the sweep, so the hitbox is off for the whole all-gun laser
        // attack.
        yield return StartCoroutine(ToggleCore(false));
        yield return StartCoroutine(SwitchGunsRotation(activeGunIndices));

        yield return new WaitForSeconds(waitShootDelay);
        attack.StartRotate(isClockwise, p2cycleDuration);
        attack.ToggleLasers(true, activeGunIndices);
        // Lasers stay on for twice the laser duration, six seconds with the default of 3.
        yield return new WaitForSeconds(p2laserShootDuration * 2);
        
        attack.StopContinuousRotation(out _);
        attack.ToggleLasers(false, activeGunIndices);
        yield return StartCoroutine(ToggleCore(true));
        attack.StopContinuousRotation(out _);

        yield return new WaitForSeconds(restDuration);
        
        StartCoroutine(P2Routine());
    }
    
    private IEnumerator P3TeaseRoutine()
    {
        isClockwise = !isClockwise;
        
        // 4 Start Rotation
        activeGunIndices = new[] { 0, 1,  2, 3 };
        attack.SetLaserGunSprites(activeGunIndices, false);
        yield return StartCoroutine(SwitchGunsRotation(activeGunIndices));

        yield return new WaitForSeconds(waitShootDelay);
        
        // Locks all levers again, even though SwitchPhase already locked them when entering phase
        // 3.
        attack.SetLeverLocks(true, activeGunIndices);
        
        attack.StartRotate(isClockwise, p3cycleDuration);
        attack.ToggleLasers(true, activeGunIndices);
        // Lasers stay on for the same time that was passed to StartRotate as the cycle duration.
        yield return new WaitForSeconds(p3cycleDuration);
        attack.StopContinuousRotation(out _);
        attack.ToggleLasers(false, activeGunIndices);
        
        yield return StartCoroutine(ToggleCore(true));
        
        StartCoroutine(P3Routine());
    }

    private IEnumerator P3Routine()
    {
        isClockwise = !isClockwise;
        
        // Gap Switch 1
        activeGunIndices = new[] { 0, 1,  3 };
        attack.SetLaserGunSprites(activeGunIndices, false);
        yield return StartCoroutine(SwitchGunsRotation(activeGunIndices));

        yield return new WaitForSeconds(waitShootDelay);
        // Rotation is not stopped between the two gap patterns; the second StartRotate call takes
        // over in the opposite direction.
        attack.StartRotate(isClockwise, p3cycleDuration);
        attack.ToggleLasers(true, activeGunIndices);
        yield return new WaitForSeconds(p2laserShootDuration);
        attack.ToggleLasers(false, activeGunIndices);
        
        isClockwise = !isClockwise;

        // Gap Switch 2
        activeGunIndices = new[] { 1, 3 };
        attack.SetLaserGunSprites(activeGunIndices, false);
        yield return StartCoroutine(SwitchGunsRotation(activeGunIndices));

        yield return new WaitForSeconds(waitShootDelay);
        attack.StartRotate(isClockwise, p3cycleDuration);
        attack.ToggleLasers(true, activeGunIndices);
        yield return new WaitForSeconds(p2laserShootDuration);
        attack.ToggleLasers(false, activeGunIndices);
        
        attack.StopContinuousRotation(out _);
        yield return new WaitForSeconds(restDuration);
        
        // Cross switch
        isClockwise = !isClockwise;
        // A single rotation runs through both passes of the loop below; only gun switches happen
        // inside it.
        attack.StartRotate(isClockwise, p3cycleDuration);

        for (int i = 0; i < 2; i++)
        {
            activeGunIndices = new[] { 0, 2 };
            attack.SetLaserGunSprites(activeGunIndices, false);
            yield return StartCoroutine(SwitchGunsRotation(activeGunIndices));

            // The shorter fast delay is used here instead of waitShootDelay, so the gap between a
            // switch and its lasers firing is smaller in this pattern.
            yield return new WaitForSeconds(p3fastWaitShootDelay);
            attack.ToggleLasers(true, activeGunIndices);
            yield return new WaitForSeconds(p2laserShootDuration);
            attack.ToggleLasers(false, activeGunIndices);
            
            activeGunIndices = new[] { 2, 3 };
            yield return StartCoroutine(SwitchGunsRotation(activeGunIndices));

            yield return new WaitForSeconds(p3fastWaitShootDelay);
            attack.ToggleLasers(true, activeGunIndices);
            yield return new WaitForSeconds(p2laserShootDuration);
            attack.ToggleLasers(false, activeGunIndices);
        }

        attack.StopContinuousRotation(out _);
        yield return new WaitForSeconds(restDuration);
        
        StartCoroutine(P3Routine());
    }
    
    /// <summary>
    /// StopAllCoroutines cancels whatever pattern is in progress, including any yield it is waiting
    /// on, before the transition starts.
    /// </summary>
    public void IncreasePhase()
    {
        phase ++;
        StopAllCoroutines();
        StartCoroutine(SwitchPhase(phase));
    }

    private IEnumerator SwitchPhase(int currentPhase)
    {
        attack.StopContinuousRotation(out _);
        attack.DeactivateLaserGuns();
        
        yield return StartCoroutine(ToggleCore(false));
        
        // The plate spins at double animation speed for restDuration, then returns to normal speed
        // before the next phase begins.
        plateAnim.speed = 2;
        plateAnim.SetBool(BOOL_IS_ROTATING, true);
        yield return new WaitForSeconds(restDuration);
        plateAnim.speed = 1;
        plateAnim.SetBool(BOOL_IS_ROTATING, false);

        // Only phases 1 to 3 start a routine; any other value leaves the boss idle after the
        // transition.
        switch (currentPhase)
        {
            case 1:
                attack.SetLeverLocks(false, new [] {0, 1, 2, 3});
                StartCoroutine(P1Routine());
                break;
            case 2:
                // Phase 2 locks the levers of guns 0 and 2 and unlocks those of guns 1 and 3.
                attack.SetLeverLocks(true, new [] {0, 2});
                attack.SetLeverLocks(false, new [] {1, 3});
                StartCoroutine(P2TeaseRoutine());
                break;
            case 3:
                attack.SetLeverLocks(true, new [] {0, 1, 2, 3});
                StartCoroutine(P3TeaseRoutine());
                break;
        }
    }

    public void TriggerHitAnimation()
    {
        // The hit reaction plays only from the Idle state of layer 0, so hits during open or close
        // animations do not interrupt them.
        if (coreAnim.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
        {
            coreAnim.SetTrigger(TRIGGER_HIT);
        }
    }

    public void Die()
    {
        _stressVeignObject.SetActive(false);
        attack.StopContinuousRotation(out _);
        // The attack component's coroutines are stopped as well as this one's, so pending bullet
        // or laser routines end too.
        attack.StopAllCoroutines();
        attack.DeactivateLaserGuns();
        StopAllCoroutines();

        // Speed 0 freezes both animators in their current pose instead of playing a closing
        // animation.
        coreAnim.speed = 0;
        plateAnim.SetBool(BOOL_IS_ROTATING, false);
        plateAnim.speed = 0;

        GetComponent<CircleCollider2D>().enabled = false;
        deathVFX.Play();
        deathRemainderHolder.SetActive(true);
        
        ((StageController)AbstractStageController.Instance).RunFinish();
    }

    public void InstaKill_INSPECTORBUTTON()
    {
        // Deals 5000 damage through the boss health component as an inspector shortcut.
        GetComponent<Boss.BossMainHealth>().DecreaseHealth(5000, true);
    }

    /// <summary>
    /// The stun hooks are empty, so stun has no effect on this boss's patterns.
    /// </summary>
    protected override void StunStart() { }

    protected override void StunEnd() { }

    /// <summary>
    /// Each call multiplies again, and only routines that read these fields afterwards are
    /// affected. With the defaults, restDuration falls from 1.5 to 1.2 and p1cycleDuration from 10
    /// to 6.
    /// </summary>
    protected override void RageModeStart()
    {
        restDuration *= restDurationMultiplier;
        p1cycleDuration *= p1CycleDurationMultiplier;
        p2cycleDuration *= p2CycleDurationMultiplier;
        p3cycleDuration *= p3CycleDurationMultiplier;
    }
    protected override void ApplyIndividualDifficultyScales()
    {
        
    }
}
