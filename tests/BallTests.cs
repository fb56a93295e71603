using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AlvoLio.Tools;
using FMODUnity;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

/// <summary>
/// Balls, chips and the player as their prefabs are put together, on the enemy test stage (stage controller, effector,
/// damage texts, drops). Balls fly without gravity; enemies are 1x1 "Enemy"-tagged triggers with MonsterHealth.
/// </summary>
public abstract class BallTest : EnemyTest
{
    protected static Vector2 V(float x, float y = 0) => new Vector2(x, y);

    protected MonsterHealth E(float x, float y = 0, int hp = 10) => Enemy<MonsterHealth>(V(x, y), hp);

    protected Ball B(string stats = "") => B<Ball>(stats);

    /// <summary>A ball at the origin: body, collider, animator, particles, sound controller and chip container; b_basic's stats
    /// (damage 2, damage speed 5) plus the given "name=value" ones; NormalBallDmg and the enemy trigger forwarder.</summary>
    protected T B<T>(string stats = "", bool dmg = true, bool fwd = true, Type sound = null) where T : Ball
    {
        var go = new GameObject(typeof(T).Name) { tag = "Ball" };
        go.AddComponent<Rigidbody2D>().gravityScale = 0;
        go.AddComponent<CircleCollider2D>().radius = 0.25f;
        var ball = On<T>(go, ("ballAnimator", go.AddComponent<Animator>()), ("particleTrace", go.AddComponent<ParticleSystem>()),
            ("_wallHitParticle", Child(go.transform, "WallHit").AddComponent<ParticleSystem>()), ("ballChipContainer", Child(go.transform, "ChipContainer").transform),
            ("_soundController", Snd(go, sound ?? typeof(FMODBallSoundController))));
        ball.Stats = new BallStats(Initial, "b_basic");
        var (names, values) = Parse(stats);
        ball.Stats.StatNames.AddRange(names);
        ball.Stats.StatValues.AddRange(values);
        if (dmg) On<NormalBallDmg>(go, ("ball", ball));
        if (fwd) Fwd(ball, "Enemy", ball.EnterEnemyTrigger, ball.ExitEnemyTrigger);
        return ball;
    }

    /// <summary>A script on the ball (or on a new child of it), wired as the prefab does; see Fill.</summary>
    protected static T P<T>(Ball b, params (string, object)[] fields) where T : Component => Fill(On<T>(b.gameObject, fields), b);

    protected static T P<T>(Ball b, string child, params (string, object)[] fields) where T : Component => Fill(On<T>(Child(b.transform, child), fields), b);

    /// <summary>A ball chip prefab added with Ball.AddChip and its "name=value" stats, as the stage adds them.</summary>
    protected T Chip<T>(Ball b, string stats, params (string, object)[] fields) where T : BallChip
        => Chip(b, stats, Fill(On<T>(new GameObject(typeof(T).Name), fields), b));

    protected static T Chip<T>(Ball b, string stats, T prefab) where T : BallChip
    {
        EngineHost.MakePrefab(prefab.gameObject);
        var (names, values) = Parse(stats);
        b.AddChip(prefab.gameObject, names, values);
        return b.GetComponentInChildren<T>();
    }

    /// <summary>A character chip prefab instantiated and added with PlayerBehaviour.AddChip, as the stage adds them.</summary>
    protected static T Equip<T>(PlayerBehaviour p, string stats, params (string, object)[] fields) where T : CharChip
        => Equip(p, stats, Fill(On<T>(new GameObject(typeof(T).Name), fields), null));

    protected static T Equip<T>(PlayerBehaviour p, string stats, T prefab) where T : CharChip
    {
        EngineHost.MakePrefab(prefab.gameObject);
        var chip = UnityEngine.Object.Instantiate(prefab);
        var (names, values) = Parse(stats);
        p.AddChip(chip, names, values);
        return chip;
    }

