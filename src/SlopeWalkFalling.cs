/*
 * Extends the surface walker so it drops off edges instead of wrapping around them. A third ray,
 * groundRay, is refreshed inside Rotate and, together with the bottom ray, decides isFalling. Move
 * pulls harder along local down while falling, and the angle restriction is skipped in that state.
 */
using UnityEngine;

public class SlopeWalkFalling : SlopeWalk
{
    [SerializeField] private NormalRay groundRay;

    [SerializeField] protected float fallGravity = 5.5f;
    protected bool isFalling = false;

    protected override void Move()
    {
        // Berechnung der Geschwindigkeit in Blickrichtung des Enemy-Objekts
        float currentSpeed = isRotating ? rotMoveSpeed : moveSpeed;
        currentSpeed = moveRight ? currentSpeed : -currentSpeed;

        Vector2 moveVelocity = (Vector2)(transform.right.normalized * currentSpeed);
        // isFalling is set in Rotate, which the base FixedUpdate calls after Move, so this uses
        // the value from the previous physics step.
        Vector2 gravityVelocity = (Vector2)(-transform.up * (isFalling ? fallGravity : gravity));

        // G³ltige Geschwindigkeit an den Rigidbody2D zuweisen
        rb.velocity = moveVelocity + gravityVelocity;
    }

    protected override void Rotate()
    {
        groundRay.UpdateRay();
        // Falling only when neither the bottom ray nor groundRay hits.
        isFalling = !bottom.IsHit && !groundRay.IsHit;

        if (bottom.IsHit && right.IsHit)
        {
            // While falling the angle limit is not applied, so no Flip happens mid-fall.
            if (useRestrictedAngle && !isFalling && AngleBetween(startUp, right.NormalDirection) + walkAngleThreshold > maxWalkAngle)
            {
                Flip();
                return;
            }

            Vector3 rotateTo = (bottom.NormalDirection + right.NormalDirection) / 2;
            float angleToRotate = Vector3.SignedAngle(transform.up, rotateTo, Vector3.forward);

            if (Mathf.Abs(angleToRotate) > 0.1f)
            {
                float rotAmount = rotSpeed * Time.fixedDeltaTime;
                transform.Rotate(Vector3.forward, Mathf.Sign(angleToRotate) * rotAmount);

                isRotating = true;
            }
            else
            {
                isRotating = false;
            }
        }
        else if (bottom.IsHit && !right.IsHit)
        {
            if (useRestrictedAngle && !isFalling && AngleBetween(startUp, bottom.NormalDirection) + walkAngleThreshold > maxWalkAngle)
            {
                Flip();
                return;
            }

            Vector3 rotateTo = bottom.NormalDirection;
            float angleToRotate = Vector3.SignedAngle(transform.up, rotateTo, Vector3.forward);

            float perpendicularAngle = Mathf.Abs(rotateTo.x) == 1 || Mathf.Abs(rotateTo.y) == 1 ? 0.1f : 4; // only on perpendicular edges we want accurate rotation, otherwise a bit generous rotation looks better
            if (Mathf.Abs(angleToRotate) > perpendicularAngle)
            {
                float rotAmount = rotSpeed * Time.fixedDeltaTime;
                transform.Rotate(Vector3.forward, Mathf.Sign(angleToRotate) * rotAmount);

                isRotating = true;
            }
            else
            {
                isRotating = false;
            }
        }

        else
        {
            // Unlike the base, losing both rays neither rotates nor flips; it keeps moving with
            // fallGravity until a ray hits again.
            isRotating = false;
        }
    }

}
