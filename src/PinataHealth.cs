/*
 * Health for a piñata whose maximum scales with stage difficulty and enemy level, and which
 * ignores hits for its first three seconds. A normal hit emits 20 particles and drops coins based
 * on a tenth of the damage. The killing hit instead drops coins with 5, two items and 50
 * particles, then calls Die. Every hit shakes the camera, shows damage text and plays a sound. Die
 * raises the death events, clears the stage, calls SendTrain(false) and destroys the object;
 * Disabled clears the stage the same way but greys the sprite.
 */
using DG.Tweening;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Event = FMOD.Studio.EVENT_CALLBACK;
using FMODUnity;

public class PinataHealth : Health
{
    public int maxHP = 10;
    [InspectorButton("Die")]
    public bool KillPinata;
    bool hitable;
    int _currentHP;
    [SerializeField] ParticleSystem hitParticle;
    [SerializeField] UnityEvent Death;
    [SerializeField] UnityEvent Disable;
    [SerializeField] float fadeDuration;
    [SerializeField] SpriteRenderer spriteRenderer;
    [SerializeField] EventReference _pinataHitSound;
    public Action OnDeath;

    public override bool IsAlive
    {
        get { return _currentHP > 0; }
    }
    private void Start()
    {
        AbstractStageController stageController = AbstractStageController.Instance;

        // The bonus is maxHP/100 × HpScale × EnemyLevel², truncated; for example, with maxHP 10
        // and HpScale 1, level 3 gives 0.9 → 0, while level 4 gives 1.6 → 1, making 11.
        maxHP += stageController == null ? 0 : (int)(maxHP / 100f * stageController.difficultyStats.HpScale * (stageController.EnemyLevel * stageController.EnemyLevel));
        _currentHP = maxHP;
        // MakeHitable runs after three seconds; until then every hit is ignored.
        Invoke("MakeHitable", 3);
    }

    void MakeHitable()
    {
        hitable = true;
    }

    public override void IncreaseHealth(int value)
    {
        _currentHP = Mathf.Clamp(_currentHP + value, 0, maxHP);
    }

    public override void DecreaseHealth(int value, bool hitEffects = true)
    {
        DecreaseHealth(value, false, hitEffects);
    }

    public override void DecreaseHealth(int value, Vector3 direction, float power, bool hitEffects = true)
    {
        DecreaseHealth(value, hitEffects);
    }

    public override void DecreaseHealth(int value, bool isCriticalHit, bool hitEffects)
    {
        // Zero or negative damage is ignored.
        if (value <= 0 || !hitable)
        {
            return;
        }

        if (_currentHP > 0)
        {
            Debug.Log(gameObject.name + "DecreaseHealth" + value);

            _currentHP = Mathf.Clamp(_currentHP - value, 0, maxHP);
            if (_currentHP == 0)
            {
                DropManager.Instance.CoinDrop(transform.position, 5);
                DropManager.Instance.ItemDrop(transform.position);
                DropManager.Instance.ItemDrop(transform.position);
                hitParticle.Emit(50);
                Die();
            }
            else
            {
                hitParticle.Emit(20);
                // Integer division: a hit of 25 passes 2, and anything under 10 passes 0.
                DropManager.Instance.CoinDrop(transform.position, value / 10);
            }
            // Destroy from Die takes effect at the end of the frame, so the shake, text and sound
            // below still run after the killing hit.
            if (hitEffects)
            {
                Effector.Instance.CamShake(0.15f, 6, 6);
            }
            DmgTextHandler.instance.DropText(value.ToString(), transform.position, isCriticalHit);
            RuntimeManager.PlayOneShotAttached(_pinataHitSound, gameObject);
        }
    }


    public override void Die()
    {
        Death?.Invoke();
        OnDeath?.Invoke();
        // The stage is cleared and the train sent on death, the same as in Disabled.
        AbstractStageController.Instance?.StageClear();
        ((StageController)AbstractStageController.Instance)?.SendTrain(false);
        Destroy(gameObject);
    }


    public void Disabled()
    {
        Disable?.Invoke();
        AbstractStageController.Instance?.StageClear();
        ((StageController)AbstractStageController.Instance)?.SendTrain(false);
        spriteRenderer.DOColor(Color.gray, fadeDuration);
    }

    public override GameObject GetMainObject()
    {
        return gameObject;
    }
}