    /// <summary>The player at (-3, 0) with the run's StrikerSteve stats, a chip container and its kick (10, charged 20) and stop.</summary>
    protected (PlayerBehaviour p, KickAttack kick, StopBall stop) Pl(int hp = 5)
    {
        var p = Player(V(-3), hp);
        Initial.RegisterToDatabase(RunSave, "Characters", "StrikerSteve", DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName);
        p.SetPlayerStats(new PlayerStats(RunSave));
        p.ControlSettings.normalKickVelocity = 5;
        Set(p, ("chipContainer", Child(p.transform, "Chips").transform));
        var kick = Fill(On<KickAttack>(Child(p.transform, "Kick"), ("_playerBehaviour", p), ("shader", p.GetComponent<SpriteRenderer>()),
            ("chargeKickParticle", Fill(On<ChargeKickParticle>(Child(p.transform, "Circle")), null))), null);
        var stop = Fill(On<StopBall>(Child(p.transform, "Stop"), ("_playerBehaviour", p)), null);
        EngineHost.Frame();
        return (p, kick, stop);
    }

    protected static GameObject Child(Transform parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>A sound controller on go with an emitter for each of its emitter fields.</summary>
    protected static Component Snd(GameObject go, Type type)
    {
        var c = go.AddComponent(type);
        for (var t = type; t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (f.FieldType == typeof(StudioEventEmitter)) f.SetValue(c, go.AddComponent<StudioEventEmitter>());
        return c;
    }

    /// <summary>Wires what a prefab wires by hand and the test left empty: the ball, its body, animator and sound controller,
    /// other sound controllers, a child for each engine part (particles, lines, sprites, emitters, transforms, objects; colliders
    /// switched off) and "everything" for empty layer masks.</summary>
    protected static T Fill<T>(T c, Ball b) where T : Component
    {
        var snd = b == null ? null : EngineHost.GetField<FMODBallSoundController>(b, "_soundController");
        for (var t = c.GetType(); t.Assembly != typeof(Component).Assembly; t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                Type ft = f.FieldType;
                object v = f.GetValue(c);
                if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.Name == "target" || (v is UnityEngine.Object o && o != null)) continue;
                if (ft == typeof(LayerMask)) v = ((LayerMask)v).value == 0 ? (LayerMask)~0 : v;
                else if (ft == typeof(Ball)) v = b;
                else if (ft == typeof(Rigidbody2D)) v = ((Component)b ?? c).GetComponent<Rigidbody2D>();
                else if (ft == typeof(Animator) && b != null) v = b.ballAnimator;
                else if (snd != null && ft.IsInstanceOfType(snd)) v = snd;
                else if (ft.Name.StartsWith("FMOD")) v = Snd(c.gameObject, ft);
                else if (ft == typeof(GameObject)) v = Child(c.transform, f.Name);
                else if (ft == typeof(Transform)) v = Child(c.transform, f.Name).transform;
                else if (typeof(Component).IsAssignableFrom(ft) && ft.Assembly == typeof(Component).Assembly)
                {
                    var part = Child(c.transform, f.Name).AddComponent(ft);
                    if (part is Collider2D col) col.enabled = false;
                    v = part;
                }
                else continue;
                f.SetValue(c, v);
            }
        return c;
    }

    /// <summary>A LANRIRIA forwarder on the object, with inspector listeners for the given tag.</summary>
    protected static void Fwd(Component on, string tag, UnityAction<Collider2D> enter = null, UnityAction<Collider2D> exit = null,
        UnityAction<Collision2D> hit = null, UnityAction<Collider2D> stay = null)
    {
        var f = On<LANRIRIA_CollisionForward2D>(on.gameObject, ("Tags", new[] { tag }));
        if (enter != null) UnityEventTools.AddPersistentListener(EngineHost.GetField<TriggerEvent2D>(f, "EnterTriggerEvent"), enter);
        if (exit != null) UnityEventTools.AddPersistentListener(EngineHost.GetField<TriggerEvent2D>(f, "ExitTriggerEvent"), exit);
        if (stay != null) UnityEventTools.AddPersistentListener(EngineHost.GetField<TriggerEvent2D>(f, "StayTriggerEvent"), stay);
        if (hit != null) UnityEventTools.AddPersistentListener(EngineHost.GetField<CollisionEvent2D>(f, "EnterCollisionEvent"), hit);
    }

    static (List<string>, List<int>) Parse(string stats)
    {
        var pairs = stats.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(s => s.Split('=')).ToList();
        return (pairs.Select(p => p[0]).ToList(), pairs.Select(p => int.Parse(p[1])).ToList());
    }
}

/// <summary>Issue 8, jobs 19-20: the ball core and each special ball.</summary>
public class BallTests : BallTest
{
    [Theory]
    [InlineData(12, 0, 8)]   // above the damage speed: damage mode, 2 damage
    [InlineData(12, 100, 6)] // a critical hit doubles it
    [InlineData(4, 100, 10)] // too slow: nothing
    public void KickedBallHurtsAnEnemyOnceOnlyInDamageMode(float speed, int crit, int hp)
    {
        var enemy = E(2);
        var ball = B();
        EngineHost.Frame();
        ball.CritChance = crit;
        ball.Kick(V(speed));
        Assert.Equal(speed > 5, ball._dmgMode);
        EngineHost.Run(0.5f);
        Assert.Equal(hp, Hp(enemy));
    }

