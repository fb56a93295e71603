/*
 * Builds bonus damage while the ball stays in damage mode and spends it on the next enemy hit.
 * Charge runs every timeBetweenTicks seconds, adding dmgPerTickCharge and more particles until
 * maxCount charges. A hit deals the bonus through the ball's crit roll and resets it. Leaving
 * damage mode stops the timer, clears the particles and resets as well.
 */
using UnityEngine;

public class ChargeEffect : BallChip
{
    [Header("Effect Settings")]
    [SerializeField] private int dmgPerTickCharge = 1;
    [SerializeField] private int _currentBonusDMG = 0;

    [Header("Effect Settings")]
    [SerializeField] private int maxCount = 3;

    [SerializeField] private float timeBetweenTicks = 0.5f;

    [SerializeField] private ParticleSystem particleSystem;

    [SerializeField] private int addedParticleAmount;
    private int currentParticleAmount;
    private int currentCount;

    public override void Setup()
    {
        currentParticleAmount = 0;
        int index = StatNames.IndexOf("damage");
        if (index >= 0)
        {
            dmgPerTickCharge = StatValues[index];
        }

        index = StatNames.IndexOf("count");
        if (index >= 0)
        {
            maxCount = StatValues[index];
        }
    }

    public override void ActionBind()
    {
        MyBall.EnemyHit += OnEnemyHit;
        MyBall.EnterDmgMode += OnDamageModeStart;
        MyBall.LeaveDmgMode += OnDamageModeEnd;
    }

    public override void ActionUnBind()
    {
        MyBall.EnemyHit -= OnEnemyHit;
        MyBall.EnterDmgMode -= OnDamageModeStart;
        MyBall.LeaveDmgMode -= OnDamageModeEnd;
    }

    private void Charge()
    {
        // Charges beyond maxCount are ignored: with 2 per tick, maxCount 3 and 0.5 seconds, the
        // bonus reaches 6 after 1.5 seconds and stays there.
        if (currentCount < maxCount)
        {
            currentParticleAmount += addedParticleAmount;
            ParticleSystem.EmissionModule emissionModule = particleSystem.emission;
            emissionModule.rateOverTime = currentParticleAmount;
            _currentBonusDMG += dmgPerTickCharge;
            currentCount++;
        }
    }

    private void ResetDMG()
    {
        currentCount = 0;

        currentParticleAmount = 0;
        _currentBonusDMG = 0;
    }

    private void OnEnemyHit(Health health)
    {
        // The bonus is dealt as a separate damage call; a hit before the first charge passes 0.
        health.DecreaseHealth(MyBall.CalculateCritDamage(_currentBonusDMG, out bool isCrit), isCrit, true);
        ResetDMG();
    }

    private void OnDamageModeStart()
    {
        particleSystem.Play();
        // The first charge comes after one full interval, not at once.
        InvokeRepeating("Charge", timeBetweenTicks, timeBetweenTicks);
    }

    private void OnDamageModeEnd()
    {
        particleSystem.Stop();
        particleSystem.Clear();
        CancelInvoke();
        ResetDMG();
    }
}
