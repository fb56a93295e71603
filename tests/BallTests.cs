/*
 * Builds balls, chips and the player in code the way their prefabs would be, on the enemy test
 * stage, then tests the ball core and each special ball. Put adds a component, sets the given
 * serialized fields by reflection, and hands it to Fill, which wires every still-empty serialized
 * field to the ball's parts, new child objects or empty defaults. Chip and Equip turn a built
 * object into a prefab and add it through the game's own AddChip, with stats parsed from
 * "name=value" strings into parallel lists. Fwd attaches a tag-filtered collision forwarder whose
 * listeners are persistent, like inspector wiring. Tests build everything first, run a frame so
 * scripts start, then drive time with Run or Frames.
 */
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

/// <summary>Balls, chips and the player as their prefabs are put together, on the enemy test stage. Balls fly without
/// gravity; enemies are 1x1 "Enemy"-tagged triggers with MonsterHealth.</summary>
public abstract class BallTest : EnemyTest
{
    protected static Vector2 V(float x, float y = 0) => new Vector2(x, y);
    /// <summary>
    /// Run advances the simulation by seconds, while Frames steps whole frames.
    /// </summary>
    protected static void Run(float seconds) => EngineHost.Run(seconds);
    protected static void Frames(int n = 1) => EngineHost.Frames(n);
    /// <summary>
    /// The ball's chip container is a private field, read by reflection.
    /// </summary>
    protected static Transform Chips(Ball b) => Get<Transform>(b, "ballChipContainer");

    protected MonsterHealth E(float x, float y = 0, int hp = 10)
    {
        var health = Enemy<MonsterHealth>(V(x, y));
        // maxHP is set right after Enemy creates the component, before any frame runs.
        health.maxHP = hp;
        return health;
    }

    protected Ball B(string stats = "", float x = 0) => B<Ball>(stats, x);

    /// <summary>A ball at (x, 0): body, collider, animator, particles, sound controller and chip container; b_basic's stats
    /// (damage 2, damage speed 5) plus the given "name=value" ones; NormalBallDmg and the enemy trigger forwarder.</summary>
    protected T B<T>(string stats = "", float x = 0, bool dmg = true, bool fwd = true, Type sound = null) where T : Ball
    {
        var go = new GameObject(typeof(T).Name) { tag = "Ball" };
        go.transform.position = new Vector3(x, 0);
        // Gravity 0 keeps kicked balls flying straight. The 0.25 radius is what places the ball's
        // edge a quarter unit short of what it touches.
        go.AddComponent<Rigidbody2D>().gravityScale = 0;
        go.AddComponent<CircleCollider2D>().radius = 0.25f;
        var ball = Put<T>(go, null, ("ballAnimator", go.AddComponent<Animator>()), ("particleTrace", go.AddComponent<ParticleSystem>()),
            ("ballChipContainer", Child(go.transform, "ChipContainer").transform), ("_soundController", Fill(go.AddComponent(sound ?? typeof(FMODBallSoundController)), null)));
        ball.Stats = new BallStats(Initial, "b_basic");
        // Extra stats are appended after the b_basic entries, not merged into them.
        var (names, values) = Parse(stats);
        ball.Stats.StatNames.AddRange(names);
        ball.Stats.StatValues.AddRange(values);
        // Special balls pass dmg or fwd as false so they can install their own damage script or
        // forwarder instead.
        if (dmg) Put<NormalBallDmg>(go, ball);
        if (fwd) Fwd(ball, "Enemy", ball.EnterEnemyTrigger, ball.ExitEnemyTrigger);
        return ball;
    }

    /// <summary>A script on the ball or on a new child of it.</summary>
    protected static T P<T>(Ball b, params (string, object)[] fields) where T : Component => Put<T>(b.gameObject, b, fields);

    /// <summary>
    /// This places the component on a new child named after child, rather than on the ball itself.
    /// </summary>
    protected static T P<T>(Ball b, string child, params (string, object)[] fields) where T : Component => Put<T>(Child(b.transform, child), b, fields);

