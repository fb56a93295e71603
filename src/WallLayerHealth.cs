/*
 * Tracks hit points for a wall layer, scaled by stage difficulty, and pushes each change to a
 * UnityEvent and a boss health bar. Reaching zero plays a sound and raises OnDeath, which
 * WallLayer uses to kill the layer.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using FMODUnity;

public class WallLayerHealth : Health
{
    public int maxHP = 10;
    private int _currentHP;

    [SerializeField] UnityEvent<float> hpPercentChange;
    Image healthbar;

    [SerializeField, Space] private StudioEventEmitter _destroySound;

    public Action OnDeath;

    public override bool IsAlive => _currentHP > 0;

    protected virtual void Start()
    {
        AbstractStageController currentController = AbstractStageController.Instance;
        // Adds HpScale × EnemyLevel² percent: 10 HP with scale 10 at level 2 gains
        // (int)(10/100*10*4) = 4, giving 14.
        maxHP += (currentController == null) ? 0 : (int)(maxHP/100f * currentController.difficultyStats.HpScale * (currentController.EnemyLevel * currentController.EnemyLevel));

        _currentHP = maxHP;

        EnemyEvents.InvokeOnSpawn(transform);

        healthbar = FindObjectOfType<WallBossHealthBars>().GetHealthbar();
    }

    public override void IncreaseHealth(int value)
    {
        Debug.LogError("not implemented");
    }

    public override void DecreaseHealth(int value, bool hitEffects = true)
    {
        DecreaseHealth(value, false, hitEffects);
    }

    public override void DecreaseHealth(int value, Vector3 direction, float power, bool hitEffects = true)
    {
        DecreaseHealth(value, false, hitEffects);
    }

    public override void DecreaseHealth(int value, bool isCriticalHit, bool hitEffects)
    {
        if (value <= 0)
            return;

        if (_currentHP > 0)
        {
            if (hitEffects)
            {
                Effector.Instance.CamShake(0.15f, 6f, 6f);
            }

            // Damage is scaled by dmgMultiply and truncated, then clamped so HP never drops below
            // 0. Die runs before the bar updates, so the bar then shows 0.
            value = (int)(value * dmgMultiply);

            _currentHP = Mathf.Clamp(_currentHP - value, 0, maxHP);
            if (_currentHP == 0)
            {
                Die();
            }

            float hpPercent = (float)_currentHP / (float)maxHP;
            hpPercentChange.Invoke(hpPercent);
            healthbar.fillAmount = hpPercent;
        }
        // Runs outside the HP check, so a hit on a dead layer still shows its number.
        DmgTextHandler.instance.DropText(value.ToString(), transform.position, isCriticalHit);
    }

    public override void Die()
    {
        _destroySound?.Play();

        OnDeath?.Invoke();

        EnemyEvents.InvokeOnDeath(transform);
    }

    public override GameObject GetMainObject()
    {
        return this.gameObject;
    }
}
