/*
 * Runs a boss as a state machine polled from Update: a timed intro, then idle pauses between
 * attacks, and finally death. Each attack is a coroutine started once behind a flag. The Spit
 * attack grows, wiggles and launches SlimeBounce projectiles aimed through a rotating anchor. The
 * beam attack charges, sweeps the beam with a rotate tween and moves foam particles to wall hits
 * from evenly spaced rays. Each attack records itself in previousAttackState and returns to Idle,
 * where IdleRoutine picks the next state. Rage mode and difficulty scaling shorten beam timings,
 * and HandleDeath stops every routine, tween and pending invoke.
 */
using System.Collections;
using System.Collections.Generic;
using Databox;
using UnityEngine;
using DG.Tweening;
using FMODUnity;

public class SlimeSpewerLogic : Enemy
{
    enum SlimeState
    {
        Start,
        Idle,
        Spit,
        RayShoot,
        Dead
    }

    [Header("References")]
    [SerializeField] private Transform enemyModel;
    Transform playerTransform;
    bool isShootRight;
    bool isSecondPhase;

    [Header("Start")]
    [SerializeField] private float startAnimationDuration = 5f;
    [SerializeField] private float startScaleDuration = 3f;

    [Header("Idle")]
    [SerializeField] private SlimeState state;
    SlimeState previousAttackState;
    [SerializeField] private float idleDuration = 10f;
    [SerializeField] private float secondPhaseIdleDuration = 8f;

    [Space]
    [SerializeField] private StudioEventEmitter _loopSound;

    /// <summary>
    /// This guard and the other routine flags are set on a coroutine's first line, which runs
    /// synchronously inside StartCoroutine. The next frame's Update therefore sees the flag and
    /// does not start a second copy.
    /// </summary>
    bool idleRoutineStarted;

    [Header("Spitting")]
    [SerializeField] private Transform spitAnchor = default;
    /// <summary>
    /// Fixed angle the spit anchor is reset to before each projectile is spawned.
    /// </summary>
    Vector3 START_SPIT_ROTATION = new Vector3(0, 0, -90);
    [SerializeField] private Transform spitSlimeSpawn = default;
    [SerializeField] private Transform addsContainer = default;
    [SerializeField] private GameObject bouncySlime = default;
    [SerializeField] private float spawnProjectileAnimDuration = 1;

    [Space]
    [SerializeField] private int projectileBounces = 3;
    [SerializeField] private int projectilesAmount = 2;
    [SerializeField] private float projectileForce = 15;
    [SerializeField] private float spitDelaySeconds = 1.8f;

    [Space]
    [SerializeField] private EventReference _spitSound;


    [Header("Spit Rotation")]
    [SerializeField] private float rotationSpeed = .6f;

    [Header("Wiggle Prjectile")]
    [SerializeField] private float wiggleDuration = .5f;
    [SerializeField] private float wiggleAmplitude = .2f;
    [SerializeField] private float waitBeforeShoot = .75f;

    [Space]
    bool spitRoutineStarted;
    SlimeBounce spawnedMini;

    [Header("Waterblast Beam")]
    [SerializeField] private Transform beam;
    [SerializeField] private float beamChargeDuration = 1;
    [SerializeField] private float beamShootDuration = 3;
    [SerializeField] private float beamRightZRot = -292.5f;
    [SerializeField] private Collider2D beamDamageCollider = default;

    [Header("Waterblast Foam VFX")]
    [SerializeField] private GameObject foamPrefab = default;
    [SerializeField] private float rayLength = 15;
    [SerializeField] private LayerMask wallMask = default;
    [SerializeField] int numberOfRays = 5;
    [SerializeField] float raySpacing = 0.5f;
    Transform[] foamOrigins;
    ParticleSystem[] foamParticles;

    bool beamRoutineStarted;


    [Header("Death")]
    [SerializeField] private float deathDuration = 2;
    [SerializeField] private float deathScale = 0.5f;
    [SerializeField] private GameObject deathRemainderHolder = default;
    [SerializeField] private ParticleSystem deathParticles = default;


    [Header("RageMode")]
    [SerializeField] int newProjectileBounces = 3;
    [SerializeField] float newProjectileForce = 18f;
    [SerializeField] float beamChargeMultiply = 0.75f;
    [SerializeField] float beamShootMultiply = 0.5f;

    [Header("Animators")]
    [SerializeField] Animator beamAnim;
    [SerializeField] Animator slimeAnim;
    [SerializeField] Animator enviromentalSlimeAnim;
    [SerializeField] float dischargeAnimDuration = 1;

