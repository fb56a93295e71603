/*
 * Tracks an enemy's hit points with a difficulty-scaled maximum: every damage overload funnels
 * into the isCriticalHit version, which applies the damage multiplier, flashes the sprites or
 * kills the enemy, reports the new HP fraction and shows floating damage text. Death plays
 * effects, requests loot, raises OnDeath and the global death event, then destroys the object.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using DG.Tweening.Plugins.Options;
using Unity.VisualScripting;
using UnityEngine.Events;

public class MonsterHealth : Health
{
    public int maxHP = 10;
    int _currentHP;

    [SerializeField] UnityEvent<float> hpPercentChange;

    [Space]
    [SerializeField] Color enemyColor;
    [SerializeField] int rowIndex;

    [SerializeField] SpriteRenderer[] spriteRenderers;

    [SerializeField] float FadeTimeMultiplier;

    [Header("Loot")]
    [SerializeField] DropData dropData;
    bool isLootDisabled = false;

    public System.Action OnDeath;

    public override bool IsAlive => _currentHP > 0;

    protected virtual void Start()
    {
        AbstractStageController abstractStageController = AbstractStageController.Instance; 
        
        // HP grows by HpScale percent times the squared enemy level, truncated: 10 HP with scale
        // 10 at level 3 gives 10 + 9 = 19.
        maxHP += abstractStageController == null ? 0 : (int)(maxHP / 100f * abstractStageController.difficultyStats.HpScale * (abstractStageController.EnemyLevel * abstractStageController.EnemyLevel));
        _currentHP = maxHP;
        EnemyEvents.InvokeOnSpawn(transform);
    }

    public override void IncreaseHealth(int value)
    {
        _currentHP = Mathf.Clamp(_currentHP + value, 0, maxHP);
    }

    public override void DecreaseHealth(int value, bool hitEffects = true)
    {
        DecreaseHealth(value, false, hitEffects);
    }

    /// <summary>
    /// Routes to the core overload as a non-critical hit.
    /// </summary>
    public override void DecreaseHealth(int value, Vector3 direction, float power, bool hitEffects = true)
    {
        DecreaseHealth(value, false, hitEffects);
    }

    public override void DecreaseHealth(int value, bool isCriticalHit, bool hitEffects)
    {
        // Zero or negative damage returns before any effect or damage text.
        if (value <= 0) return;

        if (_currentHP > 0)
        {
            if (hitEffects)
            {
                Effector.Instance.CamShake(0.15f, 6f, 6f);
            }

            // Truncated after scaling: 3 damage at multiplier 1.5 deals 4.
            value = (int)(value * dmgMultiply);
            _currentHP = Mathf.Clamp(_currentHP - value, 0, maxHP);

            if (_currentHP == 0)
                Die();
            else {
                if (hitEffects)
                {
                    Effector.Instance?.Hit(transform.position, enemyColor, rowIndex);
                }

                foreach (var sr in spriteRenderers)
                {
                    StartCoroutine(EnemyHit(sr));
                }
            }
            
            // Also fires on the killing hit, reporting 0, since Destroy only takes effect at the
            // end of the frame.
            hpPercentChange.Invoke((float)_currentHP/(float)maxHP);
        }
        // Runs even when HP was already 0, then showing the unscaled value.
        DmgTextHandler.instance.DropText(value.ToString(), transform.position, isCriticalHit);
    }

    public override void Die()
    {
        Debug.Log("Dead");
        Effector.Instance?.Death(transform.position, enemyColor, rowIndex);
        DropManager.Instance.NormalEnemyDrop(transform.position, dropData, isLootDisabled);
        OnDeath?.Invoke();
        EnemyEvents.InvokeOnDeath(transform);
        Destroy(gameObject);
    }

    public void DisableLoot()
    {
        isLootDisabled = true;
    }

    public override GameObject GetMainObject()
    {
        return gameObject;
    }

    IEnumerator EnemyHit(SpriteRenderer sp)
    {
        Material mat = sp.material;
        mat.SetColor("_HitEffectColor", enemyColor);
        mat.SetFloat("_HitEffectBlend", 1);

        // Fades the flash by deltaTime*FadeTimeMultiplier per frame, about 0.25 s at multiplier 4,
        // and finishes at exactly 0.
        while (mat.GetFloat("_HitEffectBlend") > 0)
        {
            yield return new WaitForNextFrameUnit();
            mat.SetFloat("_HitEffectBlend", mat.GetFloat("_HitEffectBlend") - Time.deltaTime*FadeTimeMultiplier);
        }
        mat.SetFloat("_HitEffectBlend", 0);
    }
}
