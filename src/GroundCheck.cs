/*
 * Tests whether a circle at the object's position plus offset overlaps a collider on
 * groundLayerMask. Check must be called to refresh IsGrounded, which keeps its last value between
 * calls. A hit whose tag is in ignoredTags counts as not grounded.
 */
using UnityEngine;

public class GroundCheck : MonoBehaviour
{
    [SerializeField]
    private float groundDetectionRadius = 0.2f;

    [SerializeField]
    private LayerMask groundLayerMask;

    [SerializeField]
    private Vector2 offset;

    [SerializeField]
    private string[] ignoredTags;

    private bool isGrounded;

    public bool IsGrounded { get { return this.isGrounded; } }

    /// <summary>
    /// Set the value of the ground checking
    /// </summary>
    public void Check()
    {
        // OverlapCircle returns a single collider, so the ignored-tag test only sees that one hit
        // and ignores other overlapping ground.
        var hit = Physics2D.OverlapCircle(
            (Vector2)this.transform.position + this.offset, 
            this.groundDetectionRadius, 
            this.groundLayerMask);

        if (hit != null)
        {
            this.isGrounded = true;

            // If hit.tag is one of the ignored tags:
            foreach (var tag in this.ignoredTags)
            {
                if (hit.gameObject.CompareTag(tag))
                {
                    this.isGrounded = false;
                    return;
                }
            }
        }
        else
        {
            this.isGrounded = false;
        }
    }
}