    /// <summary>
    /// These strings must match the trigger and bool parameter names on beamAnim and slimeAnim.
    /// </summary>
    [Header("Constants")]
    const string START_RAY = "Start";
    const string CONTINUE_RAY = "Continue";
    const string IS_CHARGING = "IsCharging";

    void Start()
    {
        Init();
        playerTransform = PlayerBehaviour.Instance.transform;

        beamDamageCollider.enabled = false;

        // Must precede the first Update, since MoveFoam there indexes the foamOrigins and
        // foamParticles arrays built here.
        SetupFoam();
        StartCoroutine(StartRoutine());
    }

    void Update()
    {
        switch (state)
        {
            case SlimeState.Idle:
                HandleNextRoutine();
                break;
            case SlimeState.Spit:
                RotateSpitProjectile();
                HandleSpit();
                break;
            case SlimeState.RayShoot:
                HandleRayShoot();
                MoveFoam();

                break;
        }

        // Runs in every state, so foam keeps snapping to wall hits even while its particles are
        // stopped.
        MoveFoam();

    }

    private IEnumerator StartRoutine()
    {
        _loopSound.Play();

        slimeAnim.speed = 2;
        enviromentalSlimeAnim.speed = 2;

        // The model grows from half to full size over startScaleDuration while both animators play
        // at double speed. The switch to Spit waits for the separate startAnimationDuration.
        enemyModel.localScale = Vector2.one * 0.5f;

        enemyModel
        .DOScale(Vector2.one, startScaleDuration)
        .SetEase(Ease.Linear)
        .OnComplete(() => {
            slimeAnim.speed = 1;
            enviromentalSlimeAnim.speed = 1;
        });

        yield return new WaitForSeconds(startAnimationDuration);
        state = SlimeState.Spit;
    }

    void HandleNextRoutine()
    {
        if (!idleRoutineStarted)
        {
            StartCoroutine(IdleRoutine());
        }
    }

    IEnumerator IdleRoutine()
    {
        idleRoutineStarted = true;
        // In the second phase the attacks alternate based on previousAttackState. The first phase
        // always returns to Spit, so the beam runs only in the second phase or when HandleRayShoot
        // is called from outside.
        yield return new WaitForSeconds(isSecondPhase ? secondPhaseIdleDuration : idleDuration);
        if (isSecondPhase)
        {
            if (previousAttackState == SlimeState.Spit)
            {
                state = SlimeState.RayShoot;
            }
            else if (previousAttackState == SlimeState.RayShoot)
            {
                state = SlimeState.Spit;
            }
            else
            {
                Debug.LogError("Invalid State");
            }
        }
        else
        {
            state = SlimeState.Spit;
        }

        idleRoutineStarted = false;
    }

    void HandleSpit()
    {
        if (!spitRoutineStarted)
        {
            StartCoroutine(SpitMini());
        }
    }

    /// <summary>
    /// Bypasses the spitRoutineStarted guard and, once finished, sets state to Idle like a normal
    /// spit.
    /// </summary>
    public void DebugSpew()
    {
        StartCoroutine(SpitMini());
    }

    IEnumerator SpitMini()
    {
        spitRoutineStarted = true;
        for (int i = 0; i < projectilesAmount; i++)
        {
            spitAnchor.eulerAngles = START_SPIT_ROTATION;

            spawnedMini = Instantiate(bouncySlime, spitSlimeSpawn.position, Quaternion.identity, spitSlimeSpawn).GetComponent<SlimeBounce>();
            // Stays disabled while it grows and wiggles; re-enabling it after Init runs its
            // OnEnable, which sets the InAir trigger.
            spawnedMini.enabled = false;
            spawnedMini.transform.localScale = Vector3.zero;
            FMODUnity.RuntimeManager.PlayOneShotAttached(_spitSound, spawnedMini.gameObject);

            yield return spawnedMini.transform.DOScale(1, spawnProjectileAnimDuration).SetEase(Ease.OutBounce).WaitForCompletion();
            yield return StartCoroutine(FasterWiggle(spawnedMini.transform));

            spawnedMini.transform.SetParent(addsContainer);
            spawnedMini.transform.eulerAngles = Vector3.zero;
            // Direction is the unit vector from spitAnchor to the projectile's position.
            // projectileForce and projectileBounces are read at this point, so rage values apply
            // to projectiles launched after rage mode starts.
            spawnedMini.Init((spawnedMini.transform.position - spitAnchor.position).normalized, projectileForce, addsContainer, projectileBounces);

            spawnedMini.enabled = true;
            yield return new WaitForSeconds(spitDelaySeconds);
        }

        // state is still Spit here, so that is the attack IdleRoutine alternates from.
        previousAttackState = state;
        state = SlimeState.Idle;
        spitRoutineStarted = false;
    }

