/*
 * Grounded running state. Enter resets JumpCount, which JUMP counts against MaxJumps, and fires
 * the RUN trigger. Kick, jump and stop-ball inputs are only queued and applied at the next
 * FixedUpdate. FixedUpdate checks, in order, hit or knockback, dodge, a queued transition, lost
 * ground and low horizontal input, and otherwise keeps accelerating toward the input speed.
 */
using UnityEngine;
public class PlayerState_RUN : PlayerStateBase
{
    /// <summary>
    /// Latches true once the animator reaches the Run state; after that, the trigger is not
    /// re-fired during this visit.
    /// </summary>
    private bool running;
    public override void BuildTransitions()
    {
        AddTransition(PlayerStateTransition.START_KICK, PlayerStateID.KICK, true);
        AddTransition(PlayerStateTransition.START_JUMP, PlayerStateID.JUMP, true);
        AddTransition(PlayerStateTransition.START_FALL, PlayerStateID.FALL, true);
        AddTransition(PlayerStateTransition.START_IDLE, PlayerStateID.IDLE, true);
        AddTransition(PlayerStateTransition.START_HIT_KNOCKBACK, PlayerStateID.HIT_KNOCKBACK, true);
        AddTransition(PlayerStateTransition.START_STOPBALL, PlayerStateID.STOPBALL, true);
        AddTransition(PlayerStateTransition.START_DODGE, PlayerStateID.DODGE, true);
    }
    public override void Enter()
    {
        running = false;
        Parent.JumpCount = 0;
        nextTransition.Item1 = false;
        Parent.Input.AttackRelease += NextTransitionKick;
        Parent.Input.Jump += NextTransitionJump;
        Parent.Input.StopBall += NextTransitionStopBall;
        Parent.AnimationHandler.PlayerAnimator.SetTrigger(PlayerAnimationHandler.RUN);
        ApplyVelocity();
    }
    public override void Exit()
    {
        Parent.Input.AttackRelease -= NextTransitionKick;
        Parent.Input.Jump -= NextTransitionJump;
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
        else if (!Parent.OnGrounded)
        {
            MakeTransition(PlayerStateTransition.START_FALL);
        }
        else if (Parent.Input.XAbsDirection <= Parent.ControlSettings.SqrtMoveTreshold)
        {
            MakeTransition(PlayerStateTransition.START_IDLE);
        }
        else
        {
            // Re-fires the RUN trigger every fixed step while layer 0 is not yet in the "Run"
            // state.
            if (!running && !Parent.AnimationHandler.PlayerAnimator.GetCurrentAnimatorStateInfo(0).IsName("Run"))
            {
                Parent.AnimationHandler.PlayerAnimator.SetTrigger(PlayerAnimationHandler.RUN);
            }
            else
            {
                running = true;
            }
            ApplyVelocity();
        }
        FlipCheck();
    }
    private void ApplyVelocity()
    {
        Vector2 velocity = Parent.Body.velocity;
        // Vertical speed is forced to zero every step, so RUN never drifts vertically. Leaving the
        // ground is handled by the FALL check.
        velocity.y = 0;
        velocity.x = Mathf.MoveTowards(velocity.x, Parent.Input.MoveDirection.x * Parent.MaxSpeed, Parent.ControlSettings.Acceleration * Time.fixedDeltaTime);
        Parent.Body.velocity = velocity;
    }
    public override void Update()
    {
    }
}
