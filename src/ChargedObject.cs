/*
 * Extra-damage marker attached under a ball. While it is active, the ball's next enemy hit deals
 * additionalDMG on top. It switches itself off on that hit or when the ball leaves damage mode.
 * Setup starts it inactive, and ActionBind/ActionUnBind add and remove its ball event handlers.
 */
using UnityEngine;

public class ChargedObject : BallChip
{
    Ball _ball;
    [HideInInspector]
    public int additionalDMG;
    bool _active;

    void Awake()
    {
        // The parent Ball is resolved once here; the binding methods and OnDestroy depend on it.
        _ball = GetComponentInParent<Ball>();
    }
    void OnEnable()
    {
        _active = true;
    }

    private void ExitDmgMode()
    {
        _active = false;
        gameObject.SetActive(false);
    }

    private void HitEnemy(Health h)
    {
        if (_active)
        {
            h.DecreaseHealth(additionalDMG, true);
        }
        // The object deactivates after any enemy hit, whether or not the extra damage was applied.
        _active = false; gameObject.SetActive(false);
    }

    void OnDestroy()
    {

        _ball.LeaveDmgMode -= ExitDmgMode;
        _ball.EnemyHit -= HitEnemy;
    }

    public override void Setup()
    {
        gameObject.SetActive(false);
    }
    public override void ActionBind()
    {
        _ball.LeaveDmgMode += ExitDmgMode;
        _ball.EnemyHit += HitEnemy;
    }

    public override void ActionUnBind()
    {
        _ball.LeaveDmgMode -= ExitDmgMode;
        _ball.EnemyHit -= HitEnemy;
    }
}
