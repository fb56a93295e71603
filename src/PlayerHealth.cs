/*
 * Tracks the player's hit points and turns each hit into one outcome: a used-up damage shield, a
 * dodge, damage with knockback and a hit flash, or death. Start takes current and maximum health
 * from the PlayerBehaviour stats. Every later change is pushed to the HUD, the red border, the
 * FMOD health parameter and the heartbeat emitter. The three base DecreaseHealth overloads all
 * call the five-argument version, which opens a timed invulnerability window through
 * MakeInviolable and MakeViolable. Static events announce hits and death to other code.
 */
using System;
using UnityEngine;
using FMODUnity;

/// <summary>
/// Handles player health and its related object
/// </summary>
public class PlayerHealth : Health
{
    [SerializeField] private Renderer shader;
    [SerializeField] private ParticleSystem ps;
    /// <summary>
    /// Taken from Renderer.material, which gives this renderer its own material instance, so
    /// setting _HitEffectBlend flashes only this player.
    /// </summary>
    private Material mat;
    /// <summary>
    /// One-shot shield: the next DecreaseHealth clears it, applies knockback and invulnerability,
    /// and deals no damage.
    /// </summary>
    public bool preventDMG;
    /// <summary>
    /// False during the invulnerability window; while false, DecreaseHealth leaves health
    /// unchanged.
    /// </summary>
    public bool Violable = true;
    [SerializeField] private string _playerHealthParameter = "Player_Health";
    /// <summary>
    /// With 2, the heartbeat starts when a hit leaves exactly 2 HP and stops once healing lifts
    /// health to 3.
    /// </summary>
    [SerializeField] private int _heartbeatHealthThreshold = 2;

    IntType _maxHp = null;
    /// <summary>
    /// Holds the same IntType object as the stats' CurrentHealth, so assigning its Value also
    /// updates the stats.
    /// </summary>
    IntType _currentHP = null;

    private PlayerBehaviour playerBehaviour;

    [SerializeField] private EventReference _playerDamageSound;
    [SerializeField] private EventReference _playerDeathSound;
    [SerializeField] private EventReference _playerDodgeSound;

    [SerializeField] private StudioEventEmitter _heartbeatEmitter;

    public static event Action OnPlayerBeforeDeath;
    public static event Action OnPlayerDeath;
    public static event Action OnPlayerHit;
    public override bool IsAlive => CurrentHP.Value > 0;
    public IntType CurrentHP => _currentHP;
    /// <summary>
    /// Runs at the start of every DecreaseHealth call, before the shield, invulnerability and dodge
    /// checks, so it fires even for blocked hits.
    /// </summary>
    public Action OnPlayerBeforeDecreaseHealth;

    private void Awake()
    {
        playerBehaviour = GetComponent<PlayerBehaviour>();
        mat = shader.material;
    }


    private void Start()
    {
        _maxHp = playerBehaviour.Stats.MaxHealth;
        HealthPointsHUD.instance.SetMaxHealthPoints(_maxHp.Value);
        // Demo builds start each scene at full health by overwriting the stored value before it is
        // read below.
        if (StaticSettings.IS_SHOW_DEMO)
        {
            playerBehaviour.Stats.CurrentHealth.Value = playerBehaviour.Stats.MaxHealth.Value;
        }

        _currentHP = playerBehaviour.Stats.CurrentHealth;
        HealthPointsHUD.instance.SetCurrentHP(_currentHP.Value);
        RedBorderManager.Instance?.SetHealth(_currentHP.Value);

        // Keeps the FMOD global parameter in step with health so the audio can react to it.
        RuntimeManager.StudioSystem.setParameterByName(_playerHealthParameter, _currentHP.Value);

        if (_currentHP.Value <= _heartbeatHealthThreshold)
        {
            _heartbeatEmitter.Play();
        }
    }

    public override void IncreaseHealth(int value)
    {
        // Clamped to 0..max, e.g. 3 + 4 with max 5 gives 5; a negative value lowers health but
        // never below 0.
        _currentHP.Value = Mathf.Clamp(_currentHP.Value + value, 0, _maxHp.Value);
        HealthPointsHUD.instance.SetCurrentHP(_currentHP.Value);
        RedBorderManager.Instance?.SetHealth(_currentHP.Value);
        RuntimeManager.StudioSystem.setParameterByName(_playerHealthParameter, _currentHP.Value);

        // Healing stops the heartbeat only once health is strictly above the threshold.
        if (_currentHP.Value > _heartbeatHealthThreshold)
        {
            _heartbeatEmitter.Stop();
        }
    }

