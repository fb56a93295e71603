/*
 * Polls a circle around this object every frame and raises HandleColliderEvent for each
 * overlapping collider with the configured tag. With doSingleDetection on, each collider is
 * reported once per enable period. Reported colliders are tracked in detectedColliders, which
 * OnEnable empties.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class BallDetector : MonoBehaviour
{
    [SerializeField] private string detectionTag = "Ball";
    [SerializeField] private float detectionRadius = 1.3f;
    [SerializeField] private UnityEvent<Collider2D> HandleColliderEvent;
    [SerializeField] private bool doSingleDetection;
    Collider2D[] colliders;
    List<Collider2D> detectedColliders;

    private void OnEnable()
    {
        if (doSingleDetection)
        {
            if (detectedColliders != null) 
            {
                // Re-enabling the component clears the memory, so a collider reported before can
                // be reported again.
                detectedColliders.Clear();
            }
            else
            {
                detectedColliders = new List<Collider2D>();
            }
        }
    }

    private void Update()
    {
        // The query covers every collider in the radius, whatever its tag; filtering by tag
        // happens in the loop.
        colliders = Physics2D.OverlapCircleAll(transform.position, detectionRadius);

        foreach (Collider2D col in colliders)
        {
            if (col.CompareTag(detectionTag))
            {
                if (doSingleDetection)
                {
                    if (!detectedColliders.Contains(col))
                    {
                        detectedColliders.Add(col);
                        // The collider is recorded before the event fires, so later frames skip it
                        // while it stays inside the circle.
                        HandleColliderEvent?.Invoke(col);
                    }
                }
                else
                {
                    // Without single detection, a collider is reported on every frame that it
                    // overlaps the circle.
                    HandleColliderEvent?.Invoke(col);
                }
                
            }
        }
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(transform.position, detectionRadius);
    }
}
