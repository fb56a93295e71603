/*
 * Lowers the speed the ball needs to deal damage. It applies the change once, when the ball
 * finishes setup, and then unsubscribes itself.
 */
using UnityEngine;

/// <summary>
/// Decreases the minimum damage velocity of the ball.
/// </summary>
public class ReduceDMGVelocity : BallChip
{
    [Range(0, 100)]
    [SerializeField]
    private float
        velocityDecreasePercent = 10;

    public override void ActionBind()
    {
        MyBall.BallSetup += ChangeDMGVelocity;
    }

    public override void ActionUnBind()
    {
        MyBall.BallSetup -= ChangeDMGVelocity;
    }

    public override void Setup()
    {
    }

    private void ChangeDMGVelocity()
    {
        int v = StatNames.IndexOf("amount");
        if (v >= 0)
        {
            // The stat is divided by 100 here and again below. A stat of 1000 becomes 10 and then
            // 0.1. With an activation speed of 10, the squared threshold becomes 100 × 0.9 = 90,
            // which is a speed of about 9.49.
            velocityDecreasePercent = StatValues[v]/100f;

            float decreaseMultiplier = velocityDecreasePercent / 100f;
            float currentDmgVelocity = MyBall.Stats.DmgActivationSpeed;
            MyBall.SqrDamageActivation = currentDmgVelocity * currentDmgVelocity * (1 - decreaseMultiplier);
        }
        // Unsubscribing inside the handler makes the change happen once, even if BallSetup is
        // raised again. Without an "amount" stat, the threshold stays as it was.
        MyBall.BallSetup -= ChangeDMGVelocity;
    }
}