    public void DecreaseHealth(int value, Vector3 direction, float power, bool hitEffects = true, bool dodgeable = true)
    {
        OnPlayerBeforeDecreaseHealth?.Invoke();

        if (preventDMG)
        {
            preventDMG = false;
            MakeInviolable();
            if (power != 0)
            {
                PlayerBehaviour.Instance.KnockbackPlayer(direction, power);
            }
            return;
        }

        // The window opens before the dodge roll, so a dodged hit also grants invulnerability.
        if (Violable)
        {
            MakeInviolable();

            // Undodgeable hits skip the roll; a dodge costs no health and returns before the
            // heartbeat check.
            if (dodgeable && IsDodge())
            {
                playerBehaviour.PlayerDodge = true;
                playerBehaviour.InvokeDodge();
                RuntimeManager.PlayOneShotAttached(_playerDodgeSound, this.gameObject);
                return;
            }
            else
            {
                // Clamped so overkill stops at 0, e.g. a hit of 3 at 1 HP gives 0.
                _currentHP.Value = Mathf.Clamp(_currentHP.Value - value, 0, _maxHp.Value);
                HealthPointsHUD.instance.SetCurrentHP(_currentHP.Value);
                RedBorderManager.Instance?.SetHealth(_currentHP.Value);
                RedBorderManager.Instance?.Hit();

                RuntimeManager.StudioSystem.setParameterByName(_playerHealthParameter, _currentHP.Value);

                // OnPlayerBeforeDeath listeners run while the player still exists, before Die
                // destroys it.
                if (_currentHP.Value == 0)
                {
                    OnPlayerBeforeDeath?.Invoke();
                }

                if (_currentHP.Value == 0)
                {
                    Die();
                }
                else
                {
                    RuntimeManager.PlayOneShot(_playerDamageSound, transform.position);

                    if (power != 0)
                    {
                        PlayerBehaviour.Instance.KnockbackPlayer(direction, power);
                    }
                    // Turns the flash on; Invoke calls DeactivateHitEffect by name 0.5 s later to
                    // turn it off.
                    mat.SetFloat("_HitEffectBlend", 1);
                    Invoke("DeactivateHitEffect", 0.5f);
                    playerBehaviour.PlayerHit = true;
                    OnPlayerHit?.Invoke();
                }
            }
        }

        // Reached by every path that does not return, including hits ignored while inviolable; the
        // heartbeat starts only when health equals the threshold exactly.
        if (_currentHP.Value == _heartbeatHealthThreshold)
        {
            _heartbeatEmitter.Play();
        }
    }

    /// <summary>
    /// These base overloads always allow dodging; the ones without a direction pass zero power, so
    /// no knockback is applied.
    /// </summary>
    public override void DecreaseHealth(int value, Vector3 direction, float power, bool hitEffects = true)
    {
        DecreaseHealth(value, direction, power, hitEffects, true);
    }

    public override void DecreaseHealth(int value, bool hitEffects = true)
    {
        DecreaseHealth(value, Vector3.zero, 0, hitEffects, true);
    }

    public override void DecreaseHealth(int value, bool isCriticalHit, bool hitEffects)
    {
        DecreaseHealth(value, Vector3.zero, 0, hitEffects, true);
    }

    public override void Die()
    {
        RuntimeManager.PlayOneShot(_playerDeathSound);

        _heartbeatEmitter.Stop();
        ((StageController)StageController.Instance).CharacterDead();
        ps.Play();
        // Destroy is deferred, so detaching the particle object afterwards keeps it from going
        // down with the player; it is removed 10 s later.
        Destroy(ps.gameObject, 10);
        ps.gameObject.transform.SetParent(null);
        Debug.Log("Player Dead");

        // Raised before Destroy(gameObject), so subscribers still see this object.
        OnPlayerDeath?.Invoke();
        Destroy(gameObject);
    }

    public override GameObject GetMainObject()
    {
        return gameObject;
    }

    private void DeactivateHitEffect()
    {
        mat.SetFloat("_HitEffectBlend", 0);
    }


    private bool IsDodge()
    {
        // Random.Range with ints yields 0..99, so Dodge acts as a percent: 25 dodges on 25 of 100
        // rolls, 0 never dodges, 100 or more always does.
        return UnityEngine.Random.Range(0, 100) < playerBehaviour.Stats.Dodge.Value;
    }

    /// <summary>
    /// Make Player Inviolable for a certain duration
    /// </summary>
    public void MakeInviolable()
    {
        // The half-transparent sprite marks the window; calling this again while inviolable queues
        // another MakeViolable through Invoke.
        Color col = playerBehaviour.AnimationHandler.Renderer.color;
        col.a = 0.5f;
        playerBehaviour.AnimationHandler.Renderer.color = col;

        Violable = false;
        Invoke("MakeViolable", playerBehaviour.ControlSettings.InviolableeDuration);
    }

    /// <summary>
    /// Method For Invoke to able Player to viable nach set time
    /// </summary>
    private void MakeViolable()
    {
        // Restores full opacity and accepts damage again.
        Color col = playerBehaviour.AnimationHandler.Renderer.color;
        col.a = 1;
        playerBehaviour.AnimationHandler.Renderer.color = col;
        Violable = true;
    }

}
