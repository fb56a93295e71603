using System;

/// <summary>
/// Energy line between two balls with a fixed damage; it reports every enemy hit.
/// </summary>
public class EnergyLineBall : EnergyLine
{
    public int damage;
    public Action OnEnemyHit;

    protected override int GetDamage(out bool isCrit)
    {
        isCrit = false;
        return damage;
    }

    protected override void EnemyHit()
    {
        OnEnemyHit?.Invoke();
    }
}
