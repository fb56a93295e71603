/*
 * Turns hits on one boss body part into damage on the shared main health, which also answers
 * healing, liveness and the main object. All DecreaseHealth overloads lead to the three-argument
 * one, which applies armor and weakness and, while the boss lives, shows a damage number, hit
 * effects and a sprite flash. Die is subscribed to the main health's death action from Start to
 * OnDestroy and plays this part's death effect.
 */
using System;
using System.Collections;
using UnityEngine;

public class BossBodyPartHealth : Health
{
    [SerializeField] 
    private Boss.BossMainHealth bossMainHealth;

    [SerializeField] 
    private int armor;
    
    [SerializeField] 
    private int weakness;

    public Color enemyColor;
    public int rowIndex;
    
    [SerializeField] 
    private float FadeTimeMultiplier = 5f;

    [SerializeField] 
    private SpriteRenderer spriteRenderer;

    public bool isInviolable;

    [Header("Sounds")]
    [SerializeField] 
    private FMODUnity.StudioEventEmitter _damageHitSound;
    
    [SerializeField] 
    private FMODUnity.StudioEventEmitter _damageScreamSound;

    public Action<int> OnDecreaseHealth;
    public override bool IsAlive => bossMainHealth.IsAlive;

    private void Awake()
    {
        // Start subscribes to this health's death action, so it must be found here or assigned in
        // the inspector.
        if (bossMainHealth == null)
        {
            bossMainHealth = GetComponentInParent<Boss.BossMainHealth>();
        }
    }

    void Start()
    {
        bossMainHealth.deathAction += Die;
    }
    
    public override void IncreaseHealth(int value)
    {
        bossMainHealth.IncreaseHealth(value);
    }
    
    public override void DecreaseHealth(int value, bool hitEffects = true)
    {
        if(isInviolable)
        {
            return;
        }

        DecreaseHealth(value, false, hitEffects);
    }

    public override void DecreaseHealth(int value, Vector3 direction, float power, bool hitEffects = true)
    {
        if(isInviolable)
        {
            return;
        }
        DecreaseHealth(value, hitEffects);
    }

    public override void DecreaseHealth(int value, bool isCriticalHit, bool hitEffects)
    {
        if(isInviolable)
        {
            return;
        }
        // Armor is subtracted after the multiplier and weakness is added after clamping: value 10,
        // dmgMultiply 1.5, armor 3 and weakness 2 give (int)(15 - 3) + 2 = 14. A negative result
        // becomes 0 without weakness and the hit is dropped, but a result of exactly 0, including
        // a small negative truncated to 0, still gains the weakness.
        int calculatedValue = (int)(value * dmgMultiply - armor);
        calculatedValue = calculatedValue < 0 ? 0 : calculatedValue + weakness;
        if(calculatedValue <= 0)
        {
            return;
        }

        bossMainHealth.DecreaseHealth(calculatedValue, hitEffects);
        _damageHitSound?.Play();
        _damageScreamSound?.Play();

        // A killing blow skips this feedback and leaves the effects to Die.
        if (bossMainHealth.IsAlive)
        {
            if (weakness > 0)
            {
                isCriticalHit = true;
            }

            // create text, play partilce system
            DmgTextHandler.instance.DropText(calculatedValue + "", transform.position, isCriticalHit);

            if (hitEffects)
            {
                Effector.Instance?.Hit(transform.position, enemyColor, rowIndex);
                StartCoroutine(EnemyHit());
            }

            OnDecreaseHealth?.Invoke(calculatedValue);
        }
    }

    public override void Die()
    {
        Effector.Instance?.Death(transform.position, enemyColor, rowIndex);
    }

    public override GameObject GetMainObject()
    {
        return bossMainHealth.GetMainObject();
    }

    private void OnDestroy()
    {
        bossMainHealth.deathAction -= Die;
    }
    
    IEnumerator EnemyHit()
    {
        // Blend starts at 1 and drops by deltaTime × FadeTimeMultiplier each frame, so it takes
        // about 0.2 s at 5, and then the keyword is turned off.
        Material mat = spriteRenderer.material;
        mat.EnableKeyword("HITEFFECT_ON");
        mat.SetColor("_HitEffectColor", enemyColor);
        mat.SetFloat("_HitEffectBlend", 1);
        
        while(mat.GetFloat("_HitEffectBlend") > 0)
        {
            yield return new Unity.VisualScripting.WaitForNextFrameUnit();
            mat.SetFloat("_HitEffectBlend", mat.GetFloat("_HitEffectBlend") - Time.deltaTime * FadeTimeMultiplier);
        }

         mat.DisableKeyword("HITEFFECT_ON");
    }
}
