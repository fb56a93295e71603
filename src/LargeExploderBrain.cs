/*
 * Drives a boss's fight loop and death sequence by coordinating sibling components: the
 * small-exploder controller, the inhale and the laser. Activate waits, starts the activation
 * animation and gear sound, then begins an attack loop that restarts itself after each pass. Phase
 * 1 repeats a random spawn, while phase 2 runs the transformation (inhale, lasers, bomb rushes,
 * release) followed by a set number of normal routines. Rage mode and difficulty scaling shorten
 * the attack gaps, and HandleDeath stops everything and plays a timed collapse before finishing
 * the run.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

public class LargeExploderBrain : Enemy
{
    [Header("Activate Animation")] 
    [SerializeField] private float activateDelay = 4f;
    [SerializeField] private float activateDuration = 6f;
    private string TRIGGER_ACTIVATE = "Activate";
    private string TRIGGER_DEATH = "Die";
    private string BOOL_ROTATE = "isRotating";

    [SerializeField] private Transform head;
    [SerializeField] private Transform explosionPool;
    [SerializeField] private GameObject bigExplosion;
    [SerializeField] private GameObject deathRemainders;

    [SerializeField] private SpriteRenderer headSR; 
    [SerializeField] private SpriteRenderer headDestroyedSR;
    [SerializeField] private Animator gears;

    [Header("Phase 1 - Normal Routine")]
    [SerializeField] private float p1TimeBetweenAttacks = 4f;
    private Collider2D headCollider;
    private bool isPhase1 = true;
    
    [Header("Phase 2 - Transformation Routine")]
    [SerializeField] private int p2RoutinesBeforeTransformation = 3;
    [SerializeField] private int p2BombRushCycles = 1;
    [SerializeField] private float p2TimeBeforeTransformationRoutine = 2;
    [SerializeField] private float p2TimeAfterTransformationRoutine = 5;

    [Header("RageMode")]
    [SerializeField] private float p1TimeBetweenAttacksMultiply = 0.5f;
    [SerializeField] private int p2newBombRushCycles = 3;
    [SerializeField] private float p2TimeBetweenShotsMultiply = 0.5f;
    [SerializeField] private float p2newMaxAppearDuration = 3f;
    [SerializeField] private float p2newMinAppearDuration = 0.5f;

    [SerializeField] private Animator boss;
    private LargeExploderInhale inhale;
    private LargeExploderLaser laser;
    private SmallExploderController controller;

    [Header("Sound")]
    [SerializeField] FMODLargeExploderBossSoundController _soundController;

    void Awake()
    {
        headDestroyedSR.enabled = false;
        deathRemainders.SetActive(false);
    }

    void Start()
    {
        headCollider = GetComponent<Collider2D>();
        controller = GetComponent<SmallExploderController>();

        inhale = GetComponent<LargeExploderInhale>();
        laser = GetComponent<LargeExploderLaser>();

        if(_soundController == null) { _soundController = GetComponentInChildren<FMODLargeExploderBossSoundController>(); }

        controller.Init();
    }

    public void Activate()
    {
        Init();
        StartCoroutine(ActivateRoutine());
    }
    IEnumerator ActivateRoutine()
    {
        // Activation takes activateDelay plus activateDuration, 10 s at the defaults, before the
        // first attack pass begins.
        yield return new WaitForSeconds(activateDelay);

        boss.SetTrigger(TRIGGER_ACTIVATE);
        gears.SetBool(BOOL_ROTATE, true);

        _soundController.PlayGearsSound();

        yield return new WaitForSeconds(activateDuration);

        Debug.Log("Activation ended");
        StartCoroutine(BossAttackRoutine());
    }

    IEnumerator BossAttackRoutine()
    {
        // Each pass starts a fresh copy of this coroutine at its end instead of looping. The phase
        // flag is therefore read anew every pass, and ActivatePhase2 can cut in by stopping all
        // coroutines.
        if (isPhase1)
        {
            yield return new WaitForSeconds(p1TimeBetweenAttacks);
            yield return StartCoroutine(NormalRoutine());
            
        }
        else
        {
            yield return new WaitForSeconds(p2TimeBeforeTransformationRoutine);
            yield return StartCoroutine(TransformationRoutine());
            yield return new WaitForSeconds(p2TimeAfterTransformationRoutine);

            for (int i = 0; i < p2RoutinesBeforeTransformation; i++)
            {
            yield return new WaitForSeconds(p1TimeBetweenAttacks);
                yield return StartCoroutine(NormalRoutine());
            }    
        }

        StartCoroutine(BossAttackRoutine());
    }

    IEnumerator NormalRoutine() 
    {
        SpawnRandomSmallExploders();

        // Waits for the controller to be ready again, so attacks are paced by the spawned wave
        // rather than by a fixed timer.
        yield return new WaitUntil(() => controller.AttackReady);
    }

    /// <summary>
    /// Each step waits on the flag that the next step's guard checks. Inhale sets CanRelease only
    /// after the crunch animation, and ReleaseBalls sets CanInhale itself, so the last wait ends at
    /// once.
    /// </summary>
    IEnumerator TransformationRoutine()
    {
        InhaleBalls();
        yield return new WaitUntil(() => inhale.CanRelease);

        SpawnLasers();
        yield return new WaitUntil(() => laser.CanShoot);

        for (int i = 0; i < p2BombRushCycles; i++)
        {
            SpawnBombRushSmallExploders();
            yield return new WaitUntil(() => controller.AttackReady);
        }

        ReleaseBalls();
        yield return new WaitUntil(() => inhale.CanInhale);
    }

    /// <summary>
    /// Each spawn and attack helper below starts its action only when its component reports ready;
    /// otherwise it only logs.
    /// </summary>
    public void SpawnRandomSmallExploders()
    {
        if (controller.AttackReady)
        {
            controller.SpawnRandom();
        }
        else { Debug.Log("Attack not ready yet"); }
    }

    public void SpawnBombRushSmallExploders()
    {
        if (controller.AttackReady)
        {
            controller.SpawnBombRush();
        }
        else { Debug.Log("Attack not ready yet"); }
    }
    public void InhaleBalls()
    {
        if (inhale.CanInhale)
        {
            inhale.Inhale();
        }
        else { Debug.Log("Attack not ready yet"); }
    }

    public void ReleaseBalls()
    {
        if (inhale.CanRelease)
        {
            inhale.ReleaseBalls();
        }
        else { Debug.Log("Attack not ready yet"); }
    }

    public void SpawnLasers()
    {
        if(laser.CanShoot)
        {
            laser.StartShootRoutine();
        }
        else { Debug.Log("Attack not ready yet"); }
    }

    public void ActivatePhase2()
    {
        // StopAllCoroutines ends the attack loop and any routine started on this component, but
        // coroutines running on the inhale and laser components keep going.
        StopAllCoroutines();
        isPhase1 = false;
        StartCoroutine(BossAttackRoutine());

        // Each phase change and each rage start adds one to the controller's minimum attackers,
        // capped at 5.
        if(controller.minAttackingEnemies < 5)
        {
            controller.minAttackingEnemies++;
        }
    }
    public void HandleDeath()
    {
        _soundController.PlayDeathSound();

        headCollider.enabled = false;
        _stressVeignObject.SetActive(false);
        Effector.Instance.CamShake(2f, 3f, 3f);

        controller.Die();
        laser.CancelLasers();

        // This must come before DelayedDestruction is started, or that coroutine would be stopped
        // too.
        StopAllCoroutines();

        gears.speed = 0.5f;
        boss.SetTrigger(TRIGGER_DEATH);

        StartCoroutine(DelayedDestruction(1.5f));
    }

    IEnumerator DelayedDestruction(float delay)
    {
        yield return new WaitForSeconds(delay);

        float fallDuration = 0.9f;

        // Both tweens run on their own while the loop below places explosions, so the head falls
        // through them.
        head.DOLocalMove(new Vector2(0, -7f), fallDuration).SetEase(Ease.InQuad);
        head.DORotate(new Vector3(0, 0, -80f), fallDuration).SetEase(Ease.InQuad);

        int count = 0;
        int explosionsWhileFalling = 4;
        Vector3 offset;
        GameObject explosion;
        // Four explosions spaced 0.9 / 4 = 0.225 s apart cover the fall. An empty pool still
        // advances the count, so the loop always ends.
        while (count != explosionsWhileFalling)
        {
            explosion = GetPooledExplosion();
            if (explosion != null)
            {
                // Random.Range with int arguments excludes the max, so the offsets are whole
                // numbers from -2 to 1 in X and -1 or 0 in Y.
                offset = new Vector2(Random.Range(-2, 2), Random.Range(-1 , 1));
                explosion.transform.position = head.position + offset;
                explosion.SetActive(true);
            }
            count++;
            yield return new WaitForSeconds(fallDuration / explosionsWhileFalling);
        }

        bigExplosion.transform.position = head.position + Vector3.up;
        bigExplosion.SetActive(true);
        deathRemainders.SetActive(true);

        // Invoke looks the method up by name, so renaming SwitchToDestroyedHead requires changing
        // this string too.
        Invoke("SwitchToDestroyedHead", 0.1f);

        Vector3[] offsets = new Vector3[]
        {
            new Vector2(-2.5f, 0.35f),
            new Vector2(2.5f, 1),
            new Vector2(-1, 1.3f),
        };
        count = 0;
        // Places three explosions at the fixed offsets, one every 0.15 s; count indexes the
        // three-element array.
        while (count != 3)
        {
            explosion = GetPooledExplosion();
            if (explosion != null)
            {
                offset = new Vector2(Random.Range(-3, 3), Random.Range(-0.5f, 0.5f));
                explosion.transform.position = head.position + Vector3.up * .5f + offsets[count];
                explosion.SetActive(true);
            }
            count++;
            yield return new WaitForSeconds(0.15f);
        }

        ((StageController)AbstractStageController.Instance).RunFinish();
    }

    /// <summary>
    /// Returns the first inactive child of the pool, or null with a warning when all are active;
    /// callers skip the spawn on null.
    /// </summary>
    GameObject GetPooledExplosion()
    {
        for (int i = 0; i < explosionPool.childCount; i++)
        {
            GameObject pooledExplosion = explosionPool.GetChild(i).gameObject;
            if (!pooledExplosion.activeSelf)
            {
                return pooledExplosion;
            }
        }

        Debug.LogWarning("not enough explosions pooled!");
        return null;
    }

    void SwitchToDestroyedHead()
    {
        headSR.enabled = false;
        headDestroyedSR.enabled = true;
    }

    public void InstaKill_INSPECTORBUTTON()
    {
        GetComponent<Boss.BossMainHealth>().DecreaseHealth(5000, true);
    }

    /// <summary>
    /// Stun has no effect on this boss.
    /// </summary>
    protected override void StunStart(){}
    protected override void StunEnd(){}
    /// <summary>
    /// This multiplies with any difficulty cut: a 4 s gap cut by 20% to 3.2 s becomes 1.6 s at the
    /// default 0.5.
    /// </summary>
    protected override void RageModeStart()
    {
        p1TimeBetweenAttacks *= p1TimeBetweenAttacksMultiply;
        laser.ChangeTimeBetweenShots(p2TimeBetweenShotsMultiply);
        p2BombRushCycles = p2newBombRushCycles;

        controller.StartRageMode(p2newMaxAppearDuration, p2newMinAppearDuration);

        if (controller.minAttackingEnemies < 5)
        {
            controller.minAttackingEnemies++;
        }
    }

    protected override void ApplyIndividualDifficultyScales()
    {
        // Without a stage controller, no difficulty scaling is applied.
        if (abstractStageController == null)
        {
            return;
        }
        
        // Treated as a percent. For example, a scale of 5 at level 4 gives 20, which cuts the
        // attack gap and the gap between laser shots by 20%. At 100 or more the gaps reach zero or
        // go negative.
        var enemyMultiplierValue = abstractStageController.difficultyStats.AttackCooldownScale * 
                                   abstractStageController.EnemyLevel;
        
        if (enemyMultiplierValue > 100)
        {
            Debug.LogWarning("Cooldown Downscale is over 100 Percent");
        }

        p1TimeBetweenAttacks -= p1TimeBetweenAttacks / 100 * enemyMultiplierValue;
        laser.ChangeTimeBetweenShots(1 - enemyMultiplierValue / 100);
            
    }
}
