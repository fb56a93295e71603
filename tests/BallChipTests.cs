/*
 * Tests each ball chip by spawning a basic ball through Chipped, which lets the ball's own
 * components start before the chip prefab is added with its parsed "name=value" stats and any
 * serialized fields. Each test then lays out enemies, walls or a player on the stage, kicks the
 * ball, advances simulated time with Run or Frames, and asserts on enemy health, velocity, scale,
 * gravity or crit chance. Enemies start at 10 HP unless given, so one plain 2-damage hit leaves 8.
 * Several tests kick, stop and kick again because chips react to the ball entering or leaving
 * damage mode.
 */
using UnityEngine;
using Xunit;

/// <summary>Each ball chip, added with its stats to a kicked ball (damage 2, no crits).</summary>
public class BallChipTests : BallTest
{
    /// <summary>A ball whose own scripts are awake, with the chip added after, as the stage spawns them.</summary>
    T Chipped<T>(out Ball ball, string stats, params (string, object)[] fields) where T : BallChip
    {
        ball = B();
        // The frame runs before the chip is attached, so the ball's own setup is finished when the
        // chip arrives; ReduceDmgVelocityLowersTheDamageSpeedWhenTheBallStarts in BallTests.cs
        // uses the opposite order.
        Frames();
        return Chip<T>(ball, stats, fields);
    }

    [Fact]
    public void AimEffectSteersTheBallAtAnEnemyAhead()
    {
        // At (3, 3) the enemy sits well off the ball's straight path along y = 0, so losing 2 HP
        // can only come from the chip turning the ball toward it.
        var enemy = E(3, 3);
        Chipped<AimEffect>(out var ball, "effect=100 count=10");
        ball.Kick(V(12));
        Run(0.6f);
        Assert.Equal(8, Hp(enemy));
    }

    [Fact]
    public void BounceOffHitEffectSendsTheBallOnToTheNextEnemy()
    {
        // The first enemy at (2, 0) is on the kick line and the second at (2, 4) is far above it,
        // so the second can only be reached by a bounce after the first hit.
        var (first, second) = (E(2), E(2, 4));
        Chipped<BounceOffHitEffect>(out var ball, "count=1");
        ball.Kick(V(12));
        Run(0.8f);
        Assert.Equal((8, 8), (Hp(first), Hp(second)));
    }

    [Fact]
    public void BounceOffWallEffectSendsTheBallBackToThePlayer()
    {
        Player(V(-3));
        Wall(4, 0, 1, 6);
        Chipped<BounceOffWallEffect>(out var ball, "");
        ball.Kick(V(12));
        Run(0.4f);
        // 12 × 0.9 = 10.8, and the sign is negative because the ball now heads back toward the
        // player at x = -3.
        Assert.Equal(-10.8f, ball.RBody.velocity.x, 3); // 90 % of the speed
    }

    [Fact]
    public void ChargeEffectAddsDamageForEachHalfSecondInDamageMode()
    {
        // At 12 units per second the ball reaches the enemy near x = 20 after about 1.6 s, so
        // three half-second charge steps have passed by the hit.
        var enemy = E(20);
        Chipped<ChargeEffect>(out var ball, "damage=1 count=3");
        ball.Kick(V(12));
        Run(1.8f);
        Assert.Equal(5, Hp(enemy)); // 2 + 3 charged
    }

    [Fact]
    public void ComboDamageGrowsWithEachNewEnemy()
    {
        var (first, second) = (E(2), E(4));
        Chipped<ComboDamage>(out var ball, "damage=3");
        ball.Kick(V(12));
        Run(0.6f);
        // The first enemy takes the plain 2 and the second, a new enemy in the combo, takes 2 + 3,
        // leaving 8 and 5.
        Assert.Equal((8, 5), (Hp(first), Hp(second)));
    }

