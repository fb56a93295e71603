/*
 * Raises a configurable UnityEvent with the touching collider each time the inherited contact
 * check fires, optionally destroying this object right after.
 */
using UnityEngine;
using UnityEngine.Events;

public class EventByContact : PerformByContact
{
    [SerializeField]
    private bool destroyAfterHit;

    [SerializeField]
    UnityEvent<Collider2D> _eventOnContact;


    protected override void Perform(Collider2D other) 
    {
        _eventOnContact?.Invoke(other);
        if (destroyAfterHit)
            Destroy(gameObject);
    }

 
}
