/*
 * Lowers the ball's gravity scale while it is in damage mode and resets it to 1 when damage mode
 * ends.
 */
using UnityEngine;

/// <summary>
/// Changes the gravity of the ball. Effect duration depends on ball Dmg mode.
/// </summary>
public class GravityScaleEffect : BallChip
{
    [Header("Effect Settings"), SerializeField]
    private float _gravityDecrease = 10f;

    private Rigidbody2D rbBall;

    public override void Setup()
    {
        rbBall = MyBall.GetComponent<Rigidbody2D>();
        int v = StatNames.IndexOf("count");
        // The "count" stat is a percentage. A value of 30 gives a 0.3 decrease.
        if (v >= 0) _gravityDecrease = StatValues[v] / 100f;
    }

    public override void ActionBind()
    {
        MyBall.EnterDmgMode += OnDamageModeStart;
        MyBall.LeaveDmgMode += OnDamageModeEnd;
    }

    public override void ActionUnBind()
    {
        MyBall.EnterDmgMode -= OnDamageModeStart;
        MyBall.LeaveDmgMode -= OnDamageModeEnd;
    }

    void OnDamageModeEnd()
    {
        // Always resets to 1, whatever the scale was before damage mode.
        rbBall.gravityScale = 1;
    }

    void OnDamageModeStart()
    {
        // Clamped to between 0 and 1. Starting at 1 with a 0.3 decrease gives 0.7. Entering again
        // without leaving gives 0.4.
        rbBall.gravityScale = Mathf.Clamp01(rbBall.gravityScale - _gravityDecrease);
    }
}