    [Fact]
    public void DelayedBombExplodesWhereTheBallHitAWall()
    {
        Wall(4, 0, 1, 6);
        // This enemy at (2.5, 1.5) spans y 1 to 2, which misses the ball's path along y = 0. It is
        // about 1.8 from where the ball meets the wall at x = 3.5, inside the bomb radius of 2, so
        // its 3 lost HP come only from the explosion.
        var enemy = E(2.5f, 1.5f);
        var bomb = Put<ExplosionDamage>(new GameObject("Bomb"), null, ("radius", 2f));
        Chipped<DelayedBomb>(out var ball, "damage=3", ("explosionDmg", bomb));
        ball.Kick(V(12));
        Run(0.8f);
        Assert.Equal(7, Hp(enemy));
    }

    [Fact]
    public void DmgOverTimeBurnsAHitEnemyEachTick()
    {
        var enemy = E(2);
        Chipped<Assets.Scripts.Ball.Logic.DmgOverTimeHitEffect>(out var ball, "dot=1", ("tickRate", 0.5f), ("ticksPerHit", 3));
        ball.Kick(V(12));
        // The hit lands at about 0.1 s, and the 2 s run leaves room for three ticks 0.5 s apart
        // after it.
        Run(2f);
        Assert.Equal(5, Hp(enemy)); // 2 on the hit, then 3 ticks of 1
    }

    [Fact]
    public void EnemyMarkerRaisesTheDamageMultiplierForItsDuration()
    {
        var enemy = E(2);
        Chipped<EnemyMarkerDoubleDmg>(out var ball, "chance=100");
        ball.Kick(V(12));
        Run(0.5f);
        // chance=100 makes the mark land on the first hit, so the multiplier is 2 right after it.
        // The second check expects the mark to have worn off within the next 3 s.
        Assert.Equal((8, 2f), (Hp(enemy), enemy.dmgMultiply));
        Run(3f);
        Assert.Equal(1f, enemy.dmgMultiply);
    }

    [Fact]
    public void ExplosionHitEffectHurtsEveryEnemyAround()
    {
        // The second enemy at (3, -1.5) lies below the ball's path, so its 3 lost HP come only
        // from the explosion. The first enemy loses 5, which is 2 from the hit plus 3.
        var (first, second) = (E(3), E(3, -1.5f));
        Chipped<ExplosionHitEffect>(out var ball, "damage=3");
        ball.Kick(V(12));
        Run(0.5f);
        Assert.Equal((5, 7), (Hp(first), Hp(second)));
    }

    [Fact]
    public void GravityScaleEffectLightensTheBallInDamageMode()
    {
        Chipped<GravityScaleEffect>(out var ball, "count=30");
        // Gravity is set to 1 because balls are built with a scale of 0, which would hide the
        // chip's change. No time runs between the kick, the 1 − 30 % = 0.7 check and the reset on
        // StopBall.
        ball.RBody.gravityScale = 1;
        ball.Kick(V(12));
        Assert.Equal(0.7f, ball.RBody.gravityScale, 3);
        ball.StopBall(Vector2.zero);
        Assert.Equal(1f, ball.RBody.gravityScale);
    }

    [Fact]
    public void GroundPoundSlamsTheBallDownFromACeilingWithExtraDamage()
    {
        Wall(0, 4, 6, 1);
        var enemy = E(0, -3);
        Chipped<GroundPoundChip>(out var ball, "damage=4");
        // The ball is built without gravity, so after rising from a straight-up kick into the
        // ceiling at y = 4, only the chip brings it down onto the enemy at (0, -3).
        ball.Kick(V(0, 12));
        Run(1.3f);
        Assert.Equal(4, Hp(enemy)); // 2 + 4
    }

