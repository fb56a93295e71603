/*
 * Tracks one slime's hit points, scaled by difficulty in Start, and ignores all damage while
 * isInviolable is set. Each hit also shrinks a health bar shared through the parent organiser by
 * that hit's share of the boss's total HP across all generations. Reaching zero runs Die, which
 * plays effects and fires the inspector event, the OnDeath action the organiser uses to split or
 * remove the slime, and the global death event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using FMODUnity;

public class BossSlimeHealth : Health
{
    public override bool IsAlive => _currentHP > 0;

    public int maxHP = 10;
    /// <summary>
    /// Copied from the organiser once, in Start, and used as the divisor for health bar shares.
    /// </summary>
    private int accumulatedHealth;

    public bool isInviolable = false;

    private int _currentHP;

    [SerializeField] private UnityEvent<float> hpPercentChange;
    [SerializeField] private UnityEvent onDeath;

    public Action OnDeath;

    private Image healthbar = null;

    [Space]
    [SerializeField] private StudioEventEmitter _destroySound;
    // Visuals
    [SerializeField] private Color enemyColor;
    [SerializeField] private int rowIndex;

    [SerializeField] private SpriteRenderer spriteRenderer;
    [SerializeField] private float FadeTimeMultiplier;

    protected virtual void Start()
    {
        AbstractStageController tempAbstractStageControllerRef = AbstractStageController.Instance;
        // Adds a percentage that grows with the square of the enemy level, e.g. 10 HP with an
        // HpScale of 5 at level 2 gives 10 + 10/100 * 5 * 4 = 12.
        this.maxHP += tempAbstractStageControllerRef == null ? 0 : (int)(this.maxHP / 100f * tempAbstractStageControllerRef.difficultyStats.HpScale * (tempAbstractStageControllerRef.EnemyLevel * tempAbstractStageControllerRef.EnemyLevel));
        _currentHP = maxHP;
        EnemyEvents.InvokeOnSpawn(transform);
        // Requires the direct parent to carry a BossSlimeOrganisator.
        BossSlimeOrganisator organisator = transform.parent.GetComponent<BossSlimeOrganisator>();
        healthbar = organisator.healthbar;
        accumulatedHealth = organisator.accumulatedHealth;
    }

    public override void IncreaseHealth(int value)
    {
        Debug.LogError("not implemented");
    }

    public override void DecreaseHealth(int value, bool hitEffects = true)
    {
        if (isInviolable) return;
        // Both overloads forward as non-critical; the knockback direction and power are dropped.
        DecreaseHealth(value, false, hitEffects);
    }

    public override void DecreaseHealth(int value, Vector3 direction, float power, bool hitEffects = true)
    {
        if (isInviolable) return;
        DecreaseHealth(value, false, hitEffects);
    }

    public override void DecreaseHealth(int value, bool isCriticalHit, bool hitEffects)
    {
        if (isInviolable) return;
        if (value <= 0) return;
        if (_currentHP > 0)
        {
            if(hitEffects)
                Effector.Instance.CamShake(0.15f, 6, 6);

            // The cast truncates, e.g. 3 damage with a multiplier of 1.5 gives 4.
            value = (int)(value * dmgMultiply);

            if (_currentHP - value <= 0)
            {
                // Overkill is clamped so value is the HP actually removed, e.g. 5 HP left and a
                // hit of 8 give 5, which keeps the bar share exact.
                value = _currentHP;
                _currentHP = 0;
                Die();
            }
            else
            {
                _currentHP -= value;
            }
            // Sets healtbar and text color
            if (hitEffects)
                Effector.Instance?.Hit(transform.position, enemyColor, rowIndex);

            StartCoroutine(EnemyHit());

            // E.g. 5 damage against a total of 200 lowers the shared bar by 0.025.
            float fillAmount = (float)value / (float)accumulatedHealth; 
            healthbar.fillAmount -= fillAmount;

            float currHpPercentage = (float)_currentHP / (float)maxHP;
            this.hpPercentChange.Invoke(currHpPercentage);
        }

        // Runs even when HP was already zero, then showing the damage before the multiplier.
        DmgTextHandler.instance.DropText(value.ToString(), transform.position, isCriticalHit);
    }

    public override void Die()
    {
        Effector.Instance?.Death(transform.position, enemyColor, rowIndex);
        onDeath.Invoke();
        _destroySound?.Play();

        // Invoked after the effects and the inspector event, so the organiser's split or removal
        // comes last.
        OnDeath?.Invoke();
        EnemyEvents.InvokeOnDeath(transform);
    }

    public override GameObject GetMainObject()
    {
        return gameObject;
    }

    IEnumerator EnemyHit()
    {
        // Reading material gives this renderer its own material, so the flash does not affect
        // other slimes.
        var mat = spriteRenderer.material;
        mat.EnableKeyword("HITEFFECT_ON");
        mat.SetColor("_HitEffectColor", enemyColor);
        mat.SetFloat("_HitEffectBlend", 1);

        while (mat.GetFloat("_HitEffectBlend") > 0)
        {
            yield return null;
            // The blend falls by deltaTime times FadeTimeMultiplier each frame, e.g. a multiplier
            // of 2 fades in 0.5 s; the multiplier must be positive for the loop to end.
            mat.SetFloat("_HitEffectBlend", mat.GetFloat("_HitEffectBlend") - Time.deltaTime * FadeTimeMultiplier);
        }
        mat.DisableKeyword("HITEFFECT_ON");
    }
}
