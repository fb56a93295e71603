/*
 * Fires the inspector-assigned death event, then runs the base death handling.
 */
using UnityEngine;
using UnityEngine.Events;

public class MonsterEventHealth : MonsterHealth
{
    [Header("Events")]
    [SerializeField] UnityEvent deathEvent;

    public override void Die()
    {
        deathEvent?.Invoke();
        base.Die();
    }
}
