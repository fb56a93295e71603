/*
 * Casts a ray 100 units along the object's right axis against wallLayer each frame and, on a hit,
 * stores the hit point, the surface normal and a direction along the wall. OnDrawGizmos then draws
 * the ray in red, the normal in green and the along-wall direction in blue.
 */
using UnityEngine;

public class NormalRayTest : MonoBehaviour
{
    [SerializeField] private LayerMask wallLayer;

    Vector3 gizmoStart; 
    Vector3 gizmoDirection;

    Vector3 parralelleStart;
    Vector3 parralelleDirection;

    private void Update()
    {
        var hit = Physics2D.Raycast(transform.position, transform.right, 100, wallLayer);
        if (hit.collider != null)
        {
            Debug.Log("Hit" + hit.collider.gameObject.name);

            gizmoStart = hit.point;
            gizmoDirection = hit.normal;
            // Rotates the normal a quarter turn; for example, normal (0,1) gives (-1,0), and if
            // right is (1,0) the dot is -1, so it flips to (1,0).
            parralelleDirection = new Vector2(-gizmoDirection.y, gizmoDirection.x);
            if (Vector2.Dot(parralelleDirection, transform.right) < 0)
            {
                parralelleDirection *= -1;
            }
            parralelleStart = gizmoStart + gizmoDirection;
        }
    }
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawLine(transform.position, transform.position + transform.right * 100);

        Gizmos.color = Color.green;
        Gizmos.DrawLine(gizmoStart, gizmoStart + gizmoDirection * 5);
        
        Gizmos.color = Color.blue;  
        Gizmos.DrawLine(parralelleStart, parralelleStart + parralelleDirection * 3);
    }
}
