/*
 * Casts a ray along the object's local down axis and stores where it hits a wall-layer surface,
 * the surface normal and a direction along the surface. Gizmos draw the ray, the normal and that
 * surface direction. UpdateRay has to be called from outside, and until the next hit the values
 * from the last hit stay in place.
 */
using UnityEngine;

public class NormalRay:MonoBehaviour
{
    [SerializeField] protected LayerMask wallLayer;

    [field: SerializeField] public bool IsHit { get; protected set; }
    [SerializeField] protected float rayLength = 100;
    
    protected Vector3 gizmoStart;
    protected Vector3 gizmoDirection;
    protected Vector3 parralelleStart;
    protected Vector3 parralelleDirection;

    /// <summary>
    /// This is the last hit's surface normal. It is not cleared when a later cast misses.
    /// </summary>
    public Vector3 NormalDirection => gizmoDirection;

    public virtual void UpdateRay()
    {
        RaycastHit2D hit = Physics2D.Raycast(transform.position, -transform.up, rayLength, wallLayer);

        IsHit = hit.collider != null;
        if (IsHit)
        {
            gizmoStart = hit.point;
            gizmoDirection = hit.normal;
            // Rotates the normal 90° counter-clockwise, (x, y) to (-y, x). A floor normal of (0,
            // 1) gives (-1, 0).
            parralelleDirection = new Vector2(-gizmoDirection.y, gizmoDirection.x);
            // The tangent is reversed only when it points against the cast direction. A tangent
            // exactly perpendicular to the ray, as on a floor under an upright object, keeps its
            // sign.
            if (Vector2.Dot(parralelleDirection, -transform.up) < 0)
            {
                parralelleDirection *= -1;
            }
            // The normal from the hit is unit length, so this start point sits one unit off the
            // surface.
            parralelleStart = gizmoStart + gizmoDirection;
        }
    }

    void OnDrawGizmos()
    {
        // Draw Raycast
        Gizmos.color = Color.red;
        Gizmos.DrawLine(transform.position, transform.position - transform.up * rayLength);
        
        // Draw normal of raycast
        Gizmos.color = Color.green;
        Gizmos.DrawLine(gizmoStart, gizmoStart + gizmoDirection.normalized * rayLength);
        
        // Draw parallel normal of raycast
        Gizmos.color = Color.blue;
        Gizmos.DrawLine(parralelleStart, parralelleStart + parralelleDirection.normalized * rayLength);
    }
    
}
