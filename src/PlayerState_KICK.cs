/*
 * Holds the player in a kick for the attack ability's duration. Enter starts the Finished timer,
 * stops the body and calls StartAbility; Exit calls EndAbility. Jump cancels the kick at once,
 * while stop-ball is only queued and taken when the timer ends. In FixedUpdate, hit, knockback and
 * dodge cancel the timer and leave immediately; otherwise the player can still steer.
 */
using System.Collections;
using UnityEngine;

public class PlayerState_KICK : PlayerStateBase
{
    public override void BuildTransitions()
    {
        AddTransition(PlayerStateTransition.START_RUN, PlayerStateID.RUN, true);
        AddTransition(PlayerStateTransition.START_FALL, PlayerStateID.FALL, true);
        AddTransition(PlayerStateTransition.START_IDLE, PlayerStateID.IDLE, true);
        AddTransition(PlayerStateTransition.START_HIT_KNOCKBACK, PlayerStateID.HIT_KNOCKBACK, true);
        AddTransition(PlayerStateTransition.START_JUMP, PlayerStateID.JUMP, true);
        AddTransition(PlayerStateTransition.START_STOPBALL, PlayerStateID.STOPBALL, true);
        AddTransition(PlayerStateTransition.START_DODGE, PlayerStateID.DODGE, true);
    }
    public override void Enter()
    {
        nextTransition.Item1 = false;
        Parent.Input.Jump += JumpInterruption;
        Parent.Input.StopBall += NextTransitionStopBall;
        // The timer starts even if StartAbility declines because of the kick debuff, so the state
        // still lasts GetDuration seconds.
        StartCoroutine(Finished(Parent.AttackAbility.GetDuration()));
        // Zeroed before the ability starts, so the kick begins from a standstill. ApplyVelocity
        // then eases movement back in.
        Parent.Body.velocity = Vector2.zero;
        Parent.AttackAbility.StartAbility();
    }

    public override void Exit()
    {
        Parent.Input.Jump -= JumpInterruption;
        Parent.Input.StopBall -= NextTransitionStopBall;
        Parent.AttackAbility.EndAbility();
    }

    IEnumerator Finished(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);

        // Ordered fallback after the wait: queued input, then airborne, then moving, then idle.
        // Only the idle case checks that this state is still current.
        if (nextTransition.Item1)
        {
            MakeTransition(nextTransition.Item3);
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
    public override void FixedUpdate()
    {
        if (Parent.PlayerHit || Parent.PlayerKnockback)
        {
            // Stopping the timer keeps Finished from firing a second transition after this one.
            StopAllCoroutines();
            MakeTransition(PlayerStateTransition.START_HIT_KNOCKBACK);
        }
        else if (Parent.PlayerDodge)
        {
            StopAllCoroutines();
            MakeTransition(PlayerStateTransition.START_DODGE);
        }
        else
        {
            ApplyVelocity();
        }
    }

    private void JumpInterruption()
    {
        // Unlike stop-ball, a jump does not wait for the kick to finish.
        StopAllCoroutines();
        MakeTransition(PlayerStateTransition.START_JUMP);
    }

    private void ApplyVelocity()
    {
        Vector2 velocity = Parent.Body.velocity;
        if (!Parent.OnGrounded)
        {
            // While airborne, the player falls at a fifth of FallAcceleration: 60 gives a velocity
            // change of 12 per second toward MaxFallSpeed.
            velocity.y = Mathf.MoveTowards(velocity.y, -Parent.ControlSettings.MaxFallSpeed, (Parent.ControlSettings.FallAcceleration/5) * Time.fixedDeltaTime);
        }
        velocity.x = Mathf.MoveTowards(velocity.x, Parent.Input.MoveDirection.x * Parent.MaxSpeed, Parent.ControlSettings.Acceleration * Time.fixedDeltaTime);
        Parent.Body.velocity = velocity;
    }
    public override void Update()
    {
    }
}
