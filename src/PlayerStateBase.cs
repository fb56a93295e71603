/*
 * Base for the player states: empty lifecycle overrides, one shared buffered next transition, and
 * sprite flipping from horizontal input.
 */
using Overtime.FSM;
using UnityEngine;

public class PlayerStateBase : State<PlayerBehaviour, PlayerStateID, PlayerStateTransition>
{
    /// <summary>
    /// Static, so one buffered request is shared by every state. Input handlers fill it, and FALL,
    /// IDLE and HIT_KNOCKBACK clear the flag on Enter. The timestamp is written but not read here.
    /// </summary>
    protected static (bool nextTransitionCalled, float _lastTimeNextTransitionCalled, PlayerStateTransition nextTransition) nextTransition;

    public override void BuildTransitions(){}

    public override void Enter() { }

    public override void Exit() { }

    public override void FixedUpdate() { }

    public override void Update() { }

    protected void NextTransitionKick()
    {
        nextTransition = (true, Time.realtimeSinceStartup, PlayerStateTransition.START_KICK);
    }

    protected void NextTransitionStopBall()
    {
        nextTransition = (true, Time.realtimeSinceStartup, PlayerStateTransition.START_STOPBALL);
    }
    protected void NextTransitionJump()
    {
        nextTransition = (true, Time.realtimeSinceStartup, PlayerStateTransition.START_JUMP);
    }

    protected void FlipCheck()
    {
        // Only the x scale is replaced, with y and z copied from the handler's own transform. Zero
        // horizontal input leaves the facing unchanged.
        Vector3 temp = Parent.AnimationHandler.transform.localScale;

        if (Parent.Input.MoveDirection.x > 0)
        {
            temp.x = 1;
            Parent.AnimationHandler.Renderer.transform.localScale = temp;
        }
        else if (Parent.Input.MoveDirection.x < 0)
        {
            temp.x = -1;
            Parent.AnimationHandler.Renderer.transform.localScale = temp;
        }
    }
}