    [Fact]
    public void HadokenInputBeforeAKickMakesASureCrit()
    {
        var player = Player(V(-3));
        var enemy = E(2);
        var ball = B();
        Frames();
        var prefab = new GameObject("Hadoken");
        prefab.AddComponent<SpriteRenderer>();
        Chip(ball, "", Put<Hadoken>(prefab, ball, ("timerLength", 1f)));
        // The Move action is read from the player's private input asset, so the test can feed it
        // directions directly.
        var move = Get<PlayerInputAsset>(player.Input, "_playerInputAsset").Player.Move;
        for (int kick = 0; kick < 2; kick++) // the second while the first is live
        {
            // Down, down-forward, then forward, one frame each, form the input motion that comes
            // before each kick.
            foreach (var direction in new[] { V(0, -1), V(0.7f, -0.5f), V(1) })
            {
                move.SetValue(direction);
                Frames();
            }
            ball.Kick(V(12));
        }
        Run(0.8f);
        // 6 HP means 4 damage, the base 2 doubled. The crit chance is back to 0 once the effect
        // has been used.
        Assert.Equal((6, 0), (Hp(enemy), ball.CritChance));
    }

    [Fact]
    public void InstantKillFinishesTheLastEnemy()
    {
        // With 50 HP the enemy cannot die from the 2-damage hit. The Unity null check therefore
        // shows that the chip destroyed it as the only enemy on the stage.
        var enemy = E(2, 0, 50);
        Chipped<InstantKill>(out var ball, "chance=100");
        ball.Kick(V(12));
        Run(0.5f);
        Assert.True(enemy == null);
    }

    [Fact]
    public void NoWallCritUpRaisesCritsFromTheKickUntilDamageModeEnds()
    {
        Pl();
        var enemy = E(2);
        Chipped<NoWallCritUp>(out var ball, "chance=50");
        // 60 + 50 is capped at 100, so the chip adds only 40. The crit hit then deals 4 (10 → 6),
        // and stopping removes exactly those 40, bringing the chance back to 60.
        ball.CritChance = 60;
        ball.Kick(V(12));
        ball.Kick(V(12)); // adds nothing more
        Assert.Equal(100, ball.CritChance);
        Run(0.5f);
        Assert.Equal(6, Hp(enemy));
        ball.StopBall(Vector2.zero);
        Assert.Equal(60, ball.CritChance); // takes back the 40 the cap let in
    }

    [Fact]
    public void PreciseHealthEffectDropsAHeartThenCoolsDown()
    {
        E(2);
        E(4);
        Chipped<PreciseHealthEffect>(out var ball, "chance=100");
        ball.Kick(V(12));
        Run(0.5f);
        // The ball passes both enemies within 0.5 s, yet only one heart appears even though the
        // chance is 100.
        Assert.Single(Object.FindObjectsOfType<HealthDropItem>());
    }

    [Fact]
    public void RandomBoostTurnsAndSpeedsTheBallAndAddsDamageOnceBoosted()
    {
        Chipped<RandomBoost>(out var ball, "damage=3 amount=20");
        ball.Kick(V(10));
        Run(0.25f);
        // The second kick comes 0.25 s into the boost, and the speed check follows 0.55 s after
        // that.
        ball.Kick(V(10)); // restarts the boost timer
        Run(0.55f);
        // 12 is the kick speed of 10 raised by 20 %.
        Assert.Equal(12f, ball.RBody.velocity.magnitude, 3);
        // The turn is random, so the enemy is placed 2 units ahead along whatever direction the
        // ball now has.
        var at = (Vector2)ball.transform.position + ball.RBody.velocity.normalized * 2;
        var enemy = E(at.x, at.y);
        Run(0.3f);
        Assert.Equal(5, Hp(enemy)); // 2 + 3
    }

    [Fact]
    public void ReduceDmgVelocityLowersTheDamageSpeedWhenTheBallStarts()
    {
        var ball = B();
        Chip<ReduceDMGVelocity>(ball, "amount=2000");
        Frames();
        // A kick of 4.6 squares to 21.16. That is above the lowered 20 but below the base 25, so
        // damage mode starting proves the threshold moved.
        Assert.Equal(20f, ball.SqrDamageActivation, 3); // 5 x 5 less 20 %
        ball.Kick(V(4.6f));
        Assert.True(ball._dmgMode);
    }