    /// <summary>A ball chip prefab added with its "name=value" stats, as the stage adds them.</summary>
    protected static T Chip<T>(Ball b, string stats, params (string, object)[] fields) where T : BallChip
        => Chip(b, stats, Put<T>(new GameObject(typeof(T).Name), b, fields));

    protected static T Chip<T>(Ball b, string stats, T prefab) where T : BallChip
    {
        // The chip object becomes a prefab before AddChip, so the ball adds its own copy and not
        // this object.
        EngineHost.MakePrefab(prefab.gameObject);
        var (names, values) = Parse(stats);
        b.AddChip(prefab.gameObject, names, values);
        // This returns the first T under the ball, which is the new chip unless one of that type
        // was already there.
        return b.GetComponentInChildren<T>();
    }

    /// <summary>A character chip prefab instantiated and added with its stats, as the stage adds them.</summary>
    protected static T Equip<T>(PlayerBehaviour p, string stats, params (string, object)[] fields) where T : CharChip
        => Equip(p, stats, Put<T>(new GameObject(typeof(T).Name), null, fields));

    protected static T Equip<T>(PlayerBehaviour p, string stats, T prefab) where T : CharChip
    {
        EngineHost.MakePrefab(prefab.gameObject);
        // Unlike Chip, the copy is made here and handed to AddChip, and that same copy is
        // returned.
        var chip = UnityEngine.Object.Instantiate(prefab, p.transform.position, Quaternion.identity); // the player spawns where its chips do
        var (names, values) = Parse(stats);
        p.AddChip(chip, names, values);
        return chip;
    }

    /// <summary>The player at (-3, 0) with the run's StrikerSteve stats, a chip container and its kick (10, charged 20) and stop.</summary>
    protected (PlayerBehaviour p, KickAttack kick, StopBall stop) Pl(int hp = 5, bool started = true)
    {
        var p = Player(V(-3), hp);
        // The StrikerSteve character entry is registered into the run save before PlayerStats
        // reads it.
        Initial.RegisterToDatabase(RunSave, "Characters", "StrikerSteve", DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName);
        p.SetPlayerStats(new PlayerStats(RunSave));
        p.ControlSettings.normalKickVelocity = 5;
        // chipContainer is private, so it is set by reflection to a new child.
        Set(p, ("chipContainer", Child(p.transform, "Chips").transform));
        // shader reads the SpriteRenderer that Player must already have put on the player.
        var kick = Put<KickAttack>(Child(p.transform, "Kick"), null, ("_playerBehaviour", p), ("shader", p.GetComponent<SpriteRenderer>()),
            ("chargeKickParticle", Put<ChargeKickParticle>(Child(p.transform, "Circle"), null)));
        var stop = Put<StopBall>(Child(p.transform, "Stop"), null, ("_playerBehaviour", p));
        if (started)
            Frames();
        return (p, kick, stop);
    }

    /// <summary>An energy line prefab: a sprite and a trigger box.</summary>
    protected static GameObject Line<T>() where T : EnergyLine
    {
        var line = new GameObject("Line");
        line.AddComponent<BoxCollider2D>().isTrigger = true;
        Put<T>(line, null, ("lineSprite", line.AddComponent<SpriteRenderer>()), ("lineCollider", line.GetComponent<BoxCollider2D>()));
        // The line is a prefab, so the generator makes copies of it.
        EngineHost.MakePrefab(line);
        return line;
    }