    [Fact]
    public void AnEnemyEnteredWhileSlowIsHitWhenTheFastBallLeavesIt()
    {
        var enemy = E(0);
        var ball = B();
        EngineHost.Frames(2);
        ball.Kick(V(12));
        EngineHost.Run(0.3f);
        Assert.Equal(8, Hp(enemy));
    }

    [Fact]
    public void BallsLeavingTheBordersOrTeleportedStopAtTheirSpawn()
    {
        var ball = B();
        var respawn = Child(null, "Respawn").transform;
        respawn.position = new Vector3(0, 3);
        var border = Wall(6, 0, 1, 4, "Untagged");
        border.isTrigger = true;
        On<BallBorders>(border.gameObject, ("_respawnPos", respawn));
        EngineHost.Frame();
        ball.Kick(V(12));
        EngineHost.Run(0.6f);
        Assert.Equal((0f, 3f, 0f), (ball.transform.position.x, ball.transform.position.y, ball.RBody.velocity.x));

        Set(Stage, ("ballInstances", new[] { ball }));
        var teleport = On<BallToTransform>(respawn.gameObject, ("ballSpawn", border.transform));
        ball.Kick(V(0, 12));
        teleport.TeleportBalls();
        Assert.Equal((6f, 0f), (ball.transform.position.x, ball.RBody.velocity.y));
        ball.transform.position = Vector3.zero;
        teleport.TeleportBalls(); // once only
        Assert.Equal(0f, ball.transform.position.x);
    }

    [Fact]
    public void ChargeBallHoldsItsKicksAndFiresTheirSumAfterTheChargeTime()
    {
        var ball = Fill(B<Charge>("velocity=50"), null);
        EngineHost.Frame();
        ball.Kick(V(4));
        ball.Kick(V(4));
        Assert.Equal((0f, RigidbodyConstraints2D.FreezeAll), (ball.RBody.velocity.x, ball.RBody.constraints));
        EngineHost.Run(2.1f);
        Assert.Equal(12f, ball.RBody.velocity.x, 3); // 2 x (4 + 50 %)
        Assert.True(ball._dmgMode);
    }

    [Fact]
    public void AxeSticksInAWallThenHomesBackToThePlayer()
    {
        Player(V(-3));
        Wall(8, 0, 1, 4);
        var ball = B<Ball>(dmg: false, sound: typeof(FMODAxeBallSoundController));
        var axe = P<AxeDmg>(ball, "Axe", ("stuckTime", 1f));
        axe.gameObject.AddComponent<CircleCollider2D>().isTrigger = true;
        Fwd(ball, "LevelElements", hit: axe.OnLevelElementHit);
        EngineHost.Frame();
        ball.Kick(V(12));
        EngineHost.Run(1f);
        Assert.Equal((0f, 0f), (ball.RBody.velocity.x, ball.RBody.gravityScale));
        Assert.Contains("WallStuck", ball.ballAnimator.firedTriggers);
        EngineHost.Run(1.2f);
        Assert.Equal(-3f, ball.RBody.velocity.x, 3);
    }

    [Fact]
    public void BiteBallLatchesOnBitesItsCountThenLetsGo()
    {
        var enemy = E(2);
        var ball = B<Ball>("count=3", dmg: false, fwd: false);
        Fwd(ball, "Enemy", P<BiteDmg>(ball).StartBite);
        EngineHost.Frame();
        ball.Kick(V(12));
        EngineHost.Run(0.5f);
        Assert.Equal((8, false, 0f), (Hp(enemy), ball.enabled, ball.RBody.velocity.x));
        EngineHost.Run(1.6f);
        Assert.Equal((4, true), (Hp(enemy), ball.enabled));
    }

