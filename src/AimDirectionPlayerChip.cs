/*
 * Tracks the nearest ball reported by the trigger callbacks and, every frame, places an aim
 * indicator on that ball. The indicator points either away from the kick collider or toward it,
 * depending on the gravity flag. TriggerStay switches to a closer ball and shows the indicator.
 * TriggerLeave clears it only when the tracked ball leaves, and alignment runs only while a ball
 * is tracked.
 */
using UnityEngine;

public class AimDirectionPlayerChip : CharChip
{
    [SerializeField] private Transform kickColliderTransform;
    private Transform closestBallTransform;
    [SerializeField] private GameObject AimObject;
    public bool isPlayerGravityAbility;
    public void TriggerStay(Collider2D other)
    {
        // A different collider takes over only when its squared distance to this transform is
        // smaller than the tracked ball's; a repeat of the same collider keeps the current one.
        if (closestBallTransform == null || (other.transform != closestBallTransform &&
            (transform.position - other.gameObject.transform.position).sqrMagnitude < (transform.position - closestBallTransform.position).sqrMagnitude))
        {
            closestBallTransform = other.gameObject.transform;
            AimObject.SetActive(true);
        }
    }

    public void TriggerLeave(Collider2D other)
    {
        if (other.transform == closestBallTransform)
        {
            closestBallTransform = null;
            AimObject.SetActive(false);
        }
    }

    void Update()
    {
        AlignAimObject();
    }

    private void AlignAimObject()
    {
        if (closestBallTransform == null)
        {
            return;
        }

        Vector3 direction = Vector3.zero;
        // With the flag set, the arrow points from the ball toward the kick collider; otherwise it
        // points from the collider through the ball. For example, with the collider at (0,0) and
        // the ball at (2,0), normal mode gives (1,0) after normalizing and gravity mode gives
        // (-1,0).
        direction = isPlayerGravityAbility == true ? kickColliderTransform.position - closestBallTransform.position : closestBallTransform.position - kickColliderTransform.position;

        direction.Normalize();

        AimObject.transform.position = closestBallTransform.position;
        AimObject.transform.right = direction;
    }
}