    protected static GameObject Child(Transform parent, string name)
    {
        var go = new GameObject(name);
        // false keeps the child's local position at zero under its parent. A null parent gives a
        // root object, as at the ball borders test.
        go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>A component on go with the given serialized fields, the rest filled.</summary>
    protected static T Put<T>(GameObject go, Ball b, params (string, object)[] fields) where T : Component
        => Fill(Set(go.AddComponent<T>(), fields), b);

    /// <summary>Serializer defaults and what a prefab wires where the test left it empty: the ball, its body, animator and
    /// sound controller; new sound controllers; a child for each engine part (colliders off); "everything" for masks.</summary>
    protected static T Fill<T>(T c, Ball b) where T : Component
    {
        // The ball's private sound controller is fetched once so any field of a matching type gets
        // the same instance.
        var snd = b == null ? null : Get<FMODBallSoundController>(b, "_soundController");
        // The loop walks from the concrete type up through its base types and stops at the first
        // one from the engine's own assembly. DeclaredOnly visits each field only once.
        for (var t = c.GetType(); t.Assembly != typeof(Component).Assembly; t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                Type ft = f.FieldType;
                object v = f.GetValue(c);
                // Fields the serializer ignores are skipped, as are fields named "target" and
                // fields already holding a value. Unity objects go through their overloaded !=, so
                // destroyed ones count as empty. LayerMask is a value type and is never skipped
                // for being set.
                if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.Name == "target"
                    || (ft != typeof(LayerMask) && (v is UnityEngine.Object o ? o != null : v != null))) continue;
                // A mask of 0 becomes ~0, all layers, while a nonzero mask is kept.
                if (ft == typeof(LayerMask)) v = ((LayerMask)v).value == 0 ? (LayerMask)~0 : v;
                else if (ft == typeof(string)) v = "";
                else if (ft.IsArray) v = Array.CreateInstance(ft.GetElementType(), 0);
                else if (typeof(UnityEventBase).IsAssignableFrom(ft) || (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))) v = Activator.CreateInstance(ft);
                else if (ft == typeof(Ball)) v = b;
                else if (ft == typeof(Rigidbody2D)) v = ((Component)b ?? c).GetComponent<Rigidbody2D>();
                else if (ft == typeof(Animator) && b != null) v = b.ballAnimator;
                else if (snd != null && ft.IsInstanceOfType(snd)) v = snd;
                else if (ft.Name.StartsWith("FMOD")) v = Fill(c.gameObject.AddComponent(ft), null);
                else if (ft == typeof(GameObject)) v = Child(c.transform, f.Name);
                else if (ft == typeof(Transform)) v = Child(c.transform, f.Name).transform;
                else if (typeof(Component).IsAssignableFrom(ft) && ft.Assembly == typeof(Component).Assembly)
                {
                    var part = Child(c.transform, f.Name).AddComponent(ft);
                    // Engine colliders created as placeholder parts are switched off so they take
                    // no part in physics.
                    if (part is Collider2D col) col.enabled = false;
                    v = part;
                }
                else continue;
                f.SetValue(c, v);
            }
        return c;
    }

    /// <summary>A LANRIRIA forwarder with inspector listeners for the tag.</summary>
    protected static void Fwd(Component on, string tag, UnityAction<Collider2D> enter = null, UnityAction<Collider2D> exit = null,
        UnityAction<Collision2D> hit = null, UnityAction<Collider2D> stay = null)
    {
        // Tags holds only the given tag, so the forwarder reacts to that one tag.
        var f = Put<LANRIRIA_CollisionForward2D>(on.gameObject, null, ("Tags", new[] { tag }));
        // Persistent listeners are stored on the forwarder's private events, so they fire like
        // inspector-wired ones. A null callback adds nothing.
        if (enter != null) UnityEventTools.AddPersistentListener(Get<TriggerEvent2D>(f, "EnterTriggerEvent"), enter);
        if (exit != null) UnityEventTools.AddPersistentListener(Get<TriggerEvent2D>(f, "ExitTriggerEvent"), exit);
        if (stay != null) UnityEventTools.AddPersistentListener(Get<TriggerEvent2D>(f, "StayTriggerEvent"), stay);
        if (hit != null) UnityEventTools.AddPersistentListener(Get<CollisionEvent2D>(f, "EnterCollisionEvent"), hit);
    }

    static (List<string>, List<int>) Parse(string stats)
    {
        // For example, "count=3 damage=1" gives (["count", "damage"], [3, 1]) and "" gives two
        // empty lists. Each value must be an integer, and a token without '=' throws when p[1] is
        // read.
        var pairs = stats.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(s => s.Split('=')).ToList();
        return (pairs.Select(p => p[0]).ToList(), pairs.Select(p => int.Parse(p[1])).ToList());
    }
}