    void RotateSpitProjectile()
    {
        Vector3 vectorToTarget = playerTransform.position - spitAnchor.position;
        // Example: a player one unit right of and one unit above the anchor gives Atan2(1, 1) = 45
        // degrees.
        float angle = Mathf.Atan2(vectorToTarget.y, vectorToTarget.x) * Mathf.Rad2Deg;
        // A new tween is started on every Spit frame; with rotationSpeed 0.6, each one lasts 1 /
        // 0.6, about 1.67 seconds.
        spitAnchor.DORotate(new Vector3(0, 0, angle), 1 / rotationSpeed);
    }

    IEnumerator FasterWiggle(Transform transformToWiggle)
    {
        float originalScale = transformToWiggle.localScale.x;
        // With scale 1 and amplitude 0.2, the projectile swells to 1.2 over wiggleDuration, then
        // waits for waitBeforeShoot.
        yield return transformToWiggle.DOScale(originalScale + wiggleAmplitude, wiggleDuration)
               .SetEase(Ease.InOutBounce).WaitForCompletion();
        yield return new WaitForSeconds(waitBeforeShoot);

        // Unity's null check also catches a projectile destroyed during the waits.
        if(transformToWiggle != null)
        {
            transformToWiggle.localScale = Vector3.one;
        }
    }

    public void HandleRayShoot()
    {
        if (!beamRoutineStarted)
        {
            StartCoroutine(FireRayAttack());
        }
    }

    IEnumerator FireRayAttack()
    {
        state = SlimeState.RayShoot;
        beamRoutineStarted = true;
        // The aim side is fixed when the attack starts, and a player directly above counts as
        // right. The beam starts at beamRightZRot (for example -292.5), or at its negation, 292.5,
        // on the left.
        isShootRight = playerTransform.position.x >= transform.position.x;
        beam.localEulerAngles = new Vector3(0, 0, isShootRight ? beamRightZRot : -beamRightZRot);

        beamAnim.SetTrigger(START_RAY);
        slimeAnim.SetBool(IS_CHARGING, true);
        ToggleFoam(true);

        // The damage collider turns on 0.4 seconds after the charge animation starts, and the
        // charge then lasts beamChargeDuration more.
        yield return new WaitForSeconds(0.4f);
        beamDamageCollider.enabled = true;
        yield return new WaitForSeconds(beamChargeDuration);

        // Completion of this rotate tween, not the coroutine, ends the attack; StopAllCoroutines
        // does not stop a running sweep, so HandleDeath kills the tween.
        beam
        .DORotate(new Vector3(0, 0, -360), beamShootDuration)
        .OnComplete(() => FireRayAttackFinished());
    }

    /// <summary>
    /// Undoes everything FireRayAttack turned on and hands control back to Idle. slimeAnim runs at
    /// 0.5 speed until DischargeAnimation resets it after dischargeAnimDuration.
    /// </summary>
    void FireRayAttackFinished()
    {
        beamAnim.SetTrigger(CONTINUE_RAY);
        slimeAnim.SetBool(IS_CHARGING, false);
        slimeAnim.speed = 0.5f;
        ToggleFoam(false);
        beamDamageCollider.enabled = false;
        previousAttackState = SlimeState.RayShoot;
        state = SlimeState.Idle;
        beamRoutineStarted = false;
        Invoke("DischargeAnimation", dischargeAnimDuration);
    }

    void DischargeAnimation()
    {
        slimeAnim.speed = 1;
    }



    void ToggleFoam(bool isActive)
    {



        for (int i = 0; i < foamParticles.Length; i++)
        {
            ParticleSystem.MainModule main = foamParticles[i].main;
            if (isActive)
            {
                foamParticles[i].Play();
                main.loop = true;
            }
            else
            {
                foamParticles[i].Stop();
                main.loop = false;
            }
        }
    }

    void SetupFoam()
    {
        // Centres the rays on the beam: with 5 rays spaced 0.5 apart, startOffset is -1 and the
        // origins sit at x = -1, -0.5, 0, 0.5 and 1. Zero rays gives empty arrays.
        float startOffset = -(raySpacing * (numberOfRays - 1)) / 2;
        foamParticles = new ParticleSystem[numberOfRays];
        foamOrigins = new Transform[numberOfRays];

        for (int i = 0; i < numberOfRays; i++)
        {
            Transform origin = new GameObject($"foamOrigin {i}").transform;
            // Parented to the beam so the origins turn with its sweep.
            origin.SetParent(beam);
            origin.localPosition = new Vector3(startOffset + i * raySpacing, 0, 0);
            foamOrigins[i] = origin;
            ParticleSystem foamParticle = Instantiate(foamPrefab, origin).GetComponent<ParticleSystem>();
            foamParticle.Stop();
            foamParticles[i] = foamParticle;
        }
    }

