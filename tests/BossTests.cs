/*
 * Plays through each boss fight in code. Each test builds the boss objects with Mk, On and Set,
 * wires its health thresholds the way the scene would, starts the fight, then advances time with
 * EngineHost.Run and Until and checks phases, attacks, RunFinished and the reward. Main attaches a
 * BossMainHealth whose threshold list and event list are built from the same array, so they stay
 * paired by index. Part attaches a BossBodyPartHealth, and the damage tests hit that part rather
 * than the main health. Rewarded counts what the shared BossRewardSpawn leaves in the scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AnimatorSpriteSwapSystem;
using Boss;
using Boss.Myriapoda;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

/// <summary>Each boss fight from its entry point through its phases to RunFinish and the reward.</summary>
public class BossTests : EnemyTest
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own reward spawner.
    /// </summary>
    readonly BossRewardSpawn reward;

    public BossTests() => reward = Mk<BossRewardSpawn>("Reward");

    /// <summary>
    /// The reward has been spawned once when the scene holds exactly three gum coins and one health
    /// drop. A second spawn would make this false.
    /// </summary>
    bool Rewarded => All<GumCoinDropItem>().Length == 3 && All<HealthDropItem>().Length == 1;

    /// <summary>
    /// Wraps one action in a UnityEvent so that it can go into an hpEvents array.
    /// </summary>
    static UnityEvent Event(UnityAction act)
    {
        var e = new UnityEvent();
        Wire(e, act);
        return e;
    }

    /// <summary>The boss's main health with its health thresholds wired as the scene does (the one at 0 also spawns the reward).</summary>
    BossMainHealth Main(GameObject go, int hp, params (float at, UnityAction act)[] events)
    {
        // The thresholds and the events come from the same tuples, so hpEvents[i] fires at
        // percentEventThreshold[i]. A threshold of exactly 0 gets a wrapper that runs the given
        // action first and then SpawnBossReward.
        var main = On<BossMainHealth>(go, ("mainGameObject", go), ("percentEventThreshold", events.Select(e => e.at).ToArray()),
            ("hpEvents", events.Select(e => Event(e.at == 0 ? () => { e.act(); reward.SpawnBossReward(); } : e.act)).ToArray()));
        // Sets the maximum HP after the component has been added with its fields.
        main.maxHP = hp;
        return main;
    }

    /// <summary>
    /// A damageable part that passes damage on to the boss. The tests show armor taking points off
    /// each hit (5 with armor 1 costs 4) and weakness adding points (9 with weakness 1 costs 10).
    /// </summary>
    static BossBodyPartHealth Part(GameObject go, int armor = 0, int weakness = 0)
        => On<BossBodyPartHealth>(go, ("armor", armor), ("weakness", weakness), ("spriteRenderer", go.GetComponentInChildren<SpriteRenderer>(true)));

    /// <summary>
    /// Makes n remains under a holder that starts inactive, so they stay hidden until the boss's
    /// death shows them.
    /// </summary>
    static Transform[] Remains(int n)
    {
        var holder = new GameObject("Remains");
        holder.SetActive(false);
        return Enumerable.Range(0, n).Select(i => Mk<Transform>("Remain", holder.transform)).ToArray();
    }

    static Transform At(float x, float y, string name = "Point")
    {
        var t = new GameObject(name).transform;
        t.position = new Vector3(x, y);
        return t;
    }

    /// <summary>
    /// Makes n items by calling make with 0 to n-1.
    /// </summary>
    static T[] N<T>(int n, Func<int, T> make) => Enumerable.Range(0, n).Select(make).ToArray();

    /// <summary>
    /// Registers the object as a prefab, so that the code under test can create copies of it.
    /// </summary>
    static GameObject Asset(GameObject go)
    {
        EngineHost.MakePrefab(go);
        return go;
    }

    /// <summary>
    /// Creates an object of a non-public nested data type by name and sets its fields, for data
    /// classes such as RankData that the test cannot name directly.
    /// </summary>
    static object Nested(Type owner, string type, params (string, object)[] fields) => Set(Activator.CreateInstance(owner.GetNestedType(type, BindingFlags.NonPublic)), fields);

    [Fact]
    public void BigBugChargesCrashesIntoTheWallAdvancesTheHolesAndDies()
    {
        Difficulty(50, 0, 0, 2); // 10 HP + 10/100 x 50 x 2 squared = 30
        Player(new Vector2(-3.5f, 0));
        Wall(-6.5f, 0, 1, 6);
        var rock = Asset(Mk<RockScript>("Rock").gameObject);
        var go = Body(Vector2.zero, "BigBug");
        // Flipped on x. The charge then goes left, toward the player and the wall.
        go.transform.localScale = new Vector3(-1, 1, 1);
        var bug = On<BigBugBossLogic>(go, ("deathRemains", Remains(2)), ("chargingTime", 0.3f), ("newAttackTime", 0.2f), ("noChargeZone", 1f));
        var main = Main(go, 10, (0f, bug.Die));
        var part = Part(go, armor: 1);
        // The wall detector's hitEvent turns the bug around, which is what sends it back after the
        // crash.
        var detector = Mk<WallDetector>("Detector", bug, ("_layerMask", Walls), ("_distance", 1f));
        Wire(detector, "hitEvent", bug.TurnAround);
        // Three holes, each with three sprites, matching the three hole states that the crash
        // cycles through.
        var holes = N(3, i => Mk<HoleScript>("Hole", null, ("rockPrefab", rock), ("sprites", new[] { new Sprite(), new Sprite(), new Sprite() })));
        var controller = Mk<HolesController>("Holes", null, ("bigBug", bug), ("holeArray", holes));
        EngineHost.Frame();
        // Nothing moves until Init is called.
        controller.Init(); // the arena trigger

        EngineHost.Run(1.6f);
        Assert.Equal(-4, Rb(bug).velocity.x);
        var before = holes.Select(h => h.State).ToArray();
        Assert.True(Until(() => A(bug).bools.GetValueOrDefault("Crash"), 15));
        Assert.Equal(12, Rb(bug).velocity.x); // knocked back away from the left wall
        Assert.True(!A(bug).bools["Attack"] && A(bug).firedTriggers.Contains("Charge"));
        // Each crash moves every hole on by one state, modulo 3. For example, states (0, 1, 2)
        // become (1, 2, 0).
        Assert.Equal(before.Select(s => (s + 1) % 3), holes.Select(h => h.State));
        // One rock falls for each hole that was in state 2 before the crash. In the example above
        // that is one rock.
        Assert.Equal(before.Count(s => s == 2), All<RockScript>().Length);

        part.DecreaseHealth(5, false, true);
        // 30 - (5 - 1) = 26.
        Assert.Equal(26, Hp(main)); // 5 - armor 1
        Assert.False(RunFinished);
        part.DecreaseHealth(100, false, true);
        // Objects destroyed on death are gone only after a frame, so the check waits one Frame.
        EngineHost.Frame();
        Assert.True(RunFinished && Rewarded);
        Assert.True(bug == null && All<Transform>().Count(t => t.name == "Remain") == 2); // the boss is gone, its remains stay
    }

    [Fact]
    public void MyriapodaScreamsShootsVolleysFollowsThePlayerInPhaseTwoAndDies()
    {
        Player(new Vector2(0, -4));
        // Makes a waypoint of the given type at (x, y) for the head's route.
        WaypointNode Node(WaypointNodeType type, float x, float y) => Set(On<WaypointNode>(At(x, y).gameObject), ("type", type));
        var shot = Asset(Mk<Projectile>("Spit").gameObject);
        // The spit projectile carries the DMGBox tag.
        shot.tag = "DMGBox";

        var root = new GameObject("Myriapoda");
        var logic = On<MyriapodaLogic>(root);
        var head = Body(Vector2.zero, "Head");
        head.transform.SetParent(root.transform);
        // The head's own renderer is removed, so the head's look comes only from the child sprite.
        UnityEngine.Object.DestroyImmediate(head.GetComponent<SpriteRenderer>());
        Mk<SpriteRenderer>("Sprite", head.transform); // the head's art is a child that stays upright
        var reskins = N(2, i => Mk<ReskinDynamic>());
        var attack = Mk<MyriapodaRangeAttack>("Attack", Mk<Transform>("Mouth", head.transform), ("spawnPoint", head.transform), ("projectilePrefab", shot),
            ("bodyPartsReskins", reskins), ("LoadTime", 0.4f), ("UnLoadTime", 0.2f));
        var body = Mk<MyriapodaBody>("Body", root.transform, ("followTarget", head.transform));
        var tail = Mk<MyriapodaTail>("Tail", root.transform, ("followTarget", body.transform));
        // The route starts at a shoot node at (3, 0) and moves on to the transition node at (-3,
        // 0) and the shoot node at (0, 3).
        var myriapoda = On<MyriapodaHead>(head, ("screamTime", 0.2f), ("speed", 4f), ("rotationSpeed", 50f), ("timeBetweenAttacks", 0.5f),
            ("startNode", Node(WaypointNodeType.Shoot, 3, 0)), ("wallTransitionNodes", new[] { Node(WaypointNodeType.Transition, -3, 0) }),
            ("shootNodes", new[] { Node(WaypointNodeType.Shoot, 0, 3) }), ("bodies", new[] { body }), ("tail", tail), ("myriapodaRangeAttack", attack));
        Set(logic, ("head", myriapoda), ("BodyParts", new[] { body.transform }), ("deathRemains", Remains(2)));
        // With 20 HP, 10 damage reaches the 0.5 threshold and starts follow mode, and 0 HP kills
        // the boss.
        var main = Main(root, 20, (0.5f, logic.EnterFollowMode), (0f, logic.Die));
        var part = Part(head);

        Assert.True(Until(() => A(myriapoda).firedTriggers.Contains("Opener"), 3));
        Assert.True(A(body).bools["isOpener"]);
        Assert.True(Until(() => A(myriapoda).firedTriggers.Contains("RangeAttack"), 1));
        Assert.Equal(MyriapodaState.RANGE_ATTACK, myriapoda.State);
        Assert.Equal((0, 1), (reskins[0].index, reskins[1].index)); // charged up, unloading from the first part
        // Animation events do not run here, so the test calls Fire by hand.
        attack.Fire(); // its animation event
        Assert.Equal(0, reskins[1].index);
        var spits = All<Projectile>();
        // One Fire gives three spits.
        Assert.Equal(3, spits.Length);
        EngineHost.Run(0.8f);
        Assert.Equal(MyriapodaState.WALKING, myriapoda.State);
        // After the volley the head walks toward the transition node at (-3, 0).
        Assert.Equal(new Vector3(-3, 0), myriapoda.FollowTarget.position);
        // Moves the head by (dx, dy), runs one frame so that the body can follow, and returns
        // whether the body's sprite is flipped.
        bool Flipped(float dx, float dy)
        {
            head.transform.position += new Vector3(dx, dy);
            EngineHost.Frame();
            return Get<SpriteRenderer>(body, "spriteRenderer").flipX;
        }
        Assert.Equal((false, false, true), (Flipped(-1, 0.5f), Flipped(-1, -0.5f), Flipped(1, 0.5f))); // the body flips only when moving right

        part.DecreaseHealth(10, false, true);
        // The first 10 of 20 HP reach the half threshold, and follow mode then aims the head at
        // the player.
        Assert.Equal((MyriapodaState.FOLLOW, PlayerBehaviour.Instance.transform), (myriapoda.State, myriapoda.FollowTarget));
        part.DecreaseHealth(10, false, true);
        EngineHost.Frame();
        Assert.True(RunFinished && Rewarded);
        // The boss's death turns off the spits it fired earlier.
        Assert.All(spits, s => Assert.False(s.gameObject.activeSelf));
    }

    [Fact]
    public void SlimeDividerMergesSplitsIntoMiddlesThenMinisAndDiesWithTheLastMini()
    {
        Player(new Vector2(5, 0));
        // A big slime splits into 2 middles and each middle into 2 minis. Slimes are inviolable
        // for 0.3 s after they spawn, and there is a 0.2 s wiggle before a split.
        var org = Mk<BossSlimeOrganisator>("Slimes", null, ("_bigSlimeDivisions", 2), ("_middleSlimeDivisions", 2), ("_deathWiggleTime", 0.2f), ("_spawnInviolableTime", 0.3f));
        org.healthbar.fillAmount = 1;
        // With hp 0, this makes one mini at x -3 in the scene, with no health and no prefab, as
        // the slime that is already gathered. Any other hp makes a prefab with BossSlimeHealth of
        // that size.
        GameObject Slime(BossSlime.SLIME_TYPE type, int hp)
        {
            var go = Body(new Vector2(hp == 0 ? -3 : 0, 0), type + "Slime");
            On<GroundCheck>(go);
            Mk<Animator>("Model", go.transform);
            Mk<DMGByContact>("Contact", go.transform);
            On<BossSlime>(go, ("SlimeType", type), ("_soundController", Defaults(go.AddComponent<FMODSlimeDividerBossSoundController>())));
            if (hp == 0) return go;
            On<BossSlimeHealth>(go, ("spriteRenderer", go.GetComponent<SpriteRenderer>()), ("FadeTimeMultiplier", 5f)).maxHP = hp;
            return Asset(go);
        }
        Set(org, ("_bigSlimePrefab", Slime(BossSlime.SLIME_TYPE.Big, 8)), ("_middleSlimePrefab", Slime(BossSlime.SLIME_TYPE.Middle, 4)),
            ("_miniSlimePrefab", Slime(BossSlime.SLIME_TYPE.Mini, 2)), ("_currentSlimes", new[] { Slime(BossSlime.SLIME_TYPE.Mini, 0) }.ToList()));
        Wire(org.onDeath, Stage.RunFinish);
        Wire(org.onDeath, reward.SpawnBossReward);
        // The health components of all live slimes of one size.
        BossSlimeHealth[] Alive(BossSlime.SLIME_TYPE type) => All<BossSlime>().Where(s => s.SlimeType == type).Select(s => s.GetComponent<BossSlimeHealth>()).ToArray();
        EngineHost.Frame();

        // The arena trigger starts the merge.
        org.Activate(); // the arena trigger
        EngineHost.Run(2f);
        var big = Alive(BossSlime.SLIME_TYPE.Big).Single();
        Assert.Empty(Alive(BossSlime.SLIME_TYPE.Mini)); // the gathered slimes merged into it
        Assert.Equal(24, org.accumulatedHealth); // 8 + 2 x 4 + 4 x 2
        big.DecreaseHealth(6, false, true);
        // 6 of 24 leaves 18, so the fill is 18/24 = 0.75.
        Assert.Equal(0.75f, org.healthbar.fillAmount, 3);
        big.DecreaseHealth(6, false, true); // the overkill counts only the 2 left
        // Only 8 of the big slime's HP count in total, so the fill is (24 - 8) / 24.
        Assert.Equal(16 / 24f, org.healthbar.fillAmount, 3);
        // Once the 0.2 s wiggle is over, the big slime is replaced by its two middles.
        EngineHost.Run(0.3f);
        var middles = Alive(BossSlime.SLIME_TYPE.Middle);
        Assert.True(middles.Length == 2 && big == null);
        middles[0].DecreaseHealth(4, false, true);
        Assert.True(middles[0].IsAlive); // spawned inviolable
        // 0.35 s is longer than the 0.3 s of inviolability, so the next hits count.
        EngineHost.Run(0.35f);
        foreach (var m in middles) m.DecreaseHealth(4, false, true);
        // Each middle that dies splits in two, giving four minis.
        EngineHost.Run(0.6f);
        var minis = Alive(BossSlime.SLIME_TYPE.Mini);
        Assert.Equal(4, minis.Length);
        foreach (var m in minis.Skip(1)) m.DecreaseHealth(2, false, true);
        Assert.False(RunFinished);
        // Only the last mini's death finishes the fight.
        minis[0].DecreaseHealth(2, false, true);
        EngineHost.Frame();
        Assert.True(RunFinished && Rewarded);
        // The health bar ends empty.
        Assert.Equal(0, org.healthbar.fillAmount, 3);
    }

    [Fact]
    public void SlimeSpewerSpitsMinisThenAlternatesWithItsBeamInPhaseTwoAndDies()
    {
        Player(new Vector2(6, 0));
        Wall(0, -3, 20, 1);
        var go = Body(Vector2.zero, "Spewer");
        var anchor = Mk<Transform>("Anchor", go.transform);
        var spawn = Mk<Transform>("Spawn", anchor);
        // The spit comes out 1 unit right of the anchor.
        spawn.localPosition = new Vector3(1, 0);
        var mini = Body(Vector2.zero, "Mini");
        // A solid collider, so that the spat mini bounces on the floor instead of passing through
        // it.
        mini.GetComponent<BoxCollider2D>().isTrigger = false;
        On<Slime>(mini, ("bottom", Mk<NormalRay>("Ray", mini.transform)), ("right", Mk<NormalRay>("Ray", mini.transform)));
        On<SlimeBounce>(mini);
        var foam = Asset(Mk<ParticleSystem>("Foam").gameObject);
        var beam = Mk<Transform>("Beam", go.transform);
        var beamBox = Mk<BoxCollider2D>("BeamBox", beam);
        var spewer = On<SlimeSpewerLogic>(go, ("startAnimationDuration", 0.2f), ("startScaleDuration", 0.1f), ("idleDuration", 0.3f), ("secondPhaseIdleDuration", 0.3f),
            ("spitAnchor", anchor), ("spitSlimeSpawn", spawn), ("bouncySlime", Asset(mini)), ("spawnProjectileAnimDuration", 0.1f), ("projectilesAmount", 1),
            ("spitDelaySeconds", 0.1f), ("wiggleDuration", 0.1f), ("waitBeforeShoot", 0.1f), ("beam", beam), ("beamChargeDuration", 0.2f), ("beamShootDuration", 0.3f),
            ("beamDamageCollider", beamBox), ("foamPrefab", foam), ("numberOfRays", 2), ("wallMask", Walls));
        var adds = Get<Transform>(spewer, "addsContainer");
        // isDeathDestory is false, so the boss object stays for HandleDeath. Half HP switches on
        // phase two.
        Set(Main(go, 20, (0.5f, () => spewer.SetPhase(true)), (0f, spewer.HandleDeath)), ("isDeathDestory", false));
        var part = Part(go);

        Assert.True(Until(() => adds.childCount == 1, 2));
        var spat = Rb(adds.GetChild(0));
        // Each spit leaves at speed 15.
        Assert.Equal(15, spat.velocity.magnitude, 2);
        Assert.True(spat.velocity.x > 0); // aimed at the player
        EngineHost.Run(0.9f);
        // Two spits and no beam before phase two.
        Assert.Equal(2, adds.childCount); // phase one only spits

        // 10 of 20 HP reaches the half threshold.
        part.DecreaseHealth(10, false, true);
        Assert.True(Until(() => beamBox.enabled, 3));
        // One foam effect plays for each of the two rays.
        Assert.Equal(2, All<ParticleSystem>().Count(p => p.name.StartsWith("Foam") && p.isPlaying));
        Assert.True(Until(() => !beamBox.enabled, 1));
        int spat2 = adds.childCount;
        Assert.True(Until(() => adds.childCount > spat2, 2)); // then a spit again

        Assert.True(Until(() => beamBox.enabled, 3));
        EngineHost.Run(0.3f); // mid-sweep
        part.DecreaseHealth(10, false, true);
        EngineHost.Run(1.5f);
        // The spawned minis are cleared when the boss dies.
        Assert.True(RunFinished && Rewarded && adds.childCount == 0); // the dead boss spits no more
    }

    [Fact]
    public void NutDashesToTheWallOpensItsShellsRotatesThemInPhaseTwoAndBreaks()
    {
        var at = new Vector2(0, 2); // the boss stands off the world origin
        Player(new Vector2(-4, 2));
        // Four walls enclose the arena from -6 to 6 on both axes.
        Wall(-6, 0, 1, 13);
        Wall(6, 0, 1, 13);
        Wall(0, -6, 13, 1);
        Wall(0, 6, 13, 1);
        var go = Body(at, "Nut");
        // Four shells with IDs 0 to 3. Each starts on the boss with a sprite child, a Rigidbody2D
        // without gravity and an animator.
        var shells = N(4, i =>
        {
            var shell = Mk<NutBossShells>("Shell", null, ("_shellID", i));
            shell.transform.position = at;
            Set(shell, ("_spriteTransform", Mk<Transform>("Sprite", shell)));
            shell.gameObject.AddComponent<Rigidbody2D>().gravityScale = 0;
            Mk<Animator>("Anim", shell);
            return shell;
        });
        var core = Body(at, "Core");
        core.transform.SetParent(go.transform);
        Mk<Transform>("Eye", core.transform);
        Mk<Transform>("Sprite", core.transform);
        var rays = Mk<Rigidbody2D>("Rays", go.transform);
        rays.gravityScale = 0;
        // The parent of the remains is the inactive holder, so the core remains stay hidden until
        // the boss dies.
        var corePool = Remains(2)[0].parent;
        var shellPool = new GameObject("ShellRemains").transform;
        N(4, i => Mk<BossDeathRemains>("Remain", shellPool));
        var nut = On<NutBoss>(go, ("_shells", shells.Select(s => s.transform).ToArray()), ("_shellDMGColliders", N(4, i => (Collider2D)Mk<BoxCollider2D>())),
            ("_core", core.transform), ("_eye", Mk<SpriteRenderer>("Eye").transform), ("_shellAnimator", shells.Select(s => s.GetComponentInChildren<Animator>()).ToArray()),
            ("_coreConnectorPivots", N(4, i => new GameObject().transform)),
            ("_shellConnectors", N(4, i => new GameObject().transform)), ("_rayController", rays.transform), ("_deathRemainsCorePool", corePool),
            ("_deathRemainsShellPool", shellPool), ("_levelElementsLayer", Walls), ("_skipIntro", true), ("_waitTillP1Start", 0.2f), ("_attacksTillOpen", 1),
            ("_moveToPlayerDuration", 0.3f), ("_waitAtWallsDuration", 0.2f), ("_moveBackDuration", 0.2f), ("_waitTillNextDash", 0.2f), ("_shellOpenedDuration", 0.3f),
            ("_shellClosingDuration", 0.3f), ("_waitTillP2Start", 0.2f), ("_coreRandomPositions", new[] { At(1, 3) }), ("_rotationSpeed", 180f),
            ("_accelerationDuration", 0.1f), ("_dashChargeDuration", 0.2f), ("_openChargeDuration", 0.2f), ("_shellOpeningDuration", 0.2f),
            ("_initPos", (Vector3)at), ("_closeAgain", true), ("_rotationDuration", 0.5f));
        // Health sits on the core: half HP calls NextPhase and 0 calls Death.
        var main = Main(core, 20, (0.5f, nut.NextPhase), (0f, nut.Death));
        var weakSpot = Part(core, weakness: 1);
        // The shells count as open when all are more than 5 units from the origin, near the walls.
        // They count as closed when all are within 0.1 of the boss's position.
        bool Open() => shells.All(s => s.transform.position.magnitude > 5);
        bool Closed() => shells.All(s => Vector2.Distance(s.transform.position, at) < 0.1f);

        EngineHost.Run(0.5f); // charges, then dashes at the wall toward the player
        Assert.True(Until(() => nut.transform.position.x < -4.9f, 1));
        EngineHost.Run(0.1f);
        Assert.InRange(nut.transform.position.x, -5.4f, -4.9f); // stopped on touching the wall, then moves back
        EngineHost.Run(0.5f);
        Assert.Equal(0, nut.transform.position.x, 2);
        Assert.True(Until(Open, 2)); // the shells shoot out to the walls
        Assert.True(Until(Closed, 2)); // and close again
        var sprite = Get<Transform>(shells[0], "_spriteTransform");
        Assert.True(Until(() => sprite.position.y > 4, 0.5f)); // the top shell's idle wobble rises 2.1 above it

        // 9 + 1 = 10, half of 20, which starts phase two.
        weakSpot.DecreaseHealth(9, false, true); // 9 + weakness 1
        Assert.Equal(10, Hp(main));
        Assert.True(Until(Open, 2));
        var before = shells[0].transform.position;
        EngineHost.Run(0.3f);
        Assert.True(Vector3.Distance(before, shells[0].transform.position) > 0.5f && Open()); // rotating along the walls
        nut.StunMe(0.2f); // a stun in the rotation pauses it
        EngineHost.Run(0.3f);
        // After the stun, the rotation has to end with the shells closed and the core back at its
        // start.
        Assert.True(Until(() => Closed() && core.transform.position == (Vector3)at, 4)); // the rotation ends, the core moves back
        nut.StunMe(0.2f); // a stun outside the rotation
        EngineHost.Run(0.5f);
        Assert.True(Closed());

        weakSpot.DecreaseHealth(20, false, true);
        // The death sequence takes between 2.9 s and 3.1 s before RunFinish.
        EngineHost.Run(2.9f);
        Assert.False(RunFinished);
        EngineHost.Run(0.2f);
        // The death shows both pools of remains.
        Assert.True(RunFinished && Rewarded && corePool.gameObject.activeSelf && shellPool.gameObject.activeSelf);
        Assert.All(shells, s => Assert.False(s.gameObject.activeSelf));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void DeathRemainsSoundOnHittingTheLevelOnlyWhenSetTo(bool sound)
    {
        Wall(0, -3, 10, 1);
        // Random force is off, so the remain simply falls onto the floor below.
        var remain = Mk<BossDeathRemains>("Remain", null, ("playSoundOnCollisionEnter", sound), ("isRandomForcePower", false));
        var emitter = On<FMODUnity.StudioEventEmitter>(remain.gameObject);
        EngineHost.Run(1f); // it falls onto the floor
        // The emitter plays only when playSoundOnCollisionEnter is set.
        Assert.Equal(sound, emitter.IsPlaying());
    }

    [Fact]
    public void SporeBossOpensItsCoresClosesThemByDamageStrikesWithRootsAndDies()
    {
        Player(new Vector2(-3, -2));
        var brainGo = new GameObject("Spore");
        // No events yet. The thresholds are set after the brain exists, because they call its
        // methods.
        var main = Main(brainGo, 40);
        var root = Mk<BoxCollider2D>("Root");
        On<Animator>(root.gameObject);
        On<FMODUnity.StudioEventEmitter>(root.gameObject);
        // One root rank that strikes up to local y 3.
        var rank = Nested(typeof(SporeRanks), "RankData", ("rank", root.transform), ("endPos", new Vector2(0, 3)));
        // Builds a core with a collider, an eye, spore particles, a top and a wave rank set, a
        // sound controller and a body-part health that feeds the shared main health. After 5 HP of
        // damage a core closes.
        T Core<T>(float x, params (string, object)[] more) where T : SporeBossCore
        {
            var go = Body(new Vector2(x, 0), "Core");
            var core = Set(On<T>(go, ("getDmgColl", go.GetComponent<Collider2D>()), ("eyes", new[] { Mk<Transform>() }), ("spores", new[] { Mk<ParticleSystem>() }),
                ("healthLoseBeforeClose", 5), ("topRanks", Mk<TopRanks>(null, go.transform, ("teaseWaitDuration", 0.1f))), ("waveRanks", Mk<TopRanks>(null, go.transform, ("teaseWaitDuration", 0.1f)))), more);
            Set(core, ("_soundController", Set(Mk<FMODSporeBossCoreSoundController>(), ("_soundPosition", go.transform))));
            On<BossBodyPartHealth>(go, ("bossMainHealth", main), ("spriteRenderer", go.GetComponent<SpriteRenderer>()));
            return core;
        }
        var left = Core<SporeBossCore>(-3);
        // Only the left core has a root in its wave ranks, so every strike the test counts comes
        // from this one root.
        Set(Get<TopRanks>(left, "waveRanks"), ("rankPositions", new[] { rank }));
        var mid = Core<SporeBossCoreLarge>(0);
        var right = Core<SporeBossCore>(3);
        var brain = On<SporeBossBrain>(brainGo, ("leftCore", left), ("midCore", mid), ("rightCore", right), ("startFightDelay", 0.2f), ("waveAttackInterval", 1f), ("deathDuration", 0.5f));
        // Half HP starts phase 2. At 0 the brain dies and the reward spawns.
        Set(main, ("percentEventThreshold", new[] { 0.5f, 0f }), ("hpEvents", new[] { Event(brain.SetPhase2), Event(() => { brain.Die(); reward.SpawnBossReward(); }) }),
            ("isDeathDestory", false));
        SporeBossCore[] cores = { left, mid, right };
        EngineHost.Frame();

        brain.StartFight(); // the arena trigger
        Assert.All(cores, c => Assert.False(c.IsCoreOpen));
        EngineHost.Run(0.8f);
        // After the start delay all three cores are open and can be hit.
        Assert.All(cores, c => Assert.True(c.IsCoreOpen && c.GetComponent<Collider2D>().enabled));
        Assert.True(Get<ParticleSystem[]>(left, "spores")[0].isPlaying);

        foreach (var c in cores) c.GetComponent<BossBodyPartHealth>().DecreaseHealth(6, false, true);
        Assert.All(cores, c => Assert.True(!c.IsCoreOpen && c.IsCoreHPClosed));
        // Three hits of 6 take 40 down to 22.
        Assert.Equal(22, Hp(main));
        Assert.True(Until(() => root.enabled && root.transform.localPosition.y > 2.9f, 4)); // all closed: the roots strike
        Assert.True(Until(() => cores.All(c => c.IsCoreOpen), 3)); // then the cores open again

        // 22 - 3 = 19, below half of 40, so phase 2 starts.
        left.GetComponent<BossBodyPartHealth>().DecreaseHealth(3, false, true);
        Assert.Equal(2, Get<int>(brain, "phase"));
        Assert.True(Until(() => root.enabled, 4)); // phase 2: the core nearest the player strikes on its own
        int Strikes() => root.GetComponent<Animator>().firedTriggers.Count(t => t == "StartWiggle");
        foreach (var c in cores) c.GetComponent<BossBodyPartHealth>().DecreaseHealth(5, false, true);
        Assert.True(Until(() => cores.All(c => c.IsCoreOpen), 6)); // all closed again: a wave, then they reopen
        int strikes = Strikes();
        EngineHost.Run(5f);
        Assert.Equal(strikes + 2, Strikes()); // still one wave loop: a strike per interval (1 s) and strike (about 1.5 s)

        // The overkill on the middle core brings the main health to 0.
        mid.GetComponent<BossBodyPartHealth>().DecreaseHealth(40, false, true);
        EngineHost.Run(1.4f);
        // After 1.4 s the remains are showing but the run has not finished yet.
        Assert.True(!RunFinished && Get<GameObject>(left, "deathRemains").activeSelf);
        EngineHost.Run(0.2f);
        Assert.True(RunFinished && Rewarded);
    }

    [Fact]
    public void LargeExploderSendsItsExplodersInhalesTheBallsFiresLasersInPhaseTwoAndFalls()
    {
        Difficulty(0, 0, 10, 2); // cooldowns 20% shorter
        Player(new Vector2(-6, 0));
        var ball = Ball(new Vector2(4, 0), Vector2.zero);
        // The boss's inhale can reach only the balls listed on the Stage.
        Set(Stage, ("ballInstances", new[] { ball }));
        var go = Body(Vector2.zero, "LargeExploder");
        // Three holes at x -2, 0 and 2.
        var holes = N(3, i => At(i * 2 - 2, -3, "Hole"));
        var adds = N(3, i =>
        {
            var add = Mk<SmallExploderAdd>("Add", null, ("chargeAnimDuration", 0.2f), ("visibleDuration", 0.3f), ("damageBoxActiveTime", 0.1f));
            add.gameObject.AddComponent<BoxCollider2D>();
            return add;
        });
        LaserActivation Laser() => Mk<LaserActivation>("Laser", go.transform, ("dmgCollider", Mk<BoxCollider2D>()));
        var tri = Laser();
        var sound = Mk<FMODLargeExploderBossSoundController>();
        // At least two of the three adds attack at once.
        On<SmallExploderController>(go, ("holes", holes), ("enemies", adds), ("minAttackingEnemies", 2), ("defaultAppearDuration", 0.1f));
        On<LargeExploderInhale>(go, ("absorptionPoint", go.transform), ("absorbSpeed", 20f), ("animEndDuration", 0.1f), ("crunchAnimDuration", 0.1f),
            ("releasePoints", new[] { holes[0] }), ("_bossSoundController", sound));
        On<LargeExploderLaser>(go, ("triLasers", new[] { tri }), ("quadLasers", new[] { Laser() }), ("startWaitDuration", 0.1f), ("announceDuration", 0.1f),
            ("shootDuration", 0.1f), ("disappearDuration", 0.1f), ("timeBetweenShots", 0.1f));
        var pool = new GameObject("Pool").transform;
        // Seven inactive explosion objects in the pool.
        N(7, i => { Mk<Transform>("Boom", pool).gameObject.SetActive(false); return 0; });
        var brain = On<LargeExploderBrain>(go, ("activateDelay", 0.1f), ("activateDuration", 0.1f), ("explosionPool", pool), ("p1TimeBetweenAttacks", 0.2f),
            ("p2TimeBeforeTransformationRoutine", 0.1f), ("p2TimeAfterTransformationRoutine", 0.1f), ("p2RoutinesBeforeTransformation", 1), ("_soundController", sound));
        Set(Main(go, 20, (0.5f, brain.ActivatePhase2), (0f, brain.HandleDeath)), ("isDeathDestory", false));
        var part = Part(go);
        var controller = go.GetComponent<SmallExploderController>();
        EngineHost.Frame();

        brain.Activate(); // the arena trigger
        Assert.Equal(0.08f, Get<float>(go.GetComponent<LargeExploderLaser>(), "timeBetweenShots"), 4); // 0.1 s between laser shots, less 20%
        Assert.True(Until(() => adds.Count(a => a.gameObject.activeSelf) == 2, 1));
        // Adds appear only at the holes.
        Assert.All(adds.Where(a => a.gameObject.activeSelf), a => Assert.Contains(a.transform.position, holes.Select(h => h.position)));
        Assert.True(Until(() => adds.Any(a => A(a).firedTriggers.Contains("Idle")), 1)); // exploded
        Assert.True(Until(() => controller.AttackReady && adds.All(a => !a.gameObject.activeSelf), 2));

        // Half HP starts phase two, which begins with the inhale.
        part.DecreaseHealth(10, false, true);
        Assert.True(Until(() => !ball.gameObject.activeSelf, 2)); // inhaled
        Assert.True(Until(() => Get<Collider2D>(tri, "dmgCollider").enabled, 3));
        Assert.True(Until(() => ball.gameObject.activeSelf, 4)); // released after the bomb rush
        // The only release point is holes[0].
        Assert.Equal(holes[0].position, ball.transform.position);

        part.DecreaseHealth(10, false, true);
        // Death turns off the adds and the lasers at once, before RunFinished.
        Assert.True(adds.All(a => !a.gameObject.activeSelf) && !tri.gameObject.activeSelf);
        Assert.True(Until(() => RunFinished, 4));
        Assert.True(Rewarded && Get<SpriteRenderer>(brain, "headDestroyedSR").enabled);
    }

    [Fact]
    public void RotatingLaserShootsFromItsGunsLeversBlockAGunPhaseTwoFiresLasersAndDies()
    {
        var go = Body(Vector2.zero, "RotatingLaser");
        // Kept inactive until the test turns it on as the arena trigger.
        go.SetActive(false);
        go.AddComponent<CircleCollider2D>();
        var model = Mk<Transform>("Model", go.transform);
        var bullet = new GameObject("Bullet");
        bullet.AddComponent<Rigidbody2D>().gravityScale = 0;
        // Guns turned 0, -90, -180 and -270 degrees and placed 2 units along their up, so guns 0
        // to 3 point up, right, down and left.
        var guns = N(4, i =>
        {
            var gun = Mk<SpriteRenderer>("Gun", model);
            gun.transform.localRotation = Quaternion.Euler(0, 0, -90 * i);
            gun.transform.localPosition = gun.transform.up * 2;
            var laser = Mk<LaserBase>("Laser", gun, ("dmgCollider", Mk<BoxCollider2D>()), ("rayLength", 10));
            return On<RotatingLaserGun>(gun.gameObject, ("laser", laser));
        });
        // One lever for each gun, each with a 1 s timer.
        var levers = guns.Select(g => Mk<RotationLaserLever>("Lever", null, ("timerSeconds", 1), ("laserGun", g))).ToArray();
        var scale = Nested(typeof(RotatingLaserAttack), "ScaleAnimationData", ("scaleValue", 1f), ("scaleDuration", 0.05f));
        On<RotatingLaserAttack>(go, ("modelTransform", model), ("bulletPrefab", Asset(bullet)), ("laserGuns", guns), ("levers", levers), ("scaleUp", scale), ("scaleDown", scale));
        var brain = On<RotatingLaserBrain>(go, ("healthHitBox", go.GetComponent<BoxCollider2D>()), ("openAnim", Clip(0.1f)), ("closeAnim", Clip(0.1f)),
            ("waitShootDelay", 0.2f), ("restDuration", 0.2f), ("p1shootDelay", 0.1f), ("p1shootInterval", 0.1f), ("p1shootTicks", 2), ("p2laserShootDuration", 1f),
            ("switchGunsDuration", 0.2f));
        var music = Mk<FMODBossParameterManager>("Music");
        // With 30 HP, thresholds at 0.66 and 0.33 each raise the phase, and 0 kills the boss and
        // sets the music to defeated.
        Main(go, 30, (0.66f, () => { brain.IncreasePhase(); music.IncrementBossPhaseParameter(); }), (0.33f, brain.IncreasePhase), (0f, () => { brain.Die(); music.BossDefeated(); }));
        var part = Part(go);
        Vector2[] Shots() => All<Rigidbody2D>().Where(b => b.name.StartsWith("Bullet")).Select(b => b.velocity).ToArray();

        EngineHost.Frame();
        go.SetActive(true); // the arena trigger
        Assert.All(levers, l => Assert.True(l.isLocked)); // locked while the core opens
        Assert.True(Until(() => !levers[0].isLocked, 1.5f));
        Assert.True(go.GetComponent<BoxCollider2D>().enabled); // the core is open to hits
        levers[3].PullLever();
        // Pulling a lever blocks its gun.
        Assert.True(guns[3].IsBlocked);
        Assert.True(Until(() => Shots().Length >= 2, 2));
        // Each bullet flies at speed 12.
        Assert.All(Shots(), v => Assert.Equal(12, v.magnitude, 2));
        Assert.DoesNotContain(Shots(), v => v.x < -1); // gun 3 (pointing left) is blocked
        EngineHost.Run(1f);
        // After the 1 s lever timer the gun is unblocked again.
        Assert.False(guns[3].IsBlocked);

        // 11 of 30 leaves 19, and 19/30 is about 0.63, below 0.66, so phase 2 starts.
        part.DecreaseHealth(11, false, true);
        Assert.True(Until(() => Get<Collider2D>(Get<LaserBase>(guns[1], "laser"), "dmgCollider").enabled, 3)); // phase 2 lasers
        // Phase 2 also raises the Boss_Phase music parameter to 2.
        Assert.Equal((2, 2f), (Get<int>(brain, "phase"), FMODUnity.RuntimeManager.GlobalParameters["Boss_Phase"]));
        part.DecreaseHealth(19, false, true);
        Assert.True(RunFinished && Rewarded && FMODUnity.RuntimeManager.GlobalParameters["Is_Stage_Clear"] == 1);
    }

    [Fact]
    public void RotatingLaserGunSwitchedOffDuringItsBuildupStaysOffAndStopsItsLoopSound()
    {
        var gun = Mk<SpriteRenderer>("Gun");
        var beam = Mk<BoxCollider2D>();
        var laserGun = On<RotatingLaserGun>(gun.gameObject, ("laser", Mk<LaserBase>("Laser", gun, ("dmgCollider", beam), ("rayLength", 10))));
        var loop = Get<FMODUnity.StudioEventEmitter>(laserGun, "_laserLoopSound");
        EngineHost.Frame();

        // Turning the gun on starts its loop sound at once.
        laserGun.ToggleLaser(true);
        Assert.True(loop.IsPlaying());
        EngineHost.Run(0.1f);
        laserGun.ToggleLaser(false); // within the 0.3 s buildup
        EngineHost.Run(0.4f);
        // Turning it off during the buildup stops the beam from switching on once the buildup is
        // over.
        Assert.False(beam.enabled);
        Assert.False(loop.IsPlaying());
    }

    [Fact]
    public void WallBossOpensItsLayersShootsAndBlowsMovesTheSurvivorDownAndDiesWithTheLastLayer()
    {
        // One health bar for each of the two layers.
        var bars = new[] { Mk<Image>(), Mk<Image>() };
        Mk<WallBossHealthBars>("Bars", null, ("healthbars", bars));
        // Builds a layer of type T with short timings and a WallLayerHealth child.
        T Layer<T>(params (string, object)[] more) where T : global::WallLayer
        {
            var layer = Mk<T>(typeof(T).Name, null, ("objectComeOutDuration", 0.1f), ("openedDuration", 1f), ("objectGoBackDuration", 0.1f), ("closedDuration", 0.3f),
                ("initStartLoopDelay", 0.1f));
            Set(layer, more);
            Mk<WallLayerHealth>("Health", layer);
            return layer;
        }
        var canon = Layer<WallLayer_Canon>(("type", global::WallLayer.LAYER_TYPE.CANON), ("bombBulletInstance", Asset(Mk<CanonBomb>("Bomb").gameObject)),
            ("canonRotationsZ_mid", new[] { 10f, 20f }), ("canonShootSpeed_mid", new[] { 5f, 5f }));
        var fan = Layer<WallLayer_Fan>(("type", global::WallLayer.LAYER_TYPE.FAN), ("fanRotationZ_top_end", 30f));
        var rows = N(3, i => new GameObject("Row" + i).transform);
        var doors = rows.Select(r => Mk<WallLayerDoor>("Door", r)).ToArray();
        var boss = Mk<WallBossManager>("WallBoss", null, ("layers", new global::WallLayer[] { canon, fan }), ("layerHolders", rows), ("doors", doors),
            ("rewardSpawn", reward), ("restartLoopDelay", 0.1f));
        int deaths = 0;
        boss.OnDeath += () => deaths++;

        EngineHost.Frame();
        Assert.Equal((rows[1], rows[2]), (canon.transform.parent, fan.transform.parent)); // canon and fan never in the bottom row
        // Two bombs, one for each entry in the canon's rotation and speed arrays.
        Assert.True(Until(() => All<CanonBomb>().Length == 2, 2));
        Assert.Contains("open", A(doors[1], "animFront").firedTriggers);
        Assert.True(Get<GameObject>(fan, "airwaves").activeSelf);
        var shot = All<CanonBomb>()[0].transform;
        var at = shot.position;
        EngineHost.Run(0.2f);
        // At speed 5, 0.2 s moves the bomb 1 unit.
        Assert.Equal(1, Vector3.Distance(at, shot.position), 1);
        Assert.DoesNotContain(Debug.Messages, m => m.Contains("bottom"));

        var canonHealth = canon.GetComponentInChildren<WallLayerHealth>();
        canonHealth.DecreaseHealth(4, false, true);
        // After 4 damage the bar shows 0.6, and 6 more kill the canon.
        Assert.Equal(0.6f, bars[0].fillAmount, 3);
        canonHealth.DecreaseHealth(6, false, true);
        Assert.True(canon.isDead);
        Assert.Equal(7.5f, Get<float>(fan, "startAttackBufferPercent")); // next phase: 15% halved
        Assert.True(Until(() => fan.transform.parent == rows[1], 3)); // the survivor moves down one row
        // The boss is not dead while a layer still lives.
        Assert.Equal(0, deaths);
        fan.GetComponentInChildren<WallLayerHealth>().DecreaseHealth(10, false, true);
        // The last layer's death fires OnDeath once, finishes the run and spawns the reward.
        Assert.True(deaths == 1 && RunFinished && Rewarded);
    }
}
