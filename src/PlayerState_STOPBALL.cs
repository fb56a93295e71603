/*
 * Stop-ball counterpart of the KICK state. It is timed by StopBallAbility.GetDuration, with
 * StartAbility on Enter and EndAbility on Exit. Jump cancels it at once, while a kick release is
 * queued for when the timer ends. FixedUpdate only steers, so hit, knockback and dodge are checked
 * once, when Finished fires, rather than every step as in KICK.
 */
using System.Collections;
using UnityEngine;
public class PlayerState_STOPBALL : PlayerStateBase
{
    public override void BuildTransitions()
    {
        AddTransition(PlayerStateTransition.START_RUN, PlayerStateID.RUN, true);
        AddTransition(PlayerStateTransition.START_FALL, PlayerStateID.FALL, true);
        AddTransition(PlayerStateTransition.START_IDLE, PlayerStateID.IDLE, true);
        AddTransition(PlayerStateTransition.START_HIT_KNOCKBACK, PlayerStateID.HIT_KNOCKBACK, true);
        AddTransition(PlayerStateTransition.START_JUMP, PlayerStateID.JUMP, true);
        AddTransition(PlayerStateTransition.START_KICK, PlayerStateID.KICK, true);
        AddTransition(PlayerStateTransition.START_DODGE, PlayerStateID.DODGE, true);
    }
    public override void Enter()
    {
        nextTransition.Item1 = false;
        Parent.Input.Jump += JumpInterruption;
        Parent.Input.AttackRelease += NextTransitionKick;
        // The StopAllCoroutines call in JumpInterruption is what keeps this timer from firing
        // after a jump.
        StartCoroutine(Finished(Parent.StopBallAbility.GetDuration()));
        Parent.Body.velocity = Vector2.zero;
        Parent.StopBallAbility.StartAbility();
    }

    public override void Exit()
    {
        Parent.Input.Jump -= JumpInterruption;
        Parent.Input.AttackRelease -= NextTransitionKick;
        Parent.StopBallAbility.EndAbility();
    }

    IEnumerator Finished(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        // Ordered fallback: hit or knockback, dodge, queued kick, airborne, moving, then idle.
        // Only the idle case checks that this state is still current.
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
        else if (Parent.Input.MoveDirection.sqrMagnitude > Parent.ControlSettings.SqrtMoveTreshold)
        {
            MakeTransition(PlayerStateTransition.START_RUN);
        }
        else if (Parent.FSM.CurrentState == this)
        {
            MakeTransition(PlayerStateTransition.START_IDLE);
        }
    }

    private void JumpInterruption()
    {
        StopAllCoroutines();
        MakeTransition(PlayerStateTransition.START_JUMP);
    }

    public override void FixedUpdate()
    {
        ApplyVelocity();
    }

    private void ApplyVelocity()
    {
        Vector2 velocity = Parent.Body.velocity;
        if (!Parent.OnGrounded)
        {
            // Same slowed fall as KICK: a fifth of FallAcceleration, so 60 gives 12 per second.
            velocity.y = Mathf.MoveTowards(velocity.y, -Parent.ControlSettings.MaxFallSpeed, (Parent.ControlSettings.FallAcceleration/5) * Time.fixedDeltaTime);
        }
        // Horizontal steering stays active during the stop, limited by Acceleration per second.
        velocity.x = Mathf.MoveTowards(velocity.x, Parent.Input.MoveDirection.x * Parent.MaxSpeed, Parent.ControlSettings.Acceleration * Time.fixedDeltaTime);
        Parent.Body.velocity = velocity;
    }
    public override void Update()
    {
    }
}