    void MoveFoam()
    {
        for (int i = 0; i < numberOfRays; i++)
        {
            // Each ray points along its origin's down vector. With no wall within rayLength, the
            // particle keeps its last position.
            RaycastHit2D wallHit = Physics2D.Raycast(foamOrigins[i].position, -foamOrigins[i].up, rayLength, wallMask);
            if (wallHit.collider != null)
            {
                foamParticles[i].transform.position = wallHit.point;
            }
        }
    }

    public void HandleDeath()
    {
        state = SlimeState.Dead;
        // Coroutines, the beam tween that would call FireRayAttackFinished, and the pending
        // DischargeAnimation invoke are all cancelled before the visuals are reset.
        StopAllCoroutines();
        beam.DOKill();
        CancelInvoke();
        slimeAnim.SetBool(IS_CHARGING, false);
        slimeAnim.speed = 2;
        ToggleFoam(false);
        enviromentalSlimeAnim.speed = 2;

        spitAnchor.gameObject.SetActive(false);
        beam.gameObject.SetActive(false);
        for (int i = addsContainer.childCount - 1; i >= 0; i--)
        {
            Destroy(addsContainer.GetChild(i).gameObject);
        }

        enemyModel
        .DOScale(deathScale, deathDuration)
        .SetEase(Ease.Linear)
        .OnComplete(() => {
            slimeAnim.speed = 0.5f;
            enviromentalSlimeAnim.speed = 0.5f;
        });
        deathParticles.Play();
        deathRemainderHolder.SetActive(true);
        ((StageController)AbstractStageController.Instance).RunFinish();
    }

    /// <summary>
    /// Read at the start of the next IdleRoutine, where it chooses the wait length and whether
    /// attacks alternate.
    /// </summary>
    public void SetPhase(bool isSecondPhase)
    {
        this.isSecondPhase = isSecondPhase;
    }

    #region EnemyUpgrades

    /// <summary>
    /// Both stun hooks are empty, so stuns have no effect on this boss.
    /// </summary>
    protected override void StunStart()
    {
        return;
    }

    protected override void StunEnd()
    {
        return;
    }

    protected override void RageModeStart()
    {
        // With the defaults, charge becomes 1 × 0.75 = 0.75 seconds and shoot becomes 3 × 0.5 =
        // 1.5 seconds; the projectile settings are replaced outright.
        projectileBounces = newProjectileBounces;
        projectileForce = newProjectileForce;
        beamChargeDuration *= beamChargeMultiply;
        beamShootDuration *= beamShootMultiply;
    }

    /// <summary>
    /// Editor preview of the foam rays, using SetupFoam's offset formula measured from the beam's
    /// position.
    /// </summary>
    void OnDrawGizmos()
    {
        float startOffset = -(raySpacing * (numberOfRays - 1)) / 2;


        for (int i = 0; i < numberOfRays; i++)
        {
            Vector3 origin = beam.position + new Vector3(startOffset + i * raySpacing, 0, 0);
            Gizmos.color = Color.blue;
            Gizmos.DrawSphere(origin, 0.1f);
            Gizmos.color = Color.red;
            Gizmos.DrawLine(origin, origin - beam.up * rayLength);
        }
    }

    #endregion

    protected override void ApplyIndividualDifficultyScales()
    {
        if (abstractStageController == null){return;}
        // This is a percentage reduction. AttackCooldownScale 10 at EnemyLevel 2 gives 20, which
        // cuts a 3 second shoot to 3 - 0.03 × 20 = 2.4. Above 100 the durations drop below zero,
        // which is what the warning reports.
        float calculatedCooldownScale = abstractStageController.difficultyStats.AttackCooldownScale * abstractStageController.EnemyLevel;
        if (calculatedCooldownScale > 100)
        {
            Debug.LogWarning("Cooldown Downscale is over 100 Percent");
        }
        beamChargeDuration -= (beamChargeDuration/100) * calculatedCooldownScale;
        beamShootDuration -= (beamShootDuration/100) * calculatedCooldownScale;
    }

    public void InstaKill_INSPECTORBUTTON()
    {
        // Calls DecreaseHealth on the boss health component with 5000, for use from an Inspector
        // button.
        GetComponent<Boss.BossMainHealth>().DecreaseHealth(5000, true);
    }
}
