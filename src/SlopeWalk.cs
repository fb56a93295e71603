/*
 * Moves an enemy along surfaces of any orientation by keeping its local up aligned with normals
 * from a bottom ray and a forward ray. Each FixedUpdate refreshes both rays. Move then sets
 * velocity along local right plus a pull along local down, and Rotate turns the body toward the
 * surface normal or around an outside edge. With useRestrictedAngle set, surfaces steeper than
 * maxWalkAngle relative to the starting up make it Flip instead. isWalking gates all of this, and
 * the stun and rage overrides change it and moveSpeed.
 */
using System;
using UnityEngine;

public class SlopeWalk : Enemy
{
    public bool spawnFlipped;

    [SerializeField] protected float moveSpeed = 3.0f;
    [SerializeField] protected float rotMoveSpeed = 3.0f;
    [SerializeField] protected float rotSpeed = 200.0f;
    [SerializeField] protected float gravity = 2.0f;

    [SerializeField] protected bool isWalking = false;
    [SerializeField] protected bool moveRight = false;

    [SerializeField] protected NormalRay bottom;
    [SerializeField] protected NormalRay right;

    protected float walkAngleThreshold = 0.1f;

    [Header("Restrictions")]
    [SerializeField] protected bool useRestrictedAngle = false;
    [SerializeField, Range(0, 90)] protected int maxWalkAngle = 0;
    /// <summary>
    /// Recorded in Start only when useRestrictedAngle is on; the restriction checks measure against
    /// it.
    /// </summary>
    protected Vector3 startUp;

    protected Rigidbody2D rb;
    protected bool isRotating = false;

    protected virtual void Start()
    {
        Init();

        rb = GetComponent<Rigidbody2D>();
        if (useRestrictedAngle)
        {
            startUp = transform.up;
        }

        // Mirrors the sprite and inverts the walking direction together, the same as Flip.
        if (spawnFlipped)
        {
            Vector3 scale = transform.localScale;
            scale.x = -scale.x;
            transform.localScale = scale;
            moveRight = !moveRight;

        }
    }

    protected virtual void FixedUpdate()
    {
        bottom.UpdateRay();
        right.UpdateRay();

        if (isWalking)
        {
            Move();
            Rotate();

        }
        else
        {
            // When not walking, the body is held at zero velocity on every physics step.
            if (rb.velocity != Vector2.zero)
            {
                rb.velocity = Vector2.zero;
            }
        }
    }

    protected virtual void Move()
    {
        // Berechnung der Geschwindigkeit in Blickrichtung des Enemy-Objekts
        float currentSpeed = isRotating ? rotMoveSpeed : moveSpeed;
        // transform.right follows rotation only, so the direction sign comes from moveRight.
        // Example: upright, moveRight false, moveSpeed 3 and gravity 2 give velocity (-3, -2).
        currentSpeed = moveRight ? currentSpeed : -currentSpeed;

        Vector2 moveVelocity = (Vector2)(transform.right.normalized * currentSpeed);
        Vector2 gravityVelocity = (Vector2)(-transform.up * gravity);

        // G³ltige Geschwindigkeit an den Rigidbody2D zuweisen
        rb.velocity = moveVelocity + gravityVelocity;
    }

    /// <summary>
    /// Flips the enemies movement direction and graphical sprite facing.
    /// </summary>
    public virtual void Flip()
    {
        Vector3 scale = transform.localScale;
        scale.x = -scale.x;
        transform.localScale = scale;
        moveRight = !moveRight;
    }

    protected virtual void Rotate()
    {
        if (bottom.IsHit && right.IsHit)
        {
            // Example: with maxWalkAngle 45, a wall normal 50 degrees from startUp gives 50.1 >
            // 45, so it turns back; a 30 degree slope is walked.
            if (useRestrictedAngle && AngleBetween(startUp, right.NormalDirection) + walkAngleThreshold > maxWalkAngle)
            {
                Flip();
                return;
            }

            // Aims at the average of both normals to round an inside corner; each step turns
            // rotSpeed * fixedDeltaTime, which is 4 degrees at 200 deg/s and a 0.02 s step.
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
            if (useRestrictedAngle && AngleBetween(startUp, bottom.NormalDirection) + walkAngleThreshold > maxWalkAngle)
            {
                Flip();
                return;
            }

            Vector3 rotateTo = bottom.NormalDirection;
            float angleToRotate = Vector3.SignedAngle(transform.up, rotateTo, Vector3.forward);

            // An axis-aligned normal has a component of exactly 1 and gets a 0.1 degree tolerance;
            // any other normal accepts up to 4 degrees.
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
        else if (!bottom.IsHit && !right.IsHit)
        {
            if (useRestrictedAngle)
            {
                Flip();
                return;
            }
            else
            {
                float rotAmount = rotSpeed * Time.fixedDeltaTime;
                // With no ground under either ray it turns toward its walking side, clockwise when
                // moving right, to wrap around an outside edge.
                transform.Rotate(Vector3.forward, moveRight ? -rotAmount : rotAmount);

                isRotating = true;
            }
        }
        else
        {
            // Reached when only the forward ray hits; no turn happens this step.
            isRotating = false;
        }
    }

    protected float AngleBetween(Vector3 startUp, Vector3 normal)
    {
        // Gives 0 to 180 degrees; for example (0, 1) and (1, 0) give 90.
        return Mathf.Acos(Vector3.Dot(startUp.normalized, normal.normalized)) * Mathf.Rad2Deg;
    }

    #region Effects
    protected override void StunStart()
    {
        isWalking = false;
    }

    protected override void StunEnd()
    {
        isWalking = true;
    }

    protected override void RageModeStart() {
        // Only the straight-line speed grows, from 3 to 4.5; rotMoveSpeed is unchanged.
        moveSpeed *= 1.5f;
    }

    protected override void ApplyIndividualDifficultyScales() {
    }
    #endregion
}
