/*
 * Falling state. On Enter it clears the buffered request, binds kick, jump and stop-ball input to
 * fill the buffer, and plays the fall animation. Each physics step checks in order: hit or
 * knockback, dodge, buffered input, landing into run or idle, and otherwise applies fall velocity.
 * Exit unbinds the same three handlers.
 */
using UnityEngine;

public class PlayerState_FALL : PlayerStateBase
{
    public override void BuildTransitions()
    {
        AddTransition(PlayerStateTransition.START_KICK, PlayerStateID.KICK);
        AddTransition(PlayerStateTransition.START_RUN, PlayerStateID.RUN);
        AddTransition(PlayerStateTransition.START_JUMP, PlayerStateID.JUMP);
        AddTransition(PlayerStateTransition.START_IDLE, PlayerStateID.IDLE);
        AddTransition(PlayerStateTransition.START_HIT_KNOCKBACK, PlayerStateID.HIT_KNOCKBACK);
        AddTransition(PlayerStateTransition.START_STOPBALL, PlayerStateID.STOPBALL);
        AddTransition(PlayerStateTransition.START_DODGE, PlayerStateID.DODGE);
    }

    public override void Enter()
    {
        // Clearing the buffer first keeps a request from an earlier state from firing here.
        nextTransition.nextTransitionCalled = false;
        Parent.Input.AttackRelease += NextTransitionKick;
        Parent.Input.Jump += NextTransitionJump;
        Parent.Input.StopBall += NextTransitionStopBall;

        Parent.AnimationHandler.PlayerAnimator.SetTrigger(PlayerAnimationHandler.FALL);
    }

    public override void Exit()
    {
        Parent.Input.AttackRelease -= NextTransitionKick;
        Parent.Input.Jump -= NextTransitionJump;
        Parent.Input.StopBall -= NextTransitionStopBall;
    }

    public override void FixedUpdate()
    {
        // Hit and knockback come first, so damage overrides any buffered input.
        if (Parent.PlayerHit || Parent.PlayerKnockback)
        {
            MakeTransition(PlayerStateTransition.START_HIT_KNOCKBACK);
            return;
        }

        if (Parent.PlayerDodge)
        {
            MakeTransition(PlayerStateTransition.START_DODGE);
            return;
        }

        if (nextTransition.nextTransitionCalled)
        {
            MakeTransition(nextTransition.nextTransition);
            return;
        }

        // Running also needs the absolute x input above the threshold, so pure vertical input
        // lands into idle.
        if (Parent.OnGrounded
            && Parent.Input.MoveDirection.sqrMagnitude > Parent.ControlSettings.SqrtMoveTreshold
            && Parent.Input.XAbsDirection > Parent.ControlSettings.SqrtMoveTreshold)
        {
            MakeTransition(PlayerStateTransition.START_RUN);
        }
        else if (Parent.OnGrounded)
        {
            MakeTransition(PlayerStateTransition.START_IDLE);
        }
        else
        {
            ApplyVelocity();
        }
        // Also runs on the step that requests a transition.
        FlipCheck();
    }

    private void ApplyVelocity()
    {
        Vector2 velocity = Parent.Body.velocity;
        
        // Moves toward -MaxFallSpeed at FallAcceleration per second, independent of the jump
        // button, unlike the dodge state.
        velocity.y = Mathf.MoveTowards(velocity.y, -Parent.ControlSettings.MaxFallSpeed,
            Parent.ControlSettings.FallAcceleration * Time.fixedDeltaTime);
        velocity.x = Mathf.MoveTowards(velocity.x, Parent.Input.MoveDirection.x * Parent.MaxSpeed,
            Parent.ControlSettings.Acceleration * Time.fixedDeltaTime);
        
        Parent.Body.velocity = velocity;
    }
    
    public override void Update()
    {
    }
}
