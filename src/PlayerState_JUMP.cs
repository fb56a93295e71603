/*
 * Rising phase of a jump in the player state machine. Enter applies the first jump and subscribes
 * the inputs. Attack release and stop-ball queue a transition in nextTransition, while a further
 * Jump press calls ApplyJump directly for an air jump. Each FixedUpdate picks one outcome in
 * priority order (hit or knockback, dodge, queued transition, downward velocity, ceiling contact)
 * and otherwise steers. Exit removes the same three handlers that Enter added.
 */
using UnityEngine;

public class PlayerState_JUMP : PlayerStateBase
{
    public override void BuildTransitions()
    {
        AddTransition(PlayerStateTransition.START_KICK, PlayerStateID.KICK, true);
        AddTransition(PlayerStateTransition.START_FALL, PlayerStateID.FALL, true);
        AddTransition(PlayerStateTransition.START_HIT_KNOCKBACK, PlayerStateID.HIT_KNOCKBACK, true);
        AddTransition(PlayerStateTransition.START_STOPBALL, PlayerStateID.STOPBALL, true);
        AddTransition(PlayerStateTransition.START_DODGE, PlayerStateID.DODGE, true);
    }
    public override void Enter()
    {
        nextTransition.Item1 = false;
        Parent.Input.AttackRelease += NextTransitionKick;
        Parent.Input.Jump += ApplyJump;
        Parent.Input.StopBall += NextTransitionStopBall;
        ApplyJump();
    }
    public override void Exit()
    {
        Parent.Input.AttackRelease -= NextTransitionKick;
        Parent.Input.Jump -= ApplyJump;
        Parent.Input.StopBall -= NextTransitionStopBall;
    }

    public override void FixedUpdate()
    {
        if (Parent.PlayerHit || Parent.PlayerKnockback)
        {
            MakeTransition(PlayerStateTransition.START_HIT_KNOCKBACK);
        }
        else if (Parent.PlayerDodge)
        {
            MakeTransition(PlayerStateTransition.START_DODGE);
        }
        else if (nextTransition.Item1)
        {
            MakeTransition(nextTransition.Item3);
        }
        else if (Parent.Body.velocity.y < 0)
        {
            MakeTransition(PlayerStateTransition.START_FALL);
        }
        else if (Parent.CeilingCheck())
        {
            // Upward speed is zeroed at a ceiling before handing over to FALL.
            Parent.Body.velocity = new Vector2(Parent.Body.velocity.x, 0);
            MakeTransition(PlayerStateTransition.START_FALL);
        }
        else
        {
            ApplyVelocity();
        }
        FlipCheck();
    }

    private void ApplyVelocity()
    {
        Vector2 velocity = Parent.Body.velocity;
        // Releasing jump multiplies the deceleration: with 20, a modifier of 5 and 0.02 s steps,
        // each step removes 0.4 when held versus 2 when released. A JumpPower of 10 therefore
        // lasts 25 steps when held or 5 when released.
        float newDecel = Parent.PressingJump ? Parent.ControlSettings.JumpDeceleration : Parent.ControlSettings.JumpDeceleration * Parent.ControlSettings.JumpEndEarlyGravityModifier;
            velocity.y = Mathf.MoveTowards(velocity.y, -Parent.ControlSettings.MaxFallSpeed, newDecel * Time.fixedDeltaTime);
        // Horizontal speed moves toward input × MaxSpeed by at most Acceleration per second.
        velocity.x = Mathf.MoveTowards(velocity.x, Parent.Input.MoveDirection.x * Parent.MaxSpeed, Parent.ControlSettings.Acceleration * Time.fixedDeltaTime);
        Parent.Body.velocity = velocity;
    }

    private void ApplyJump()
    {
        // JumpCount is reset to 0 in IDLE and RUN, so with MaxJumps 2 this allows two jumps,
        // counts 0 and 1.
        if (Parent.JumpCount < Parent.Stats.MaxJumps.Value)
        {
            Parent.AnimationHandler.PlayerAnimator.SetTrigger(PlayerAnimationHandler.JUMP);
            Vector2 velocity = Parent.Body.velocity;
            velocity.y = Parent.JumpPower;
            Parent.Body.velocity = velocity;
            Parent.JumpCount++;
            // The argument is true for a jump started while not grounded.
            Parent.InvokeJump(!Parent.OnGrounded);
        }

    }
    public override void Update()
    {
    }
}
