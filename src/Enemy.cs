/*
 * Shared base for enemy behaviours: a subclass calls Init once at start, which caches the stage
 * controller, schedules rage mode on a difficulty-shortened timer when enabled, then runs the
 * subclass's difficulty hook. StunMe stacks stuns with a shrinking factor and schedules Unstun,
 * and the abstract hooks let each subclass react to stun start, stun end and rage start.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

public abstract class Enemy : MonoBehaviour
{
    public bool _useRageMode;

    [SerializeField] protected GameObject _stressVeignObject;

    [SerializeField] UnityEvent ragemodeStart;

    [SerializeField] float _timeTillRageMode = 30f;

    protected AbstractStageController abstractStageController;
    protected SpriteRenderer _spriteRenderer;

    protected ParticleSystem[] _particleSystem;

    /// <summary>
    /// Multiplier on extra stun time while already stunned; each StunMe multiplies it by 0.8 and
    /// Unstun puts it back to 1.
    /// </summary>
    protected float _stunFactor = 1f;
    protected float _stunTime;
    protected float _stunStart;

    protected abstract void StunStart();
    protected abstract void StunEnd();
    protected abstract void RageModeStart();
    protected abstract void ApplyIndividualDifficultyScales();

    protected void Init()
    {
        abstractStageController = AbstractStageController.Instance;
        if (_useRageMode)
        {
            _spriteRenderer = GetComponentInChildren<SpriteRenderer>();

            // Each enemy level takes RageModeTimerScale percent off the timer: 30 s with scale 2
            // at level 3 gives 30 - 30/100*2*3 = 28.2 s.
            _timeTillRageMode -= abstractStageController == null
                ? 0
                : _timeTillRageMode / 100 * abstractStageController.difficultyStats.RageModeTimerScale *
                  abstractStageController.EnemyLevel;
            Invoke(nameof(EnterRageMode), _timeTillRageMode);
        }

        ApplyIndividualDifficultyScales();
    }

    public void StunMe(float duration)
    {
        if (_stunTime > 0)
        {
            // Remaining time plus the damped new duration: stunned for 2 s at t=0, then for 2 s
            // again at t=1, gives 2 + 2*0.8 - 1 = 2.6 s counted from t=1.
            _stunTime += duration * _stunFactor - (Time.time - _stunStart);
            _stunStart = Time.time;
        }
        else if (_stunTime == 0)
        {
            _stunStart = Time.time;
            _stunTime += duration;
        }

        _stunFactor *= 0.8f;
        // Cancelling first means only the latest total ends the stun.
        CancelInvoke(nameof(Unstun));
        Invoke(nameof(Unstun), _stunTime);
        Debug.Log("stuntime: " + _stunTime);

        StunStart();
    }

    void Unstun()
    {
        _stunFactor = 1f;
        _stunStart = 0;
        _stunTime = 0;
        StunEnd();
    }

    protected void EnterRageMode()
    {
        if (_spriteRenderer == null)
        {
            _spriteRenderer = GetComponentInChildren<SpriteRenderer>();
        }

        _particleSystem = GetComponentsInChildren<ParticleSystem>();

        foreach (ParticleSystem p in _particleSystem)
        {
            if (p.CompareTag("Rage"))
            {
                p.Play();
            }
        }

        Material mat = _spriteRenderer.material;
        if (mat != null)
        {
            mat.SetFloat("_ColorRampBlend", 0.3f);
        }
        else
        {
            Debug.LogError("EnterRageMode: No Material found!");
        }

        if (_stressVeignObject != null)
        {
            _stressVeignObject.SetActive(true);
        }
        else
        {
            Debug.LogError("EnterRageMode: No StressVeignObject found!");
        }

        //invoke enemyRagemodeStart Events 
        RageModeStart();
        ragemodeStart.Invoke();
    }
}
