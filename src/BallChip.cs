/*
 * Base for ball effects. A chip gets its ball and stats either from Init, when Ball.AddChip
 * instantiates it, or from serialized fields when it already sits in a scene. It then reads its
 * stats in Setup, subscribes to ball events in ActionBind, and unsubscribes when destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class BallChip : MonoBehaviour
{
    protected bool _setupDone;
    [field: SerializeField]
    public Ball MyBall { get; set; }
    public List<string> StatNames { get; private set; } = new List<string>();
    public List<int> StatValues { get; private set; } = new List<int>();

    protected void Start()
    {
        // Skipped after Init so the events are not subscribed twice.
        if (!_setupDone)
        {
            Setup();
            ActionBind();
        }
    }

    public void Init(Ball ball, List<string> statNames, List<int> statValues)
    {
        StatNames = statNames;
        StatValues = statValues;
        MyBall = ball;

        Setup();
        ActionBind();
        _setupDone = true;
    }

    public void ActionReBind()
    {
        ActionUnBind();
        ActionBind();
    }

    private void OnDisable()
    {
    }

    private void OnDestroy()
    {
        ActionUnBind();
    }

    public abstract void Setup();

    public abstract void ActionBind();

    public abstract void ActionUnBind();
}
