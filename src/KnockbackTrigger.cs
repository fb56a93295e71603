/*
 * Sets the velocity of Player- or Ball-tagged bodies that have a collider in the circle, but only
 * when called, and it replaces their earlier velocity rather than adding to it.
 */
using UnityEngine;

/// <summary>
/// Pushes the player and balls in its radius away from its centre.
/// </summary>
public class KnockbackTrigger : MonoBehaviour
{
    [SerializeField] protected float radius = 2f;
    [SerializeField] protected float knockbackForce = 15f;
    [SerializeField] protected LayerMask knockbackLayers = ~0;

    public virtual void KnockbackObjectsInRadius()
    {
        foreach (Collider2D hit in Physics2D.OverlapCircleAll(transform.position, radius, knockbackLayers))
        {
            Rigidbody2D body = hit.GetComponentInParent<Rigidbody2D>();
            if (body != null && (hit.CompareTag("Player") || hit.CompareTag("Ball")))
            {
                Knockback(body.transform);
            }
        }
    }

    protected virtual void Knockback(Transform t)
    {
        Rigidbody2D rb = t.GetComponent<Rigidbody2D>();
        // With force 15, a ball 3 units right of and 4 units above the centre gets velocity (9,
        // 12), and a body exactly at the centre gets zero.
        rb.velocity = ((Vector2)(t.position - transform.position)).normalized * knockbackForce;
    }
}
