/*
 * Finds tagged colliders inside a circle around this object and reports each one through
 * HandleColliderEvent at most once per charge. Charge(true) starts a fresh list and shows the
 * sprite. CheckCollisions uses that list, so it has to follow a Charge(true) call.
 * IncreaseDetectionRadius widens the circle for the next CheckCollisions, which resets the radius
 * to its initial value afterwards.
 */
using UnityEngine;
using UnityEngine.Events;

public class PlayerGravityBallDetector : MonoBehaviour
{
    [SerializeField] private CircleCollider2D aimDirection;
    [SerializeField] private SpriteRenderer sprite;
    [SerializeField] private string detectionTag = "Ball";
    [SerializeField] private float initDetectionRadius = 1.3f;
    private System.Collections.Generic.List<Collider2D> detectedColliders;
    private Collider2D[] colliders;
    [SerializeField] private UnityEvent<Collider2D> HandleColliderEvent;
    private float currentDetectionRadius;
    private void Awake()
    {
        ResetRadius();
    }

    public void Charge(bool charging)
    {
        if (charging)
        {
            detectedColliders = new System.Collections.Generic.List<Collider2D>();
        }
        sprite.enabled = charging;
    }

    public void CheckCollisions()
    {
        colliders = Physics2D.OverlapCircleAll(transform.position, currentDetectionRadius);
        foreach (var col in colliders)
        {
            // Skips colliders already reported during this charge and any collider without
            // detectionTag.
            if (detectedColliders.Contains(col) || !col.CompareTag(detectionTag))
            {
                continue;
            }
            detectedColliders.Add(col);
            HandleColliderEvent?.Invoke(col);
        }
        ResetRadius();
    }
    private void ResetRadius()
    {
        currentDetectionRadius = initDetectionRadius;
        ScaleRadius(currentDetectionRadius);
    }

    public void IncreaseDetectionRadius(float add)
    {
        // Not cumulative: each call sets the radius to the initial value plus add, so 1.3 + 0.7
        // gives a radius of 2 and a 4 × 4 scale.
        currentDetectionRadius = initDetectionRadius + add;
        ScaleRadius(currentDetectionRadius);
    }

    private void ScaleRadius(float radius)
    {
        aimDirection.radius = currentDetectionRadius;
        transform.localScale = new Vector2(2 * currentDetectionRadius, 2 * currentDetectionRadius);
    }
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        // Draws only the initial radius, not the enlarged one.
        Gizmos.DrawWireSphere(transform.position, initDetectionRadius);
    }
}
