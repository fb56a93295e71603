/*
 * Draws a green wire box of the given size at this object's position in the editor; it has no
 * runtime behaviour.
 */
using UnityEngine;

public class RoomCamPosition : MonoBehaviour
{
    [SerializeField] Vector3 size = new Vector3();
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawWireCube(transform.position, size);
    }
}
