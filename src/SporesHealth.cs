/*
 * Replaces the health decrease with raising hitEvent; the damage value and both flags are not
 * used.
 */
using UnityEngine.Events;
using UnityEngine;
public class SporesHealth : MonsterHealth
{
    [Header("Events")]
    [SerializeField] private UnityEvent hitEvent;

    public override void DecreaseHealth(int value, bool isCriticalHit, bool hitEffects)
    {
        hitEvent?.Invoke();
    }
}