    [Fact]
    public void BoltBallHoversUntilKickedAndItsFirstHitDealsTheEffectDamage()
    {
        var first = E(2);
        var second = E(4);
        var ball = B<Ball>("effect=5", dmg: false, sound: typeof(FMODBoltBallSoundController));
        P<BoltDmg>(ball);
        EngineHost.Frame();
        Assert.Contains("Hover", ball.ballAnimator.firedTriggers);
        ball.Kick(V(12));
        EngineHost.Run(0.6f);
        Assert.Equal((5, 8, true), (Hp(first), Hp(second), ball.unstoppable));
    }

    [Fact]
    public void BulletBallRecoilsThePlayerOnItsShotAndSpendsItsDamageOnHits()
    {
        var player = Player(V(-3));
        var enemy = E(3, 0, 40);
        var ball = B<Ball>(dmg: false);
        ball.Stats.Dmg = 25;
        var shell = new GameObject("Shell");
        shell.AddComponent<Rigidbody2D>();
        shell.AddComponent<SpriteRenderer>();
        EngineHost.MakePrefab(shell);
        P<BulletDmg>(ball, ("shellPrefab", shell), ("knockbackPower", 5f), ("speedMultiplier", 2f));
        EngineHost.Frame();
        ball.Kick(V(6));
        EngineHost.Run(0.1f);
        Assert.Equal((12f, -5f), (ball.RBody.velocity.x, player.Body.velocity.x));
        Assert.Single(UnityEngine.Object.FindObjectsOfType<SpriteRenderer>(), s => s.name == "Shell(Clone)");
        EngineHost.Run(0.5f);
        Assert.Equal(15, Hp(enemy)); // the full 25 on the first hit; each hit spends 10 of it
    }

    [Fact]
    public void SawBallFreezesOnAnEnemyAndTicksAreaDamageFourTimes()
    {
        var first = E(2);
        var second = E(3.5f);
        var ball = B<Ball>(dmg: false, sound: typeof(FMODSawBallSoundController));
        P<SawDmg>(ball);
        EngineHost.Frame();
        ball.Kick(V(12));
        EngineHost.Run(0.5f);
        Assert.Equal((RigidbodyConstraints2D.FreezeAll, false), (ball.RBody.constraints, ball.enabled));
        EngineHost.Run(1f);
        Assert.Equal((2, 2, true), (Hp(first), Hp(second), ball.enabled));
    }

    [Fact]
    public void WallCanonSticksToAWallAndShootsAwayFromIt()
    {
        var enemy = E(-2);
        Wall(4, 0, 1, 6);
        var shot = new GameObject("Shot");
        shot.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        shot.AddComponent<CircleCollider2D>().isTrigger = true;
        On<Projectile>(shot);
        var hit = Fill(On<WallCanonProjectile>(shot), null);
        Fwd(hit, "Enemy", hit.Hit);
        EngineHost.MakePrefab(shot);
        var ball = B();
        var canon = P<WallCanon>(ball, "Canon", ("_projectilePrefab", shot));
        canon.gameObject.AddComponent<CircleCollider2D>().isTrigger = true;
        Fwd(ball, "LevelElements", hit: canon.WallCollision);
        EngineHost.Frame();
        ball.Kick(V(12));
        EngineHost.Run(0.5f);
        Assert.Equal(RigidbodyConstraints2D.FreezeAll, ball.RBody.constraints);
        EngineHost.Run(1.5f);
        Assert.Equal(8, Hp(enemy)); // the first shot, a second after sticking, with the ball's damage
        ball.Kick(V(-12));
        Assert.Equal(RigidbodyConstraints2D.None, ball.RBody.constraints);
    }

