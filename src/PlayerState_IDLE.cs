/*
 * Idle state. Enter resets the jump count, zeroes velocity, clears the buffered request, binds
 * input and plays the idle animation. Each physics step checks in order: hit or knockback, dodge,
 * buffered input, leaving the ground, then movement. Exit unbinds the input.
 */
using UnityEngine;
using Object = System.Object;

public class PlayerState_IDLE : PlayerStateBase
{
    public override void BuildTransitions()
    {
        AddTransition(PlayerStateTransition.START_KICK, PlayerStateID.KICK);
        AddTransition(PlayerStateTransition.START_RUN, PlayerStateID.RUN);
        AddTransition(PlayerStateTransition.START_JUMP, PlayerStateID.JUMP);
        AddTransition(PlayerStateTransition.START_FALL, PlayerStateID.FALL);
        AddTransition(PlayerStateTransition.START_STOPBALL, PlayerStateID.STOPBALL);
        AddTransition(PlayerStateTransition.START_HIT_KNOCKBACK, PlayerStateID.HIT_KNOCKBACK);
        AddTransition(PlayerStateTransition.START_DODGE, PlayerStateID.DODGE);
    }

    public override void Enter()
    {
        // Standing on the ground restores every jump.
        Parent.JumpCount = 0;
        nextTransition.nextTransitionCalled = false;
        // Stops any residual slide on entry.
        Parent.Body.velocity = Vector2.zero;

        Parent.Input.AttackRelease += NextTransitionKick;
        Parent.Input.Jump += NextTransitionJump;
        Parent.Input.StopBall += NextTransitionStopBall;
        Parent.AnimationHandler.PlayerAnimator.SetTrigger(PlayerAnimationHandler.IDLE);
    }

    public override void Exit()
    {
        Parent.Input.AttackRelease -= NextTransitionKick;
        Parent.Input.Jump -= NextTransitionJump;
        Parent.Input.StopBall -= NextTransitionStopBall;
    }

    public override void FixedUpdate()
    {
        // Damage is checked before dodge and before buffered input, so it always wins.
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
        }
        else if (!Parent.OnGrounded)
        {
            MakeTransition(PlayerStateTransition.START_FALL);
        }
        else if (Parent.Input.MoveDirection.sqrMagnitude > Parent.ControlSettings.SqrtMoveTreshold
            && Parent.Input.XAbsDirection > Parent.ControlSettings.SqrtMoveTreshold) 
        {
            // Both the total input and the absolute x input must exceed the threshold, so input
            // that is only vertical keeps the player idle.
            MakeTransition(PlayerStateTransition.START_RUN);
        }
    }

    public override void Update() { }
}
