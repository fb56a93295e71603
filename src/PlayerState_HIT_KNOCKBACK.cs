/*
 * Hit and knockback state. Enter binds buffered input and starts a countdown of HitDuration or
 * KnockbackDuration. Update decrements the shared static timer until it reaches zero.
 * KnockbackPlayer can extend the timer from outside through IncreaseTimer. When time is up, the
 * state clears both flags and picks the next state the same way the dodge state does.
 */
using System.Collections;
using UnityEngine;

public class PlayerState_HIT_KNOCKBACK : PlayerStateBase
{
    private float stateDuration;
    /// <summary>
    /// Static, so IncreaseTimer can reach the countdown without an instance.
    /// </summary>
    private static float timer;
    private static bool timeUp;
    public override void BuildTransitions()
    {
        AddTransition(PlayerStateTransition.START_KICK, PlayerStateID.KICK);
        AddTransition(PlayerStateTransition.START_JUMP, PlayerStateID.JUMP);
        AddTransition(PlayerStateTransition.START_FALL, PlayerStateID.FALL);
        AddTransition(PlayerStateTransition.START_IDLE, PlayerStateID.IDLE);
        AddTransition(PlayerStateTransition.START_RUN, PlayerStateID.RUN);
        AddTransition(PlayerStateTransition.START_STOPBALL, PlayerStateID.STOPBALL);
    }

    public override void Enter()
    {
        nextTransition.nextTransitionCalled = false;
        Parent.Input.AttackRelease += NextTransitionKick;
        Parent.Input.Jump += NextTransitionJump;
        Parent.Input.StopBall += NextTransitionStopBall;

        SetStateDuration();
        StartCoroutine(Finished(stateDuration));
    }

    public override void Exit()
    {
        Parent.Input.AttackRelease -= NextTransitionKick;
        Parent.Input.Jump -= NextTransitionJump;
        Parent.Input.StopBall -= NextTransitionStopBall;
    }

    private void SetStateDuration()
    {
        // Hit takes precedence over knockback. If neither flag is set the duration is 0, and the
        // state ends on the first Update.
        stateDuration = Parent.PlayerHit ? 
            Parent.ControlSettings.HitDuration : 
            Parent.PlayerKnockback ?
                Parent.ControlSettings.KnockbackDuration :
                0;
    }

    private System.Collections.IEnumerator Finished(float waitTime)
    {
        // Resetting both values here starts a fresh countdown each time the state is entered.
        timer = waitTime;
        timeUp = false;
        yield return new WaitUntil(() => timeUp);
        Parent.PlayerHit = false;
        Parent.PlayerKnockback = false; 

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

    public override void FixedUpdate() { }

    public override void Update()
    {
        // Uses Time.deltaTime in Update, so the countdown follows scaled frame time.
        if (!timeUp)
        {
            timer -= Time.deltaTime;
            if (timer <= 0)
            {
                timer = 0;
                timeUp = true;
            }
        }
    }

    /// <summary>
    /// Adds time only while a countdown is running. After time is up, calls are ignored. For
    /// example, 0.3 s left plus 0.5 gives 0.8 s.
    /// </summary>
    public static void IncreaseTimer(float additionalSeconds)
    {
        if (!timeUp)
        {
            timer += additionalSeconds;
            if (timer > 0) timeUp = false;
        }
    }

}
