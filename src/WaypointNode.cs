using UnityEngine;

/// <summary>
/// A path point for the boss; its type selects the action on arrival.
/// </summary>
public class WaypointNode : MonoBehaviour
{
    /// <summary>
    /// Type of action which should be executed when boss reaches this node.
    /// </summary>
    public WaypointNodeType type;

    /// <summary>
    /// Optional teleport offset for boss can move to specific position while teleporting.
    /// </summary>
    public Vector2 teleportOffset;

    private void OnDrawGizmosSelected()
    {
        // Don't draw teleport offset line if there is none
        if (teleportOffset == Vector2.zero)
            return;

        Gizmos.color = Color.yellow;
        Gizmos.DrawLine(transform.position, transform.position + (Vector3)teleportOffset);
    }
}
