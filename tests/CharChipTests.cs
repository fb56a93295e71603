/*
 * Tests for character chips, one per chip. Each builds a player and stage state through the shared
 * BallTest base and equips one chip with a settings string such as "velocity=50 duration=4", plus
 * optional field overrides. It then advances frames or seconds and checks ball velocity, health,
 * kick fields or run-save data. StageBall and ChipPrefab supply the two things chips most often
 * need: a ball in the stage's ballInstances list, and a bare prefab for objects a chip spawns.
 * Chips are equipped before the frames run, so their setup sees the balls and fields the test has
 * already placed.
 */
using System.Collections.Generic;
using Databox;
using UnityEngine;
using Xunit;

/// <summary>Each character chip, added to the player (at -3, 0) as the stage adds them.</summary>
public class CharChipTests : BallTest
{
    /// <summary>A ball at x, handed to the stage as the run's only ball.</summary>
    Ball StageBall(float x)
    {
        // Setting ballInstances to a one-element array replaces whatever the stage held. Tests
        // that need two stage balls set the array themselves, as the teleport test does.
        var ball = B("", x);
        Set(Stage, ("ballInstances", new[] { ball }));
        return ball;
    }

    /// <summary>
    /// Builds a GameObject named after T, puts T on it with no field overrides and registers it
    /// with EngineHost as a prefab, for chip fields that take a prefab reference.
    /// </summary>
    static GameObject ChipPrefab<T>() where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        Put<T>(go, null);
        EngineHost.MakePrefab(go);
        return go;
    }

    [Fact]
    public void AccelerationFieldFromAnAirJumpSpeedsUpBallsPassingIt()
    {
        var (p, _, _) = Pl();
        var field = new GameObject("Field");
        // A trigger collider lets balls pass through the field instead of bouncing off it.
        field.AddComponent<CircleCollider2D>().isTrigger = true;
        Put<AccelerationField>(field, null);
        EngineHost.MakePrefab(field);
        Equip<AccelerationFieldChip>(p, "velocity=50 duration=4", ("accelerationFieldPrefab", field));
        var ball = StageBall(-1);
        Frames();
        // The true argument makes this the air jump on which the chip places its field.
        p.InvokeJump(true);
        ball.Kick(V(-6));
        Run(0.3f);
        // The kick of -6 is expected to read -9, half again as fast, which matches the 50 in the
        // chip's settings.
        Assert.Equal(-9f, ball.RBody.velocity.x, 3);
        Run(2f);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<AccelerationField>()); // lasts the chip's 4 s, not the prefab's 2
    }

    [Fact]
    public void AimDirectionMarksTheBallInKickRange()
    {
        var (p, _, _) = Pl();
        var chip = Equip<AimDirectionPlayerChip>(p, "");
        var range = Child(chip.transform, "Range").AddComponent<CircleCollider2D>();
        (range.isTrigger, range.radius) = (true, 2);
        Fwd(range, "Ball", exit: chip.TriggerLeave, stay: chip.TriggerStay);
        var ball = StageBall(-1.5f);
        Frames(3);
        var aim = Get<GameObject>(chip, "AimObject");
        // The aim marker is expected to be shown and placed at the ball's own x.
        Assert.Equal((true, -1.5f), (aim.activeSelf, aim.transform.position.x));
        ball.transform.position = new Vector3(5, 0);
        Frames(2);
        Assert.False(aim.activeSelf);
    }

    [Fact]
    public void BallsToPlayerPullsAFarSlowBall()
    {
        var (p, _, _) = Pl();
        var ball = StageBall(3);
        Equip<BallsToPlayer>(p, "");
        Frames(3);
        // The ball starts at 3, six units right of the player at -3, so a negative x velocity
        // means it is heading toward the player.
        Assert.True(ball.RBody.velocity.x < 0);
    }

    [Fact]
    public void BallsToPlayerTpReplacesThePullAndTeleportsAStuckBall()
    {
        var (p, _, _) = Pl();
        var ball = B("", -4.6f); // 1.6 away: squared 2.56, past the squared minimum of 2
        Set(Stage, ("ballInstances", new[] { B("", 5), ball })); // the first, with no gravity, is skipped
        var body = ball.GetComponent<Rigidbody2D>();
        (body.gravityScale, body.constraints) = (1, RigidbodyConstraints2D.FreezePositionY); // lying on the ground
        var pull = Equip<BallsToPlayer>(p, "");
        // The teleport chip gets a mask holding only the wall layer, built from the bit shifted by
        // WallLayer.
        Equip<BallsToPlayerTP>(p, "velocity=20", ("levelElementsLayer", (LayerMask)(1 << WallLayer)));
        Run(2.5f);
        // Comparing with == null uses Unity's overloaded equality, which is true once the
        // BallsToPlayer component has been destroyed.
        Assert.True(pull == null);
        // The player stands at -3, so -2 puts the ball one unit from it.
        Assert.Equal(-2f, ball.transform.position.x, 3); // beside the player, on the side it faces
    }

    [Fact]
    public void BonusLifeRevivesOnceThenLeavesTheRun()
    {
        var (p, _, _) = Pl();
        var id = DataBoxTools.AddChipFromInitial(Initial, RunSave, "c_bonuslife");
        // Writing the new id as the character's only chip lets the test check below that the chip
        // removes itself from this list and from the Chips table.
        RunSave.SetData(DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName, DataTable_KEYS.Character._Chips, new StringListType(new List<string> { id }));
        var prefab = Put<BonusLifeChip>(new GameObject("BonusLife"), null, ("runSave", RunSave));
        Child(prefab.transform, "Heart").AddComponent<Animator>();
        var chip = Equip(p, "count=2", prefab);
        Frames();
        p.Health.DecreaseHealth(5, false);
        // After a 5-point hit the player reads 2 HP, the count=2 of the chip's settings.
        Assert.Equal(2, p.Health.CurrentHP.Value);
        Run(2.1f);
        // 2.1 seconds later the chip object is inactive, its id has left the character's chip list
        // and its Chips entry is gone.
        Assert.False(chip.gameObject.activeSelf);
        Assert.Empty(RunSave.GetData<StringListType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName, DataTable_KEYS.Character._Chips).Value);
        Assert.False(RunSave.EntryExists(DataTable_KEYS.Chips.TableName, id));
    }

    [Fact]
    public void CharLineConnectsBallsInDamageModeWithAHurtingLine()
    {
        var (p, _, _) = Pl();
        // The enemy sits at (0, 3), between the two balls at x = -2 and x = 2, so a line joining
        // the balls as they fly upward crosses it.
        var enemy = E(0, 3, 20);
        var balls = new[] { B("", -2), B("", 2) };
        Equip<CharLineConnect>(p, "count=1", ("connectionPrefab", Line<EnergyLineBall>()));
        Frames();
        Stage.PlayerSpawnedCallback();
        foreach (var ball in balls)
        {
            ball.Kick(V(0, 12));
            ball.StopBall(Vector2.zero); // a line needs both balls to have left damage mode once
            ball.Kick(V(0, 12));
        }
        Run(0.5f);
        // The enemy was made with 20 HP, so 10 left means the line did 10 damage within half a
        // second.
        Assert.Equal(10, Hp(enemy));
    }

    [Fact]
    public void ChargedKickGivesTheBallsNextHitExtraDamage()
    {
        var (p, kick, _) = Pl();
        var enemy = E(3);
        var ball = StageBall(-2);
        Equip<ChargedKickDMG>(p, "damage=5", ("_chargedObjectPrefab", ChipPrefab<ChargedObject>()));
        Frames(2);
        // A charge level of 2 is set directly, standing for a held kick, before the kick's trigger
        // sees the ball.
        Set(kick, ("tmpKickChargeLevel", 2f));
        kick.TriggerStay(ball.GetComponent<Collider2D>());
        Run(0.5f);
        Assert.Equal(3, Hp(enemy)); // 2 + 5
    }

    [Fact]
    public void EvadeBallForcePullsABallWhenThePlayerDodges()
    {
        var (p, _, _) = Pl();
        var ball = StageBall(3);
        Equip<EvadeBallForce>(p, "force=50");
        Frames();
        // A dodge value of 100 makes the hit miss, so HP stays 5 while the chip's force still
        // pushes the ball at 3 toward the player.
        p.Stats.Dodge.Value = 100;
        p.Health.DecreaseHealth(1, false);
        Frames();
        Assert.Equal((5, true), (p.Health.CurrentHP.Value, ball.RBody.velocity.x < 0));
    }

    [Fact]
    public void GroundedChipStrengthensKicksAfterStandingLongEnough()
    {
        var (p, kick, _) = Pl();
        // The 0.5 s threshold is shorter than the 0.7 s the player stands, so the kick boost
        // applies.
        Equip<GroundedChip>(p, "kick_strength=25", ("_timerThreshold", 0.5f));
        Set(p, ("OnGrounded", true));
        Run(0.7f);
        Assert.Equal(11.25f, Get<float>(kick, "_kickVelocity"), 3); // 5 x (1 + 10 x 1.25 / 10)
        Set(p, ("OnGrounded", false));
        Frames();
        // One frame off the ground is enough to return the kick velocity to 10.
        Assert.Equal(10f, Get<float>(kick, "_kickVelocity"), 3);
    }

    [Fact]
    public void JumpOnEnemyHurtsItAndBouncesThePlayerOncePerCooldown()
    {
        var (p, _, _) = Pl();
        var enemy = E(-3, -1.5f);
        var prefab = Put<JumpOnEnemyDMGChip>(new GameObject("Stomp"), null);
        var foot = Get<GameObject>(prefab, "colliderObject");
        // The foot collider hangs 0.8 under the player at (-3, 0), over the enemy placed at (-3,
        // -1.5).
        foot.transform.localPosition = new Vector3(0, -0.8f);
        foot.AddComponent<BoxCollider2D>().isTrigger = true;
        Fwd(foot.transform, "Enemy", prefab.TriggerCollision);
        Equip(p, "damage=4 cooldown=1", prefab);
        Run(1.2f);
        // Within 1.2 s and a cooldown of 1, the enemy is expected to lose 4 HP only once, and the
        // player is bounced upward at 10.
        Assert.Equal((6, 10f), (Hp(enemy), p.Body.velocity.y));
    }

    [Fact]
    public void OverChargeDoublesTheKicksMaximumPowerWhenAddedToTheInactivePlayer()
    {
        var (p, kick, _) = Pl(started: false);
        // The player is deactivated so the chip is added to an inactive object; its setup runs
        // when the player is activated again.
        p.gameObject.SetActive(false);
        Equip<OverCharge>(p, "");
        p.gameObject.SetActive(true);
        Frames();
        Assert.Equal(6f, Get<float>(kick, "_maxPower")); // twice MaxEnergy 3
    }

    [Fact]
    public void PreparationStopsMakeTheNextKickHeadForAnEnemy()
    {
        var (p, kick, stop) = Pl();
        E(0, 5);
        var ball = StageBall(-2);
        var other = B("", -2);
        var chip = Equip<Preparation>(p, "chance=50");
        Frames();
        foreach (var stopped in new[] { ball, ball, other })
        {
            stop.StartAbility();
            stop.TriggerStay(stopped.GetComponent<Collider2D>());
            stop.EndAbility();
        }
        Assert.Equal(0.625f, Get<SpriteRenderer>(chip, "targetIcon").size.y); // a sure redirect
        kick.TriggerStay(ball.GetComponent<Collider2D>());
        // From the player at (-3, 0) to the enemy at (0, 5) the rise is 5 over a run of 3.
        Assert.Equal(5f / 3f, ball.RBody.velocity.y / ball.RBody.velocity.x, 3); // from the player at the enemy
        Random.InitState(2); // the next value is over 0.5
        kick.TriggerStay(other.GetComponent<Collider2D>());
        Assert.NotEqual(5f / 3f, other.RBody.velocity.y / other.RBody.velocity.x, 3); // one stop: its own half chance
    }

    [Fact]
    public void ShieldAbsorbsOneHitThenRecharges()
    {
        var (p, _, _) = Pl();
        Equip<ShieldChip>(p, "cooldown=1");
        Frames();
        // The first hit is absorbed by the shield, so HP stays at 5.
        p.Health.DecreaseHealth(1, false);
        Assert.Equal(5, p.Health.CurrentHP.Value);
        // At 0.6 s the shield is down, so the second hit lands: 4 HP.
        Run(0.6f);
        p.Health.DecreaseHealth(1, false);
        Assert.Equal(4, p.Health.CurrentHP.Value);
        Run(0.6f); // the blink is over, the cooldown after it is not
        p.Health.DecreaseHealth(1, false);
        Assert.Equal(3, p.Health.CurrentHP.Value);
        // One more second brings the shield back, so the fourth hit, 2.2 s after the first, is
        // absorbed and HP stays 3.
        Run(1f);
        p.Health.DecreaseHealth(1, false);
        Assert.Equal(3, p.Health.CurrentHP.Value);
    }

    [Fact]
    public void TrickshotFromAnAirKickDropsACoinWhenItsHitKills()
    {
        var (p, kick, _) = Pl();
        var enemy = E(3, 0, 2);
        // Disabling the enemy's own loot makes the single coin found below the trickshot's.
        enemy.DisableLoot();
        var ball = StageBall(-2);
        Equip<TrickshotMidAirChip>(p, "chance=100", ("_trickshotObjectPrefab", ChipPrefab<TrickshotObject>()));
        Frames(2);
        kick.TriggerStay(ball.GetComponent<Collider2D>());
        Run(0.6f);
        Assert.True(enemy == null);
        Assert.Single(Object.FindObjectsOfType<CoinDropItem>());
    }
}
