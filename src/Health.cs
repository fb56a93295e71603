/*
 * Abstract health contract used by contact damage. The damage overloads differ by a critical flag
 * or by knockback direction and power, and dmgMultiply is a public multiplier that defaults to 1.
 */
using UnityEngine;

public abstract class Health : MonoBehaviour
{
    public abstract bool IsAlive { get; }

    [HideInInspector] public float dmgMultiply = 1f;

    public abstract void IncreaseHealth(int value);

    public abstract void DecreaseHealth(int value, bool hitEffects = true);

    public abstract void DecreaseHealth(int value, bool isCriticalHit, bool hitEffects);

    public abstract void DecreaseHealth(int value, Vector3 direction, float power, bool hitEffects = true);

    public abstract void Die();

    public abstract GameObject GetMainObject();
}
