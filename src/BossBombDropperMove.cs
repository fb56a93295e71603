/*
 * Moves the boss in a straight line by holding a Rigidbody2D velocity for a computed time, and
 * mirrors its sprite by direction. The rigidbody is only fetched in Start, so an override that
 * skips base leaves Move and HandleVelocityFlip without it.
 */
using System.Collections;
using UnityEngine;

public class BossBombDropperMove : MonoBehaviour
{
    #region Seriallize Fields

    [Header("Normal Move")]
    [SerializeField] protected float moveSpeed = 13;

    [SerializeField] private SpriteRenderer bossRenderer;

    #endregion

    #region Protected Fields

    protected Rigidbody2D rb;

    #endregion

    #region Protected Functions

    protected virtual void Start()
    {
        rb = GetComponent<Rigidbody2D>();
    }

    protected IEnumerator Move(Vector3 position, float speed)
    {
        Vector3 currentPos = rb.position;
        Vector3 direction = (position - currentPos).normalized;
        float distance = Vector3.Distance(currentPos, position);
        // At speed 13, a 26-unit trip lasts 2 seconds; the loop ends on time, not on arrival.
        float timeToReach = distance / speed;
        float timeElapsed = 0;

        while (timeElapsed < timeToReach)
        {
            Vector3 velocity = direction * speed;
            rb.velocity = velocity;
            yield return null;
            timeElapsed += Time.deltaTime;
        }

        // Without this the body would keep drifting past the target.
        rb.velocity = Vector3.zero;
    }

    protected void Flip(bool isFlipped)
    {
        bossRenderer.flipX = isFlipped;
    }

    protected void HandleVelocityFlip() {
        // Only positive x velocity flips the sprite; zero or negative x clears the flip.
        bossRenderer.flipX = rb.velocity.x > 0 ? true : false;
    }

    #endregion
}
