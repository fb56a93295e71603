/*
 * Dodge state. Enter shows a status text, triggers the animation and starts a timer of
 * DodgeDuration. Each physics step steers velocity the way an airborne jump does. When the timer
 * ends, the state picks the next one, and Exit clears PlayerDodge.
 */
using System.Collections;
using UnityEngine;

public class PlayerState_DODGE : PlayerStateBase
{
    public static string Evede_Text = "Dodge";
    public override void BuildTransitions()
    {
        AddTransition(PlayerStateTransition.START_KICK, PlayerStateID.KICK);
        AddTransition(PlayerStateTransition.START_RUN, PlayerStateID.RUN);
        AddTransition(PlayerStateTransition.START_JUMP, PlayerStateID.JUMP);
        AddTransition(PlayerStateTransition.START_FALL, PlayerStateID.FALL);
        AddTransition(PlayerStateTransition.START_IDLE, PlayerStateID.IDLE);
        AddTransition(PlayerStateTransition.START_HIT_KNOCKBACK, PlayerStateID.HIT_KNOCKBACK);
        AddTransition(PlayerStateTransition.START_STOPBALL, PlayerStateID.STOPBALL);
    }

    public override void Enter()
    {
        DmgTextHandler.instance.DropStatusText(transform.position, Evede_Text);

        Parent.AnimationHandler.PlayerAnimator.SetTrigger(PlayerAnimationHandler.DODGE);
        
        StartCoroutine(Finished(Parent.ControlSettings.DodgeDuration));
    }

    public override void FixedUpdate()
    {
        ApplyVelocity();
    }

    public override void Exit()
    {
        Parent.PlayerDodge = false;
    }

    private void ApplyVelocity()
    {
        Vector2 velocity = Parent.Body.velocity;

        // Vertical velocity eases toward -MaxFallSpeed. The rate is JumpDeceleration while jump is
        // held, or that value times JumpEndEarlyGravityModifier when it is not. A rate of 30 with
        // a 0.02 s step moves y by 0.6 per step.
        float velocityModifier = Parent.PressingJump ?
            Parent.ControlSettings.JumpDeceleration :
            Parent.ControlSettings.JumpDeceleration * Parent.ControlSettings.JumpEndEarlyGravityModifier;
        velocity.y = Mathf.MoveTowards(velocity.y, -Parent.ControlSettings.MaxFallSpeed,
            velocityModifier * Time.fixedDeltaTime);

        velocity.x = Mathf.MoveTowards(velocity.x, Parent.Input.MoveDirection.x * Parent.MaxSpeed,
            Parent.ControlSettings.Acceleration * Time.fixedDeltaTime);

        Parent.Body.velocity = velocity;
    }

    private System.Collections.IEnumerator Finished(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        // PlayerHit is reset here, while PlayerDodge is reset in Exit.
        Parent.PlayerHit = false;

        // Priority order is buffered input, then airborne, then movement, then idle. This state
        // does not clear the buffer on Enter, so a request made in the previous state can still
        // fire.
        if (nextTransition.nextTransitionCalled)
        {
            MakeTransition(nextTransition.nextTransition);
        }
        else if (!Parent.OnGrounded)
        {
            MakeTransition(PlayerStateTransition.START_FALL);
        }
        else if (Parent.Input.MoveDirection.sqrMagnitude > Parent.ControlSettings.SqrtMoveTreshold)
        {
            MakeTransition(PlayerStateTransition.START_RUN);
        }
        else if (Parent.FSM.CurrentState == this)
        {
            MakeTransition(PlayerStateTransition.START_IDLE);
        }

    }
}
