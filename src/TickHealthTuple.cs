/*
 * Pairs a Health with a remaining-tick count. Equality compares only the Health reference, so list
 * lookups find an enemy's entry whatever its tick count.
 */
using UnityEngine;

/// <summary>
/// Tuple for applying dmg over time with time checking.
/// </summary>
public class TickHealthTuple
{
    public int ticksLeft;

    public Health health;

    public TickHealthTuple(int ticksLeft, Health health)
    {
        this.ticksLeft = ticksLeft;
        this.health = health;
    }

    public override bool Equals(object obj)
    {
        if (obj == null || GetType() != obj.GetType()) return false;

        // Two tuples with the same health count as equal even when their ticksLeft differ. Any
        // other pair falls back to reference equality.
        if (((TickHealthTuple)obj).health == health) return true;

        return base.Equals(obj);
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    public override string ToString()
    {
        return base.ToString();
    }
}