    [Fact]
    public void WrapperMovesItsChipsOntoAnotherBallAndWrapsIt()
    {
        var target = B();
        var wrapper = B();
        wrapper.name = "BallWrapper";
        EngineHost.Frame();
        var chip = Chip<GravityScaleEffect>(wrapper, "count=30");
        Set(Stage, ("ballInstances", new[] { wrapper, target }));
        P<Wrapper>(wrapper, "Wrap", ("_chipContainer", chip.transform.parent));
        EngineHost.Frame();
        Assert.Equal((target, target.transform), (chip.MyBall, wrapper.transform.parent));
        target.RBody.gravityScale = 1;
        target.Kick(V(12));
        Assert.Equal(0.7f, target.RBody.gravityScale, 3);
        Assert.Contains("DMG", wrapper.ballAnimator.firedTriggers);
    }

    [Fact]
    public void BananaAnimatorFollowsDamageMode()
    {
        var ball = B();
        P<BananaAnim>(ball);
        EngineHost.Frame();
        ball.Kick(V(12));
        Assert.True(ball.ballAnimator.bools["DMG"]);
        ball.StopBall(Vector2.zero);
        Assert.False(ball.ballAnimator.bools["DMG"]);
    }

    [Fact]
    public void NanoParticleShattersOnAKickInDamageModeAndReturnsAfterIt()
    {
        var ball = B<Ball>("count=5", sound: typeof(FMODNanoParticleBallSoundController));
        var nano = P<NanoParticle>(ball);
        EngineHost.Frame();
        ball.Kick(V(12));
        ball.Kick(V(12));
        Assert.Equal(5, EngineHost.GetField<ParticleSystem>(nano, "dmgParticles").particleCount);
        ball.StopBall(Vector2.zero);
        Assert.True(EngineHost.GetField<ParticleSystem>(nano, "returnParticles").isPlaying);
    }

    [Fact]
    public void NanoSplitBurstsIntoMinisOnAWallAndMergesBack()
    {
        Wall(4, 0, 1, 6);
        var mini = B<Ball>(sound: typeof(FMODMiniSlimeBallSoundController));
        EngineHost.MakePrefab(mini.gameObject);
        var ball = B<Ball>("count=3", sound: typeof(FMODSlimeBallSoundController));
        var body = ball.GetComponent<Collider2D>();
        Fill(On<NanoSplit>(Child(EngineHost.GetField<Transform>(ball, "ballChipContainer"), "Split"), ("miniPrefab", mini.gameObject),
            ("miniStats", new BallStats(Initial, "b_basic")), ("toggleColls", new[] { body })), ball);
        EngineHost.Frame();
        ball.Kick(V(12));
        EngineHost.Run(0.5f);
        Assert.Equal(4, UnityEngine.Object.FindObjectsOfType<Ball>().Length);
        Assert.False(body.enabled);
        EngineHost.Run(5.2f);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<Ball>());
        Assert.True(body.enabled);
    }

    [Fact]
    public void EnergyLineSpansTwoWallHitsAndHurtsEnemiesOnIt()
    {
        Wall(4, 0, 1, 6);
        Wall(-4, 0, 1, 6);
        var line = new GameObject("Line");
        line.AddComponent<BoxCollider2D>().isTrigger = true;
        Set(On<EnergyLine>(line), ("lineSprite", line.AddComponent<SpriteRenderer>()), ("lineCollider", line.GetComponent<BoxCollider2D>()));
        EngineHost.MakePrefab(line);
        var ball = B("count=2");
        Fill(On<EnergyLineGenerate>(Child(EngineHost.GetField<Transform>(ball, "ballChipContainer"), "Lines"), ("_energyLinePrefab", line)), ball);
        EngineHost.Frame();
        ball.Kick(V(12));
        EngineHost.Run(0.3f);
        ball.Kick(V(-12));
        EngineHost.Run(0.7f);
        var enemy = E(0);
        EngineHost.Frames(2);
        Assert.Equal(8, Hp(enemy));
    }

    [Fact]
    public void DragonBitesTheNearestEnemyWhileTheBallIsStone()
    {
        var near = E(0, 3, 20);
        var far = E(6, 6, 20);
        var ball = B<Ball>(sound: typeof(FMODDragonBallSoundController));
        P<DragonEffect>(ball);
        EngineHost.Frame();
        ball.Kick(V(0, -1));
        Assert.True(ball.ballAnimator.bools["Stone"]);
        EngineHost.Run(0.5f);
        Assert.Equal((10, 20), (Hp(near), Hp(far)));
        EngineHost.Run(4f);
        Assert.False(ball.ballAnimator.bools["Stone"]);
    }
}
