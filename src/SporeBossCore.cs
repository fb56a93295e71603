/*
 * Drives one boss core: opening and closing its damage collider, counting damage while open,
 * spores, eye tracking, rank attacks and death. While it is open, damage adds up until
 * healthLoseBeforeClose is reached. The core then closes, stops its spores, makes a top-rank
 * attack and schedules its own reopening after openTime. ResetCurrentLostHealth reopens it, from
 * that timer or from the brain. Each open or close raises OnCoreChanged, which the brain uses to
 * count closed cores. IsAttacking stays true for a whole squint-and-rank sequence so the brain can
 * wait for all cores to finish.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using DG.Tweening;

public class SporeBossCore : Enemy
{
    [Header("Auto Close")]
    [SerializeField] protected int healthLoseBeforeClose = 100;
    [SerializeField] protected float openTime = 30;
    [SerializeField] private float eyeLookRadius = 0.17f;

    [SerializeField] protected Transform smallCore;
    [SerializeField] protected Animator coreAnim;
    [SerializeField] protected Animator plantsAnim;
    [SerializeField] protected Collider2D getDmgColl;

    [SerializeField] protected int currentLostHealth;

    protected BossBodyPartHealth health;
    private bool isDead;

    [Header("Eyes")]
    [SerializeField] private Transform[] eyes;
    private Vector2[] eyeInitialPositions;

    [Header("Spores")]
    [SerializeField] private float sporeDelay;
    [SerializeField] private ParticleSystem[] spores;

    [Header("Ranks")]
    [SerializeField] private SporeRanks topRanks;
    [SerializeField] protected SporeRanks waveRanks;

    [Header("Death")]
    [SerializeField] protected float deathStrength = 0.1f;
    [SerializeField] protected int deathVibrato = 10;
    [SerializeField] protected float deathRandomness = 90f;

    [SerializeField] protected GameObject deathRemains;

    [Header("RageMode")]
    [SerializeField] private float openTimeMultiplier = 0.8f;
    [SerializeField] private float sporesMultiplier = 1.2f;

    [Header("Sounds")]
    [SerializeField] private FMODSporeBossCoreSoundController _soundController;

    protected const string IS_EMITTING = "IsEmitting";
    protected const string IS_CLOSE = "IsClose";
    protected const string IS_SQUINT = "IsSquint";

    public bool IsAttacking { get; protected set; }
    public bool IsCoreOpen { get; private set; }
    public bool IsCoreHPClosed { get; private set; }

    /// <summary>
    /// Raised on every SetCoreActivation call with the new state, even when the state does not
    /// change.
    /// </summary>
    public System.Action<bool> OnCoreChanged;

    protected virtual void Start()
    {
        IsCoreOpen = false;
        getDmgColl.enabled = false;
        coreAnim.SetBool(IS_CLOSE, true);

        deathRemains.SetActive(false);

        health = GetComponent<BossBodyPartHealth>();
        currentLostHealth = 0;
        health.OnDecreaseHealth += UpdateCurrentLostHealth;

        // Rest positions are stored once in world space; EyeLookAtPlayer offsets from them.
        eyeInitialPositions = new Vector2[eyes.Length];
        for (int i = 0; i < eyes.Length; i++)
            eyeInitialPositions[i] = eyes[i].position;
    }

    public void InitRageMode()
    {
        Init();
    }

    protected void UpdateCurrentLostHealth(int damage)
    {
        // Damage counts only while the core is open and not already closed by damage.
        if (!IsCoreOpen || IsCoreHPClosed) return;

        currentLostHealth += damage;
        // With a limit of 100, hits of 60 and 50 make 110, which closes the core.
        if (currentLostHealth >= healthLoseBeforeClose)
        {
            // Set before closing so the brain's handler, called from SetCoreActivation, already
            // sees this core as closed by damage.
            IsCoreHPClosed = true;
            SetCoreActivation(false);

            SetSporesActivation(false);

            health.OnDecreaseHealth -= UpdateCurrentLostHealth;

            // Top-rank attack with a 1-second reverse delay and a 0.3-second start delay. The core
            // is already closed, so it does not squint.
            StartCoroutine(TopRankAttack(1, 0.3f));

            // This timer is what the brain's CancelInvoke drops when all three cores close.
            Invoke("ResetCurrentLostHealth", openTime);
        }
    }

    public void ResetCurrentLostHealth()
    {
        // Repeat calls do nothing, so the damage handler is never added twice, and a dead core
        // never reopens.
        if (!IsCoreHPClosed || isDead) return;
        Debug.Log(name + " RESET CURRENT LOST HEALTH");

        currentLostHealth = 0;

        health.OnDecreaseHealth += UpdateCurrentLostHealth;

        SetSporesActivation(true);
        SetCoreActivation(true);

        // Cleared last, so listeners to OnCoreChanged still see the core as closed by damage
        // during the reopen.
        IsCoreHPClosed = false;
    }

    public virtual void SetCoreActivation(bool isActive)
    {
        // The open and close eye sounds play only on a real state change; the start sounds play on
        // every call.
        if (IsCoreOpen && !isActive)
        {
            _soundController.PlayCloseEyesSound();
        }
        else if (!IsCoreOpen&& isActive)
        {
            _soundController.PlayOpenEyesSound();
        }

        _soundController.PlayStartSounds();
        getDmgColl.enabled = isActive;
        coreAnim.SetBool(IS_CLOSE, !isActive);

        IsCoreOpen = isActive;

        OnCoreChanged?.Invoke(isActive);
    }

    public IEnumerator TopRankAttack(float reverseDelay, float startDelay)
    {
        IsAttacking = true;
        // Squint Start
        bool isSquiting = false;
        if (IsCoreOpen)
        {
            coreAnim.SetBool(IS_SQUINT, true);
            // Remembered so the squint is undone only if it was started, even if the core opens or
            // closes during the attack.
            isSquiting = true;
            _soundController.PlayNarrowEyesSound();
        }

        // Rank Attack
        if (startDelay > 0)
        {
            yield return new WaitForSeconds(startDelay);
        }

        // The order is squint, optional start delay, attack, reverse delay, end of squint,
        // reverse.
        yield return StartCoroutine(topRanks.AttackRoutine());

        // Squint End and Ranks Reverse
        yield return new WaitForSeconds(reverseDelay);

        if (isSquiting)
        {
            coreAnim.SetBool(IS_SQUINT, false);
        }

        yield return StartCoroutine(topRanks.ReverseRoutine());

        IsAttacking = false;
    }

    public virtual IEnumerator WaveRankAttack(float reverseDelay)
    {

        IsAttacking = true;
        // Squint Start
        bool isSquiting = false;
        if (IsCoreOpen)
        {
            coreAnim.SetBool(IS_SQUINT, true);
            isSquiting = true;
            _soundController.PlayNarrowEyesSound();
        }

        // Rank Attack
        yield return StartCoroutine(waveRanks.AttackRoutine());

        // Squint End and Ranks Reverse
        yield return new WaitForSeconds(reverseDelay);

        if (isSquiting)
        {
            coreAnim.SetBool(IS_SQUINT, false);
        }

        yield return StartCoroutine(waveRanks.ReverseRoutine());

        IsAttacking = false;
    }

    public void SetSporesActivation(bool isActive)
    {
        // The plants' emitting animation and every spore particle system follow the same flag.
        plantsAnim.SetBool(IS_EMITTING, isActive);

        foreach (var particleSystem in spores)
        {
            if (isActive)
                particleSystem.Play();
            else
                particleSystem.Stop();
        }
    }

    public void EyeLookAtPlayer(Vector2 playerPosition)
    {
        for (int i = 0; i < eyes.Length; i++)
        {
            var dir = playerPosition - eyeInitialPositions[i];
            // Clamps each eye's offset to eyeLookRadius. With radius 0.17 and the player 2 units
            // right, the eye moves 0.17 right; within 0.17 it sits on the player position.
            dir = Vector3.ClampMagnitude(dir, eyeLookRadius);
            eyes[i].position = (Vector3)(eyeInitialPositions[i] + dir);
        }
    }

    public void ResetEyes()
    {
        for (int i = 0; i < eyes.Length; i++)
        {
            eyes[i].position = eyeInitialPositions[i];
        }
    }

    public virtual void Die(float deathDuration)
    {
        // Clears the pending reopen timer and any running attack before the core closes.
        CancelInvoke();
        StopAllCoroutines();

        // Set first so ResetCurrentLostHealth can no longer reopen the core.
        isDead = true;
        _stressVeignObject.SetActive(false);

        SetSporesActivation(false);
        SetCoreActivation(false);

        waveRanks.gameObject.SetActive(false);
        topRanks.gameObject.SetActive(false);
        foreach (var transform in eyes)
        {
            transform.gameObject.SetActive(false);
        }

        _soundController.PlayDeathBuildupSound();
        // The small core shakes for deathDuration, then plays the burst sound and is swapped for
        // its remains.
        smallCore.DOShakePosition(deathDuration, deathStrength, deathVibrato, deathRandomness).OnComplete(() =>
        {
            _soundController.PlayDeathBurstSound();
            smallCore.gameObject.SetActive(false);
            deathRemains.SetActive(true);
        });
    }

    protected override void StunStart()
    {
    }

    protected override void StunEnd()
    {
    }

    protected override void RageModeStart()
    {
        // With the default multipliers, 30 seconds of open time becomes 24, and every spore
        // emission rate is scaled by 1.2.
        openTime *= openTimeMultiplier;

        foreach (var particleSystem in spores)
        {
            var emission = particleSystem.emission;
            emission.rateOverTimeMultiplier *= sporesMultiplier;
        }
    }

    protected override void ApplyIndividualDifficultyScales()
    {
    }

    private void OnDrawGizmosSelected()
    {
        // Draws each eye's look radius around its current position when the object is selected.
        if (!eyes.Any())
            return;

        Gizmos.color = Color.red;
        for (int i = 0; i < eyes.Length; i++)
        {
            Gizmos.DrawWireSphere(eyes[i].position, eyeLookRadius);
        }
    }
}
