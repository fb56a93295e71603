/*
 * Adds damage that grows with each distinct enemy hit during one damage-mode run; a kick or
 * leaving damage mode clears the combo, the particles and the list of hit enemies.
 */
using System.Collections.Generic;
using UnityEngine;

public class ComboDamage : BallChip
{
    [Header("Effect Settings")]
    [SerializeField] private int AdditionalDamage = 1;

    [SerializeField] private int currentAdditionalDamage;

    [SerializeField] private ParticleSystem particleSystem;

    [SerializeField] private int addedParticleAmount;
    private int currentParticleAmount;

    private List<GameObject> hittedEnemies = new List<GameObject>();

    public override void Setup()
    {
        currentParticleAmount = 0;

        int index = StatNames.IndexOf("damage");
        if (index >= 0)
        {
            AdditionalDamage = StatValues[index];
        }

        currentAdditionalDamage = 0;
    }

    public override void ActionBind()
    {
        // Resetting on Kicked, which Ball raises before applying the new velocity, starts each
        // shot with a fresh combo.
        MyBall.Kicked += OnDamageModeEnd;
        MyBall.LeaveDmgMode += OnDamageModeEnd;
        MyBall.EnemyHit += OnEnemyHit;
    }

    public override void ActionUnBind()
    {
        MyBall.Kicked -= OnDamageModeEnd;
        MyBall.LeaveDmgMode -= OnDamageModeEnd;
        MyBall.EnemyHit -= OnEnemyHit;
    }

    protected void OnEnemyHit(Health health)
    {
        particleSystem.Play();

        currentParticleAmount += addedParticleAmount;

        ParticleSystem.EmissionModule emissionModule = particleSystem.emission;
        emissionModule.rateOverTime = currentParticleAmount;

        // Damage is dealt before the bonus grows, so with AdditionalDamage 2, hitting A, B, A, C
        // deals extra 0, 2, 4, 4 and leaves the bonus at 6.
        health.DecreaseHealth(MyBall.CalculateCritDamage(currentAdditionalDamage, out bool isCrit), isCrit, true);

        // Repeat hits on an enemy already in the list still deal damage and raise the particle
        // rate, but they do not raise the bonus.
        if (hittedEnemies.Contains(health.gameObject))
            return;

        hittedEnemies.Add(health.gameObject);
        currentAdditionalDamage += AdditionalDamage;
    }

    protected void OnDamageModeEnd()
    {
        currentAdditionalDamage = 0;
        hittedEnemies.Clear();

        particleSystem.Stop();
        particleSystem.Clear();

        currentParticleAmount = 0;
    }
}
