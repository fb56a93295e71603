/*
 * Repeatedly redirects a kicked ball in a random direction at a multiplied speed, on a fixed
 * interval. Each boost sets a flag that lets enemy hits deal extra "damage" stat damage. A level
 * hit clears the flag and restarts the interval. Leaving damage mode cancels everything.
 */
using UnityEngine;

public class RandomBoost : BallChip
{
    [SerializeField]
    private float boostTime = 0.5f;
    [SerializeField]
    private float boostAmount = 1.1f;

    [SerializeField]
    private ParticleSystem particleSystem;

    private int additiveDmg;
    private bool boosted;

    public override void Setup()
    {
        // This replaces any inspector value, so the interval is always half a second.
        boostTime = 0.5f;

        int v = StatNames.IndexOf("damage");
        if (v >= 0) additiveDmg = StatValues[v];

        v = StatNames.IndexOf("amount");
        // An "amount" of 20 gives a 1.2 multiplier.
        if (v >= 0) boostAmount = 1 + StatValues[v]/100f;
    }

    public override void ActionBind()
    {
        MyBall.Kicked += StartBoosting;
        MyBall.LeaveDmgMode += ExitDmgMode;
        MyBall.LevelElementHit += WallHit;
        MyBall.EnemyHit += EnemyHit;
    }

    public override void ActionUnBind()
    {
        MyBall.Kicked -= StartBoosting;
        MyBall.LeaveDmgMode -= ExitDmgMode;
        MyBall.LevelElementHit -= WallHit;
        MyBall.EnemyHit -= EnemyHit;
    }

    void BoostParticle()
    {
        var rb = MyBall.RBody;

        particleSystem.transform.up = -rb.velocity;
        particleSystem.Play();
    }

    void StartBoosting()
    {
        CancelInvoke(nameof(Boost));
        // The first boost comes one interval after the kick, and further boosts follow at the same
        // interval.
        InvokeRepeating(nameof(Boost), boostTime, boostTime);
    }

    void ExitDmgMode()
    {
        CancelBoosting();
    }

    void WallHit(Collision2D collision)
    {
        CancelBoosting();
        // Any level hit restarts the schedule from a full interval, even when the ball is not in
        // damage mode.
        StartBoosting();
    }

    void CancelBoosting()
    {
        boosted = false;
        // With no argument, this cancels every pending Invoke on this component, including the
        // repeating Boost.
        CancelInvoke();
    }

    private void EnemyHit(Health h)
    {
        if (boosted)
        {
            h.DecreaseHealth(additiveDmg, true);
        }
    }


    private void Boost()
    {
        boosted = true;
        // Keeps the current speed times boostAmount but picks a new direction. Speeds compound:
        // with 1.2, a speed of 10 becomes 12, then 14.4.
        MyBall.SetVelocity(new Vector2(Random.Range(-1f, 1f), Random.Range(-1f, 1f)).normalized * MyBall.RBody.velocity.magnitude * boostAmount);
        BoostParticle();
    }
}