/// <summary>The ball core and each special ball.</summary>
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
        Frames();
        ball.CritChance = crit;
        ball.Kick(V(speed));
        // This is checked right after the kick with no frame in between. 12 is above the damage
        // speed of 5 and 4 is below it.
        Assert.Equal(speed > 5, ball._dmgMode);
        Run(0.5f);
        Assert.Equal(hp, Hp(enemy));
    }

    [Fact]
    public void AnEnemyEnteredWhileSlowIsHitWhenTheBallLeavesIt()
    {
        var enemy = E(0);
        var ball = B();
        // Two frames let the ball register the enemy at its own spawn point while at rest, before
        // the kick.
        Frames(2);
        ball.Kick(V(12));
        Run(0.3f);
        Assert.Equal(8, Hp(enemy));
    }

    [Fact]
    public void BallsLeavingTheBordersOrTeleportedStopAtTheirSpawn()
    {
        var ball = B();
        // A root object, as Child does with a null parent.
        var spawn = Child(null, "Spawn").transform;
        spawn.position = new Vector3(0, 3);
        // The border is "Untagged", a trigger at x = 6 that the ball crosses within 0.6 s at 12
        // units per second.
        var border = Wall(6, 0, 1, 4, "Untagged");
        border.isTrigger = true;
        Put<BallBorders>(border.gameObject, null, ("_respawnPos", spawn));
        Frames();
        ball.Kick(V(12));
        Run(0.6f);
        Assert.Equal((new Vector3(0, 3), 0f), (ball.transform.position, ball.RBody.velocity.x));

        // Setting the stage's ball list is how BallToTransform finds the ball to move.
        Set(Stage, ("ballInstances", new[] { ball }));
        var teleport = Put<BallToTransform>(spawn.gameObject, null, ("ballSpawn", border.transform));
        ball.Kick(V(0, 12));
        teleport.TeleportBalls();
        // The teleport sends the ball to the border's x of 6 and clears the upward velocity from
        // the kick.
        Assert.Equal((6f, 0f), (ball.transform.position.x, ball.RBody.velocity.y));
        ball.transform.position = Vector3.zero;
        teleport.TeleportBalls(); // once only
        Assert.Equal(0f, ball.transform.position.x);
    }

    [Fact]
    public void ChargeHoldsItsKicksAndFiresTheirSumAfterTheChargeTime()
    {
        var ball = B<Charge>("velocity=50");
        Frames();
        ball.Kick(V(4));
        ball.Kick(V(4));
        // Both kicks are held with the ball frozen in place.
        Assert.Equal((0f, RigidbodyConstraints2D.FreezeAll), (ball.RBody.velocity.x, ball.RBody.constraints));
        Run(2.1f);
        Assert.Equal((12f, true), (ball.RBody.velocity.x, ball._dmgMode)); // 2 x (4 + 50 %)
        ball.StopBall(Vector2.zero);
        Frames();
        ball.Kick(V(4));
        Run(0.5f);
        ball.StopBall(Vector2.zero); // cancels that charge with its timer and sound
        Assert.False(Get<FMODUnity.StudioEventEmitter>(ball, "_chargeSound").IsPlaying());
        // Time passes between the canceled charge and the new kicks, so a timer that still ran
        // from the canceled charge would fire early.
        Run(0.5f);
        ball.Kick(V(4));
        ball.Kick(V(4));
        Run(1.1f);
        // 1.1 s after these kicks the ball is still frozen.
        Assert.Equal((0f, RigidbodyConstraints2D.FreezeAll), (ball.RBody.velocity.x, ball.RBody.constraints));
        Run(1f);
        // It has now fired, 2.1 s after the first of these two kicks.
        Assert.Equal(12f, ball.RBody.velocity.x); // fired 2 s after its own first kick
    }

    [Fact]
    public void AxeSticksInAWallThenHomesBackToThePlayer()
    {
        Player(V(-3));
        Wall(8, 0, 1, 4);
        var ball = B<Ball>(dmg: false, sound: typeof(FMODAxeBallSoundController));
        // The ball has no NormalBallDmg, so AxeDmg on its "Axe" child deals the damage. stuckTime
        // is set to 1 s.
        var axe = P<AxeDmg>(ball, "Axe", ("stuckTime", 1f));
        axe.gameObject.AddComponent<CircleCollider2D>().isTrigger = true;
        // Wall collisions tagged "LevelElements" reach the axe through the forwarder.
        Fwd(ball, "LevelElements", hit: axe.OnLevelElementHit);
        Frames();
        ball.Kick(V(12));
        Run(1f);
        // At 12 units per second the wall at x = 8 is reached in about 0.6 s, so after 1 s the axe
        // is stuck with no speed and no gravity.
        Assert.Equal((0f, 0f), (ball.RBody.velocity.x, ball.RBody.gravityScale));
        Assert.Contains("WallStuck", ball.ballAnimator.firedTriggers);
        Run(1.2f);
        // After the extra 1.2 s the axe moves in −x, back toward the player at (-3, 0).
        Assert.Equal(-3f, ball.RBody.velocity.x, 3);
    }

    [Fact]
    public void BiteLatchesOnBitesItsCountThenLetsGo()
    {
        var enemy = E(2);
        // Without the default damage script and forwarder, only StartBite reacts to the enemy.
        var ball = B<Ball>("count=3", dmg: false, fwd: false);
        Fwd(ball, "Enemy", P<BiteDmg>(ball).StartBite);
        Frames();
        ball.Kick(V(12));
        Run(0.5f);
        // After the first bite the ball is disabled and held still on the enemy.
        Assert.Equal((8, false, 0f), (Hp(enemy), ball.enabled, ball.RBody.velocity.x));
        Run(1.6f);
        // Three bites of 2 take the enemy from 10 to 4, and then the ball is enabled again.
        Assert.Equal((4, true), (Hp(enemy), ball.enabled));
    }

    [Fact]
    public void BoltHoversUntilKickedAndItsFirstHitDealsTheEffectDamage()
    {
        var (first, second) = (E(2, 0, 20), E(4, 0, 20));
        var ball = B<Ball>("effect=5", dmg: false, sound: typeof(FMODBoltBallSoundController));
        P<BoltDmg>(ball);
        Frames();
        // The hover trigger fires on the first frame, before any kick.
        Assert.Contains("Hover", ball.ballAnimator.firedTriggers);
        ball.CritChance = 100;
        ball.Kick(V(12));
        Run(0.6f);
        // The enemies have 20 HP, so 20 − 5 × 2 = 10 and 20 − 2 × 2 = 16.
        Assert.Equal((10, 16, true), (Hp(first), Hp(second), ball.unstoppable)); // 5 and 2, doubled
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<DmgTextPunch>(true)); // shown as crits
    }

    [Fact]
    public void BulletRecoilsThePlayerOnItsShotAndSpendsItsDamageOnHits()
    {
        var player = Player(V(-3));
        var enemy = E(3, 0, 60);
        var ball = B<Ball>(dmg: false);
        ball.Stats.Dmg = 25;
        var shell = new GameObject("Shell");
        shell.AddComponent<Rigidbody2D>();
        shell.AddComponent<SpriteRenderer>();
        EngineHost.MakePrefab(shell);
        // The ball's damage is 25, with a shell prefab, a recoil of 5 and a speed multiplier of 2.
        P<BulletDmg>(ball, ("shellPrefab", shell), ("knockbackPower", 5f), ("speedMultiplier", 2f));
        Frames();
        ball.CritChance = 100;
        ball.Kick(V(6));
        Run(0.1f);
        // The kick of 6 leaves at 6 × 2 = 12, and the player is pushed back by the recoil of 5.
        Assert.Equal((12f, -5f), (ball.RBody.velocity.x, player.Body.velocity.x));
        Assert.Single(UnityEngine.Object.FindObjectsOfType<SpriteRenderer>(), s => s.name == "Shell(Clone)");
        Run(0.5f);
        Assert.Equal(10, Hp(enemy)); // all 25, doubled by the crit, on the first hit, which spends 10 of them
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<DmgTextPunch>(true)); // shown as a crit
    }

    [Fact]
    public void SawFreezesOnAnEnemyAndTicksAreaDamageFourTimes()
    {
        // The second enemy at x = 3.5 is 1.5 beyond the first, where the ball stops, so only area
        // damage reaches it.
        var (first, second) = (E(2), E(3.5f));
        var ball = B<Ball>(dmg: false, sound: typeof(FMODSawBallSoundController));
        P<SawDmg>(ball);
        Frames();
        ball.Kick(V(12));
        Run(0.5f);
        Assert.Equal((RigidbodyConstraints2D.FreezeAll, false), (ball.RBody.constraints, ball.enabled));
        Run(1f);
        // 10 − 2 = 8 damage each, matching four ticks of 2.
        Assert.Equal((2, 2, true), (Hp(first), Hp(second), ball.enabled));
    }

    [Fact]
    public void WallCanonSticksToAWallAndShootsAwayFromIt()
    {
        // The enemy at x = -2 is behind the kick, so only a shot fired back from the wall can
        // reach it.
        var enemy = E(-2);
        Wall(4, 0, 1, 6);
        var shot = new GameObject("Shot");
        // The shot is a kinematic trigger, and its forwarder calls Hit on "Enemy" contacts.
        shot.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        shot.AddComponent<CircleCollider2D>().isTrigger = true;
        Put<Projectile>(shot, null);
        var hit = Put<WallCanonProjectile>(shot, null);
        Fwd(hit, "Enemy", hit.Hit);
        EngineHost.MakePrefab(shot);
        var ball = B();
        var canon = P<WallCanon>(ball, "Canon", ("_projectilePrefab", shot));
        canon.gameObject.AddComponent<CircleCollider2D>().isTrigger = true;
        // Wall collisions with the ball call WallCollision on the canon child.
        Fwd(ball, "LevelElements", hit: canon.WallCollision);
        Frames();
        ball.gameObject.SetActive(false); // swallowed and released by the large exploder
        ball.gameObject.SetActive(true);
        ball.Kick(V(12));
        Run(0.5f);
        Assert.Equal(RigidbodyConstraints2D.FreezeAll, ball.RBody.constraints);
        Run(1.5f);
        Assert.Equal(8, Hp(enemy)); // the first shot, a second after sticking, with the ball's damage
        ball.Kick(V(-12));
        // A fresh kick releases the ball from the wall.
        Assert.Equal(RigidbodyConstraints2D.None, ball.RBody.constraints);
    }

    [Fact]
    public void WrapperMovesItsChipsOntoAnotherBallAndWrapsIt()
    {
        // Both balls are built before the single frame, so the chip below is added to a ball that
        // has already started.
        var (target, wrapper) = (B(), B());
        wrapper.name = "BallWrapper";
        Frames();
        var chip = Chip<GravityScaleEffect>(wrapper, "count=30");
        // The stage list gives the Wrapper the other ball to find.
        Set(Stage, ("ballInstances", new[] { wrapper, target }));
        P<Wrapper>(wrapper, "Wrap", ("_chipContainer", Chips(wrapper)));
        Frames();
        // After one frame the chip serves the target, and the wrapper hangs under the target's
        // transform.
        Assert.Equal((target, target.transform), (chip.MyBall, wrapper.transform.parent));
        target.RBody.gravityScale = 1;
        target.Kick(V(12));
        // The moved chip acts on the target's kick, as in the GravityScaleEffect chip test: 1 − 30
        // % = 0.7.
        Assert.Equal(0.7f, target.RBody.gravityScale, 3);
        Assert.Contains("DMG", wrapper.ballAnimator.firedTriggers);
    }

    [Fact]
    public void BananaAnimatorFollowsDamageMode()
    {
        var ball = B();
        P<BananaAnim>(ball);
        Frames();
        ball.Kick(V(12));
        // The bool is set during the kick itself, before any frame runs.
        Assert.True(ball.ballAnimator.bools["DMG"]);
        ball.StopBall(Vector2.zero);
        Assert.False(ball.ballAnimator.bools["DMG"]);
    }

    [Fact]
    public void NanoParticleShattersOnAKickInDamageModeAndReturnsAfterIt()
    {
        var ball = B<Ball>("count=5", sound: typeof(FMODNanoParticleBallSoundController));
        var nano = P<NanoParticle>(ball);
        Frames();
        ball.Kick(V(12));
        ball.Kick(V(12));
        // Two damage-mode kicks leave five damage particles, matching count=5.
        Assert.Equal(5, Get<ParticleSystem>(nano, "dmgParticles").particleCount);
        ball.StopBall(Vector2.zero);
        Assert.True(Get<ParticleSystem>(nano, "returnParticles").isPlaying);
    }

    [Theory]
    [InlineData(3)]
    [InlineData(1)]
    public void NanoSplitBurstsIntoMinisOnAWallAndMergesBack(int count)
    {
        Wall(4, 0, 1, 6);
        var mini = B<Ball>(sound: typeof(FMODMiniSlimeBallSoundController));
        // The mini is made a prefab so the split makes copies of it, and the prefab itself is not
        // counted among the balls.
        EngineHost.MakePrefab(mini.gameObject);
        var ball = B<Ball>($"count={count}", sound: typeof(FMODSlimeBallSoundController));
        var body = ball.GetComponent<Collider2D>();
        Put<NanoSplit>(Child(Chips(ball), "Split"), ball, ("miniPrefab", mini.gameObject), ("miniStats", new BallStats(Initial, "b_basic")), ("toggleColls", new[] { body }));
        Frames();
        ball.Kick(V(12));
        Run(0.5f);
        // count minis plus the main ball, whose body collider is off while it is split.
        Assert.Equal((count + 1, false), (UnityEngine.Object.FindObjectsOfType<Ball>().Length, body.enabled));
        Assert.Contains(V(18), UnityEngine.Object.FindObjectsOfType<Ball>().Select(b => b.RBody.velocity)); // one mini flies straight on, 1.5 times the kick
        Run(5.2f);
        // After 5.2 s more only the main ball is left and its collider is back on.
        Assert.Equal((1, true), (UnityEngine.Object.FindObjectsOfType<Ball>().Length, body.enabled));
    }

    [Fact]
    public void EnergyLineSpansTwoWallHitsAndHurtsEnemiesOnIt()
    {
        Wall(4, 0, 1, 6);
        Wall(-4, 0, 1, 6);
        var ball = B("count=2");
        // The generator sits on a child of the chip container and uses the prefab from Line.
        Put<EnergyLineGenerate>(Child(Chips(ball), "Lines"), ball, ("_energyLinePrefab", Line<EnergyLine>()));
        Frames();
        ball.Kick(V(12));
        Run(0.3f);
        // The return kick after the first wall hit sends the ball to the other wall for the line's
        // second point.
        ball.Kick(V(-12));
        Run(0.7f);
        // The enemy is placed after both wall hits and given two frames for its trigger to
        // register.
        var enemy = E(0);
        Frames(2);
        Assert.Equal(8, Hp(enemy));
    }

    [Fact]
    public void DragonBitesTheNearestEnemyWhileTheBallIsStone()
    {
        // Both enemies have 20 HP, so a bite of 10 is visible. The far one at (6, 6) is the one
        // that must not be picked.
        var (near, far) = (E(0, 3, 20), E(6, 6, 20));
        var ball = B<Ball>(sound: typeof(FMODDragonBallSoundController));
        P<DragonEffect>(ball);
        Frames();
        // A kick of (0, -1) is below the damage speed and heads away from the near enemy above.
        ball.Kick(V(0, -1));
        Assert.True(ball.ballAnimator.bools["Stone"]);
        Run(0.5f);
        // Only the nearest enemy loses HP, and it loses 10.
        Assert.Equal((10, 20), (Hp(near), Hp(far)));
        Run(4f);
        // 4 s later the ball is no longer stone.
        Assert.False(ball.ballAnimator.bools["Stone"]);
    }
}
