/*
 * Base for enemies that walk sideways. Each frame, Update copies _walkDirection.x into the body's
 * velocity. TurnAround mirrors both the sprite and the direction. A stun zeroes velocity and stops
 * Update from driving the body until StunEnd.
 */
using UnityEngine;

public class Walker : Enemy
{
    [SerializeField] protected Vector2 _walkDirection;

    protected Rigidbody2D rb;
    [SerializeField] protected Animator anim;

    protected bool stunned;

    protected virtual void Start()
    {
        Init();

        rb = GetComponent<Rigidbody2D>();
    }


    protected virtual void Update()
    {
        if (stunned) return;

        // Only x is replaced, so gravity and any vertical motion keep working.
        Vector2 velocity = rb.velocity;
        velocity.x = _walkDirection.x;
        rb.velocity = velocity;
    }
    public virtual void TurnAround()
    {
        var ls = transform.localScale;
        // Mirrors the sprite. Negating _walkDirection.x right after keeps movement and facing in
        // step.
        ls.x = -ls.x;
        transform.localScale = ls;

        // turn around sing for direction of velocity
        _walkDirection.x = -_walkDirection.x;
    }
    protected override void StunStart()
    {
        stunned = true;
        rb.velocity = Vector2.zero;
        anim.speed = 0;
    }
    protected override void StunEnd()
    {
        anim.speed = 1;
        stunned = false;
    }

    protected override void RageModeStart()
    {
    }
    protected override void ApplyIndividualDifficultyScales()
    {
    }
}