    [Fact]
    public void RubberBandPullsAFarBallBackToThePlayer()
    {
        Player(V(-3));
        Chipped<RubberBand>(out var ball, "effect=100", ("maxDistance", 3f));
        (ball.transform.position, ball.RBody.gravityScale) = (new Vector3(3, 0), 1);
        Frames(3);
        Assert.True(ball.RBody.velocity.x < 0);
    }

    [Fact]
    public void ShotgunFiresOnEveryThirdKick()
    {
        Player(V(-3));
        var enemy = E(1.5f);
        var gun = new GameObject("Gun");
        gun.transform.position = new Vector3(1, 0);
        var box = gun.AddComponent<BoxCollider2D>();
        (box.size, box.isTrigger) = (V(2, 2), true);
        gun.AddComponent<ParticleSystem>();
        var shotgun = Chipped<Shotgun>(out var ball, "damage=7", ("shotgunDmg", Put<ShotgunDmg>(gun, null, ("damageTag", "Enemy"))));
        var spark = Get<GameObject>(shotgun, "sparkObject");
        for (int i = 0; i < 3; i++)
        {
            // Kicks with a zero vector keep the ball still, so the test counts kicks only and no
            // ball hit can reach the enemy.
            ball.Kick(Vector2.zero);
            Frames();
            // The check only bites on the second kick, when i is 1.
            Assert.True(i != 1 || spark.activeSelf); // sparks before the shot
        }
        // 3 HP is 10 less the shot's damage of 7. The spark is off again after firing.
        Assert.Equal((3, false), (Hp(enemy), spark.activeSelf));
    }

    [Fact]
    public void WallAvoidTurnsTheBallAlongAWallAhead()
    {
        Wall(4, 0, 1, 6);
        // The mask holds only the wall layer bit.
        Chipped<WallAvoid>(out var ball, "effect=100", ("wallLayer", (LayerMask)(1 << WallLayer)));
        ball.Kick(V(12, 1));
        Run(0.5f);
        // The wall face is at x = 3.5 and the ball's radius is 0.25, so staying below 3.25 means
        // the ball never touched the wall.
        Assert.True(ball.transform.position.x < 3.25f);
        // The kick's speed is √145 ≈ 12.04, and 0.95 × 12.04 ≈ 11.44, which matches 11.4 at one
        // decimal place.
        Assert.Equal(11.4f, ball.RBody.velocity.y, 1); // along the wall at 95 % of the speed
    }

    [Fact]
    public void WallScaleUpGrowsTheBallOnWallHitsUntilDamageModeEnds()
    {
        Wall(4, 0, 1, 6);
        Chipped<WallScaleUp>(out var ball, "effect=25 count=3");
        ball.Kick(V(12));
        Run(1f);
        // One wall hit within the second grows the ball once by 25 %.
        Assert.Equal(1.25f, ball.transform.localScale.x, 3);
        ball.StopBall(Vector2.zero);
        // 0.6 s after stopping, the scale has returned to 1.
        Run(0.6f);
        Assert.Equal(1f, ball.transform.localScale.x, 3);
    }

    [Fact]
    public void WallSpeedUpArmedByLeavingDamageModeSpeedsUpTheNextWallHit()
    {
        Wall(4, 0, 1, 6);
        Chipped<WallSpeedUp>(out var ball, "amount=20 count=1");
        ball.Kick(V(12));
        // Stopping the first kick, and so leaving damage mode, is what arms the chip for the next
        // wall hit.
        ball.StopBall(Vector2.zero);
        ball.Kick(V(12));
        Run(0.4f);
        // 14.4 is the kick speed of 12 raised by 20 %.
        Assert.Equal(14.4f, ball.RBody.velocity.x, 3);
    }
}
