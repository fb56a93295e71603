/*
 * Base for trigger effects that repeat while a collider with targetTag stays inside, running
 * Perform at most once every repeatRate seconds. lastTrigger starts at 0, so the first Perform
 * waits until Time.time reaches repeatRate.
 */
using UnityEngine;

public abstract class PerformByContact : MonoBehaviour
{
    [SerializeField]
    protected string targetTag = "Player";
    [SerializeField]
    protected float repeatRate = 0.5f;

    private float lastTrigger;

    protected abstract void Perform(Collider2D other);

    protected virtual void OnTriggerStay2D(Collider2D collision)
    {
        if (collision.gameObject.tag.Equals(targetTag))
        {
            // With repeatRate 0.5 and a perform at t=1.0, stays before t=1.5 are ignored.
            if (lastTrigger + repeatRate > Time.time)
            {
                return;
            }
            Perform(collision);
            lastTrigger = Time.time;
        }
    }
}
