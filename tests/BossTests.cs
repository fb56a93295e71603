using System;
using System.Collections.Generic;
using System.Linq;
using AnimatorSpriteSwapSystem;
using Boss;
using Boss.Myriapoda;
using FMODUnity;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

/// <summary>Issue 12, job 30: each boss fight from its entry point through its phases to RunFinish and the reward.</summary>
public class BossTests : EnemyTest
{
    BossRewardSpawn reward;

    public BossTests() => reward = Mk<BossRewardSpawn>("Reward");

    bool Rewarded => All<GumCoinDropItem>().Length == 3 && All<HealthDropItem>().Length == 1;

    static UnityEvent Event(UnityAction act)
    {
        var e = new UnityEvent();
        Wire(e, act);
        return e;
    }

    /// <summary>The boss's main health with its health thresholds wired as the scene does (the last, at 0, also spawns the reward).</summary>
    BossMainHealth Main(GameObject go, int hp, params (float at, UnityAction act)[] events)
    {
        var main = On<BossMainHealth>(go, ("mainGameObject", go), ("percentEventThreshold", events.Select(e => e.at).ToArray()),
            ("hpEvents", events.Select(e => Event(e.at == 0 ? () => { e.act(); reward.SpawnBossReward(); } : e.act)).ToArray()));
        main.maxHP = hp;
        return main;
    }

    static BossBodyPartHealth Part(GameObject go, int armor = 0, int weakness = 0)
        => On<BossBodyPartHealth>(go, ("armor", armor), ("weakness", weakness), ("spriteRenderer", go.GetComponent<SpriteRenderer>() ?? go.AddComponent<SpriteRenderer>()));

    static int Hp(BossMainHealth m) => Get<int>(m, "_currentHP");

    static Transform[] Remains(int n)
    {
        var holder = new GameObject("Remains");
        holder.SetActive(false);
        return Enumerable.Range(0, n).Select(i => Mk<Transform>("Remain", holder.transform)).ToArray();
    }

    static bool RunUntil(Func<bool> done, float seconds)
    {
        for (int i = 0; i < seconds * 60 && !done(); i++) EngineHost.Frame();
        return done();
    }

    [Fact]
    public void BigBugChargesCrashesIntoTheWallAdvancesTheHolesAndDies()
    {
        Difficulty(50, 0, 0, 2); // 10 HP + 10/100 x 50 x 2 squared = 30
        Player(new Vector2(-3.5f, 0));
        Wall(-6.5f, 0, 1, 6);
        var rock = Mk<RockScript>("Rock");
        EngineHost.MakePrefab(rock.gameObject);
        var go = Body(Vector2.zero, "BigBug");
        go.transform.localScale = new Vector3(-1, 1, 1);
        var bug = On<BigBugBossLogic>(go, ("chargePs", Mk<ParticleSystem>()), ("col_hornUp", new GameObject()), ("col_hornDown", new GameObject()),
            ("deathRemains", Remains(2)), ("chargingTime", 0.3f), ("newAttackTime", 0.2f), ("noChargeZone", 1f));
        Set(bug, ("anim", Anim(bug)));
        var main = Main(go, 10, (0f, bug.Die));
        var part = Part(go, armor: 1);
        var detector = Mk<WallDetector>("Detector", bug, ("_layerMask", (LayerMask)(1 << WallLayer)), ("_distance", 1f));
        Wire(Get<UnityEvent>(detector, "hitEvent"), bug.TurnAround);
        var holes = Enumerable.Range(0, 3).Select(i => Mk<HoleScript>("Hole", null, ("spawnPoint", new GameObject().transform), ("rockPrefab", rock.gameObject),
            ("spriteRenderer", Mk<SpriteRenderer>()), ("sprites", new[] { new Sprite(), new Sprite(), new Sprite() }), ("anim", Mk<Animator>()))).ToArray();
        var controller = Mk<HolesController>("Holes", null, ("bigBug", bug), ("holeArray", holes));
        EngineHost.Frame();
        controller.Init(); // the arena trigger

        EngineHost.Run(1.6f);
        Assert.Equal(-4, bug.GetComponent<Rigidbody2D>().velocity.x);
        var before = holes.Select(h => h.State).ToArray();
        Assert.True(RunUntil(() => Anim(bug).bools.GetValueOrDefault("Crash"), 15));
        Assert.True(Anim(bug).bools["Attack"] == false && Anim(bug).firedTriggers.Contains("Charge"));
        Assert.Equal(before.Select(s => (s + 1) % 3), holes.Select(h => h.State));
        Assert.Equal(before.Count(s => s == 2), All<RockScript>().Length);

        part.DecreaseHealth(5, false, true);
        Assert.Equal(26, Hp(main)); // 5 - armor 1
        Assert.False(RunFinished);
        part.DecreaseHealth(100, false, true);
        EngineHost.Frame();
        Assert.True(RunFinished && Rewarded);
        Assert.True(bug.GetComponent<BossBodyPartHealth>() == null); // the boss object is gone, its remains stay
        Assert.True(All<Transform>().Count(t => t.name == "Remain") == 2);
    }

    [Fact]
    public void MyriapodaScreamsShootsVolleysFollowsThePlayerInPhaseTwoAndDies()
    {
        Player(new Vector2(0, -4));
        Node(WaypointNodeType.Shoot, 3, 0, out var start);
        Node(WaypointNodeType.Transition, -3, 0, out var wallNode);
        Node(WaypointNodeType.Shoot, 0, 3, out var shootNode);
        var shot = new GameObject("Spit") { tag = "DMGBox" };
        On<Projectile>(shot);
        EngineHost.MakePrefab(shot);

        var root = new GameObject("Myriapoda");
        var logic = On<MyriapodaLogic>(root);
        var head = Body(Vector2.zero, "Head");
        head.transform.SetParent(root.transform);
        Mk<SpriteRenderer>("Sprite", head.transform);
        var attackHolder = new GameObject("Mouth").transform;
        attackHolder.SetParent(head.transform);
        var reskins = new[] { Mk<ReskinDynamic>(), Mk<ReskinDynamic>() };
        var attack = Mk<MyriapodaRangeAttack>("Attack", attackHolder, ("spawnPoint", head.transform), ("_attackChargeSound", Mk<StudioEventEmitter>()),
            ("projectilePrefab", shot), ("bodyPartsReskins", reskins), ("LoadTime", 0.4f), ("UnLoadTime", 0.2f));
        Set(attack, ("anim", Anim(attack)));
        var body = Mk<MyriapodaBody>("Body", root.transform, ("followTarget", head.transform));
        Set(body, ("anim", Anim(body)), ("spriteRenderer", body.gameObject.AddComponent<SpriteRenderer>()));
        var tail = Mk<MyriapodaTail>("Tail", root.transform, ("followTarget", body.transform));
        Set(tail, ("anim", Anim(tail)), ("spriteRenderer", tail.gameObject.AddComponent<SpriteRenderer>()));
        var myriapoda = On<MyriapodaHead>(head, ("screamTime", 0.2f), ("speed", 4f), ("rotationSpeed", 50f), ("timeBetweenAttacks", 0.5f),
            ("spitVFX", Mk<ParticleSystem>()), ("followTarget", new GameObject("Target").transform), ("startNode", start), ("wallTransitionNodes", new[] { wallNode }),
            ("shootNodes", new[] { shootNode }), ("bodies", new[] { body }), ("tail", tail), ("myriapodaRangeAttack", attack));
        Set(myriapoda, ("anim", Anim(myriapoda)));
        Set(logic, ("head", myriapoda), ("BodyParts", new[] { body.transform }), ("deathRemains", Remains(2)));
        var main = Main(root, 20, (0.5f, logic.EnterFollowMode), (0f, logic.Die));
        var part = Part(head);

        Assert.True(RunUntil(() => Anim(myriapoda).firedTriggers.Contains("Opener"), 3));
        Assert.True(Anim(body).bools["isOpener"]);
        Assert.True(RunUntil(() => Anim(myriapoda).firedTriggers.Contains("RangeAttack"), 1));
        Assert.Equal(MyriapodaState.RANGE_ATTACK, myriapoda.State);
        Assert.Equal((0, 1), (reskins[0].index, reskins[1].index)); // charged up, unloading from the first part
        attack.Fire(); // its animation event
        Assert.Equal(0, reskins[1].index);
        var spits = All<Projectile>();
        Assert.Equal(3, spits.Length);
        EngineHost.Run(0.8f);
        Assert.Equal(MyriapodaState.WALKING, myriapoda.State);
        Assert.Equal(new Vector3(-3, 0), myriapoda.FollowTarget.position);

        part.DecreaseHealth(10, false, true);
        Assert.Equal(MyriapodaState.FOLLOW, myriapoda.State);
        Assert.Equal(PlayerBehaviour.Instance.transform, myriapoda.FollowTarget);
        part.DecreaseHealth(10, false, true);
        EngineHost.Frame();
        Assert.True(RunFinished && Rewarded);
        Assert.All(spits, s => Assert.False(s.gameObject.activeSelf));
    }

    [Fact]
    public void SlimeDividerMergesSplitsIntoMiddlesThenMinisAndDiesWithTheLastMini()
    {
        Player(new Vector2(5, 0));
        var org = Mk<BossSlimeOrganisator>("Slimes", null, ("_bigSlimeDivisions", 2), ("_middleSlimeDivisions", 2), ("_deathWiggleTime", 0.2f),
            ("_spawnInviolableTime", 0.3f), ("_spawn", new GameObject("Spawn").transform), ("healthbar", Mk<Image>()));
        org.healthbar.fillAmount = 1;
        GameObject Slime(BossSlime.SLIME_TYPE type, int hp, bool prefab = true)
        {
            var go = Body(new Vector2(prefab ? 0 : -3, 0), type + "Slime");
            On<GroundCheck>(go);
            Mk<Animator>("Model", go.transform);
            Mk<DMGByContact>("Contact", go.transform);
            On<BossSlime>(go, ("SlimeType", type), ("_soundController", Sound<FMODSlimeDividerBossSoundController>(null, go)), ("_landVFX", Mk<ParticleSystem>()));
            if (!prefab) return go;
            On<BossSlimeHealth>(go, ("spriteRenderer", go.GetComponent<SpriteRenderer>()), ("FadeTimeMultiplier", 5f)).maxHP = hp;
            EngineHost.MakePrefab(go);
            return go;
        }
        Set(org, ("_bigSlimePrefab", Slime(BossSlime.SLIME_TYPE.Big, 8)), ("_middleSlimePrefab", Slime(BossSlime.SLIME_TYPE.Middle, 4)),
            ("_miniSlimePrefab", Slime(BossSlime.SLIME_TYPE.Mini, 2)), ("_currentSlimes", new[] { Slime(BossSlime.SLIME_TYPE.Mini, 0, false) }.ToList()));
        Wire(org.onDeath, Stage.RunFinish);
        Wire(org.onDeath, reward.SpawnBossReward);
        BossSlimeHealth[] Alive(BossSlime.SLIME_TYPE type) => All<BossSlime>().Where(s => s.SlimeType == type).Select(s => s.GetComponent<BossSlimeHealth>()).ToArray();
        EngineHost.Frame();

        org.Activate(); // the arena trigger
        EngineHost.Run(2f);
        var big = Alive(BossSlime.SLIME_TYPE.Big).Single();
        Assert.Empty(Alive(BossSlime.SLIME_TYPE.Mini)); // the gathered slimes merged into it
        Assert.Equal(24, org.accumulatedHealth); // 8 + 2 x 4 + 4 x 2
        big.DecreaseHealth(6, false, true);
        Assert.Equal(0.75f, org.healthbar.fillAmount, 3);
        big.DecreaseHealth(6, false, true); // overkill counts only the 2 left
        Assert.Equal(16 / 24f, org.healthbar.fillAmount, 3);
        EngineHost.Run(0.3f);
        var middles = Alive(BossSlime.SLIME_TYPE.Middle);
        Assert.Equal(2, middles.Length);
        Assert.True(big == null);
        middles[0].DecreaseHealth(4, false, true);
        Assert.True(middles[0].IsAlive); // spawned inviolable
        EngineHost.Run(0.35f);
        foreach (var m in middles) m.DecreaseHealth(4, false, true);
        EngineHost.Run(0.6f);
        var minis = Alive(BossSlime.SLIME_TYPE.Mini);
        Assert.Equal(4, minis.Length);
        foreach (var m in minis.Skip(1)) m.DecreaseHealth(2, false, true);
        Assert.False(RunFinished);
        minis[0].DecreaseHealth(2, false, true);
        EngineHost.Frame();
        Assert.True(RunFinished && Rewarded);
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
        spawn.localPosition = new Vector3(1, 0);
        var adds = new GameObject("Adds").transform;
        var mini = Body(Vector2.zero, "Mini");
        mini.GetComponent<BoxCollider2D>().isTrigger = false;
        On<Slime>(mini, ("bottom", Mk<NormalRay>("Ray", mini.transform)), ("right", Mk<NormalRay>("Ray", mini.transform)));
        On<SlimeBounce>(mini, ("anim", Anim(mini.transform)), ("landVFX", Mk<ParticleSystem>("Land", mini.transform)), ("trailVFX", Mk<ParticleSystem>("Trail", mini.transform)),
            ("_landSound", On<StudioEventEmitter>(mini)), ("_movementSound", On<StudioEventEmitter>(mini)));
        EngineHost.MakePrefab(mini);
        var foam = new GameObject("Foam");
        foam.AddComponent<ParticleSystem>();
        EngineHost.MakePrefab(foam);
        var beam = Mk<Transform>("Beam", go.transform);
        var beamBox = Mk<BoxCollider2D>("BeamBox", beam);
        var spewer = On<SlimeSpewerLogic>(go, ("enemyModel", Mk<Transform>("Model", go.transform)), ("startAnimationDuration", 0.2f), ("startScaleDuration", 0.1f),
            ("idleDuration", 0.3f), ("secondPhaseIdleDuration", 0.3f), ("_loopSound", Mk<StudioEventEmitter>()), ("spitAnchor", anchor), ("spitSlimeSpawn", spawn),
            ("addsContainer", adds), ("bouncySlime", mini), ("spawnProjectileAnimDuration", 0.1f), ("projectilesAmount", 1), ("spitDelaySeconds", 0.1f),
            ("wiggleDuration", 0.1f), ("waitBeforeShoot", 0.1f), ("beam", beam), ("beamChargeDuration", 0.2f), ("beamShootDuration", 0.3f), ("beamDamageCollider", beamBox),
            ("foamPrefab", foam), ("numberOfRays", 2), ("wallMask", (LayerMask)(1 << WallLayer)), ("deathRemainderHolder", Remains(1)[0].parent.gameObject),
            ("deathParticles", Mk<ParticleSystem>()), ("beamAnim", Mk<Animator>()), ("slimeAnim", Mk<Animator>()), ("enviromentalSlimeAnim", Mk<Animator>()));
        var main = Main(go, 20, (0.5f, () => spewer.SetPhase(true)), (0f, spewer.HandleDeath));
        var part = Part(go);

        Assert.True(RunUntil(() => adds.childCount == 1, 2));
        var spat = adds.GetChild(0).GetComponent<Rigidbody2D>();
        Assert.Equal(15, spat.velocity.magnitude, 2);
        Assert.True(spat.velocity.x > 0); // aimed at the player
        EngineHost.Run(0.9f);
        Assert.Equal(2, adds.childCount); // phase one only spits

        part.DecreaseHealth(10, false, true);
        Assert.True(RunUntil(() => beamBox.enabled, 3));
        Assert.True(All<ParticleSystem>().Count(p => p.name.StartsWith("Foam") && p.isPlaying) == 2);
        Assert.True(RunUntil(() => !beamBox.enabled, 1));
        int spat2 = adds.childCount;
        Assert.True(RunUntil(() => adds.childCount > spat2, 2)); // then a spit again

        part.DecreaseHealth(10, false, true);
        EngineHost.Frame();
        Assert.True(RunFinished && Rewarded);
        Assert.Equal(0, adds.childCount);
    }

    [Fact]
    public void NutDashesToTheWallOpensItsShellsRotatesThemInPhaseTwoAndBreaks()
    {
        Player(new Vector2(-4, 0));
        Wall(-6, 0, 1, 13);
        Wall(6, 0, 1, 13);
        Wall(0, -6, 13, 1);
        Wall(0, 6, 13, 1);
        var go = Body(Vector2.zero, "Nut");
        T[] Four<T>(Func<int, T> make) => Enumerable.Range(0, 4).Select(make).ToArray();
        var shells = Four(i =>
        {
            var shell = Mk<NutBossShells>("Shell", null, ("_spriteTransform", new GameObject("Sprite").transform), ("_shellID", i));
            shell.gameObject.AddComponent<Rigidbody2D>().gravityScale = 0;
            Mk<Animator>("Anim", shell);
            Set(shell, ("_soundController", Sound<FMODNutBossShellSoundController>(shell)));
            return shell;
        });
        var core = Body(Vector2.zero, "Core");
        core.transform.SetParent(go.transform);
        Mk<Transform>("Eye", core.transform);
        Mk<Transform>("Sprite", core.transform);
        var rays = Mk<Rigidbody2D>("Rays", go.transform);
        rays.gravityScale = 0;
        var corePool = Remains(2)[0].parent;
        var shellPool = new GameObject("ShellRemains").transform;
        foreach (var _ in Four(i => 0)) Mk<BossDeathRemains>("Remain", shellPool);
        var nut = On<NutBoss>(go, ("_shells", shells.Select(s => s.transform).ToArray()), ("_shellDMGColliders", Four(i => (Collider2D)Mk<BoxCollider2D>())),
            ("_shellsParent", new GameObject().transform), ("_core", core.transform), ("_eye", Mk<SpriteRenderer>("Eye").transform), ("_chargeParticles", Mk<ParticleSystem>()),
            ("_deathParticles", Mk<ParticleSystem>()), ("_coreAnimator", Mk<Animator>()), ("_shellAnimator", shells.Select(s => s.GetComponentInChildren<Animator>()).ToArray()),
            ("_shellParticles", Four(i => Mk<ParticleSystem>())), ("_coreConnectorPivots", Four(i => new GameObject().transform)),
            ("_shellConnectors", Four(i => new GameObject().transform)), ("_midConnectionsHolder", new GameObject()), ("_rayController", rays.transform),
            ("_deathRemainsCorePool", corePool), ("_deathRemainsShellPool", shellPool), ("_levelElementsLayer", (LayerMask)(1 << WallLayer)), ("_skipIntro", true),
            ("_waitTillP1Start", 0.2f), ("_attacksTillOpen", 1), ("_moveToPlayerDuration", 0.3f), ("_waitAtWallsDuration", 0.2f), ("_moveBackDuration", 0.2f),
            ("_waitTillNextDash", 0.2f), ("_shellOpenedDuration", 0.3f), ("_shellClosingDuration", 0.3f), ("_waitTillP2Start", 0.2f), ("_coreRandomPositions", new[] { go.transform }),
            ("_rotationSpeed", 180f), ("_accelerationDuration", 0.1f), ("_dashChargeDuration", 0.2f), ("_openChargeDuration", 0.2f), ("_shellOpeningDuration", 0.2f),
            ("_stressVeignObject", new GameObject("Veins")), ("_soundController", Sound<FMODNutBossSoundController>()));
        var main = Main(core, 20, (0.5f, nut.NextPhase), (0f, nut.Death));
        var weakSpot = Part(core, weakness: 1);

        EngineHost.Run(0.5f); // charges, then dashes at the wall toward the player
        Assert.True(RunUntil(() => nut.transform.position.x < -4.9f, 1));
        EngineHost.Run(0.1f);
        Assert.InRange(nut.transform.position.x, -5.4f, -4.9f); // stopped on touching the wall, then moves back
        EngineHost.Run(0.5f);
        Assert.Equal(0, nut.transform.position.x, 2);
        Assert.True(RunUntil(() => shells.All(s => s.transform.position.magnitude > 5), 2)); // the shells shoot out to the walls
        Assert.True(RunUntil(() => shells.All(s => s.transform.position.magnitude < 0.1f), 2)); // and close again

        weakSpot.DecreaseHealth(9, false, true); // 9 + weakness 1
        Assert.Equal(10, Hp(main));
        Assert.True(RunUntil(() => shells.All(s => s.transform.position.magnitude > 5), 2));
        var before = shells[0].transform.position;
        EngineHost.Run(0.3f);
        Assert.True(Vector3.Distance(before, shells[0].transform.position) > 0.5f); // rotating along the walls
        Assert.True(shells[0].transform.position.magnitude > 5);

        weakSpot.DecreaseHealth(20, false, true);
        EngineHost.Run(2.9f);
        Assert.False(RunFinished);
        EngineHost.Run(0.2f);
        Assert.True(RunFinished && Rewarded);
        Assert.True(corePool.gameObject.activeSelf && shellPool.gameObject.activeSelf);
        Assert.All(shells, s => Assert.False(s.gameObject.activeSelf));
    }

    [Fact]
    public void SporeBossOpensItsCoresClosesThemByDamageStrikesWithRootsAndDies()
    {
        Player(new Vector2(-3, -2));
        var brainGo = new GameObject("Spore");
        var main = Main(brainGo, 40);
        var root = Mk<BoxCollider2D>("Root");
        Anim(root);
        root.gameObject.AddComponent<StudioEventEmitter>();
        var rank = Activator.CreateInstance(typeof(SporeRanks).GetNestedType("RankData", System.Reflection.BindingFlags.NonPublic));
        Set(rank, ("rank", root.transform), ("endPos", new Vector2(0, 3)));
        T Core<T>(float x, params (string, object)[] more) where T : SporeBossCore
        {
            var go = Body(new Vector2(x, 0), "Core");
            var core = On<T>(go, ("getDmgColl", go.GetComponent<Collider2D>()), ("coreAnim", Mk<Animator>()), ("plantsAnim", Mk<Animator>()), ("smallCore", Mk<Transform>("Small", go.transform)),
                ("eyes", new[] { Mk<Transform>("Eye", go.transform) }), ("spores", new[] { Mk<ParticleSystem>() }), ("healthLoseBeforeClose", 5),
                ("topRanks", Mk<TopRanks>("Top", go.transform, ("teaseWaitDuration", 0.1f))), ("waveRanks", Mk<TopRanks>("Wave", go.transform, ("teaseWaitDuration", 0.1f))),
                ("deathRemains", new GameObject("CoreRemains")), ("_stressVeignObject", new GameObject()), ("_soundController", Set(Sound<FMODSporeBossCoreSoundController>(go.transform), ("_soundPosition", go.transform))));
            Set(core, more);
            On<BossBodyPartHealth>(go, ("bossMainHealth", main), ("spriteRenderer", go.GetComponent<SpriteRenderer>()));
            return core;
        }
        var left = Core<SporeBossCore>(-3);
        Set(Get<TopRanks>(left, "waveRanks"), ("rankPositions", new[] { rank }));
        var mid = Core<SporeBossCoreLarge>(0, ("largeCoreAnim", Mk<Animator>()), ("largeCore", new GameObject().transform));
        var right = Core<SporeBossCore>(3);
        var brain = On<SporeBossBrain>(brainGo, ("leftCore", left), ("midCore", mid), ("rightCore", right), ("startFightDelay", 0.2f), ("waveAttackInterval", 1f), ("deathDuration", 0.5f));
        Set(main, ("percentEventThreshold", new[] { 0.5f, 0f }), ("hpEvents", new[] { Event(brain.SetPhase2), Event(() => { brain.Die(); reward.SpawnBossReward(); }) }),
            ("isDeathDestory", false));
        SporeBossCore[] cores = { left, mid, right };
        EngineHost.Frame();

        brain.StartFight(); // the arena trigger
        Assert.All(cores, c => Assert.False(c.IsCoreOpen));
        EngineHost.Run(0.8f);
        Assert.All(cores, c => Assert.True(c.IsCoreOpen && c.GetComponent<Collider2D>().enabled));
        Assert.True(Get<ParticleSystem[]>(left, "spores")[0].isPlaying);

        foreach (var c in cores) c.GetComponent<BossBodyPartHealth>().DecreaseHealth(6, false, true);
        Assert.All(cores, c => Assert.True(!c.IsCoreOpen && c.IsCoreHPClosed));
        Assert.Equal(22, Hp(main));
        Assert.True(RunUntil(() => root.enabled && root.transform.localPosition.y > 2.9f, 4)); // all closed: the roots strike
        Assert.True(RunUntil(() => cores.All(c => c.IsCoreOpen), 3)); // then the cores open again

        left.GetComponent<BossBodyPartHealth>().DecreaseHealth(3, false, true);
        Assert.Equal(2, Get<int>(brain, "phase"));
        Assert.True(RunUntil(() => root.enabled, 4)); // phase 2: the core nearest the player strikes on its own

        mid.GetComponent<BossBodyPartHealth>().DecreaseHealth(40, false, true);
        EngineHost.Run(1.4f);
        Assert.False(RunFinished);
        Assert.True(Get<GameObject>(left, "deathRemains").activeSelf);
        EngineHost.Run(0.2f);
        Assert.True(RunFinished && Rewarded);
    }

    [Fact]
    public void LargeExploderSendsItsExplodersInhalesTheBallsFiresLasersInPhaseTwoAndFalls()
    {
        Player(new Vector2(-6, 0));
        var ball = Ball(new Vector2(4, 0), Vector2.zero);
        Set(Stage, ("ballInstances", new[] { ball }));
        var go = Body(Vector2.zero, "LargeExploder");
        var holes = Enumerable.Range(0, 3).Select(i => { var h = new GameObject("Hole").transform; h.position = new Vector3(i * 2 - 2, -3); return h; }).ToArray();
        var adds = holes.Select(h =>
        {
            var add = Mk<SmallExploderAdd>("Add", null, ("explosion", Mk<ParticleSystem>()), ("explosionDamageBox", new GameObject("Blast")), ("_explosionSound", Mk<StudioEventEmitter>()),
                ("chargeAnimDuration", 0.2f), ("visibleDuration", 0.3f), ("damageBoxActiveTime", 0.1f));
            add.gameObject.AddComponent<BoxCollider2D>();
            Set(add, ("anim", Anim(add)));
            return add;
        }).ToArray();
        LaserActivation Laser() => Mk<LaserActivation>("Laser", go.transform, ("dmgCollider", Mk<BoxCollider2D>()), ("anim", Mk<Animator>()), ("hitParticlesVFX", Mk<ParticleSystem>()),
            ("_sound", Mk<StudioEventEmitter>()));
        var tri = Laser();
        var sound = Sound<FMODLargeExploderBossSoundController>(go.transform);
        Set(sound, ("_gearsMultiTrigger", Mk<FMODTriggerMultipleEventEmitter>()));
        On<SmallExploderController>(go, ("holes", holes), ("enemies", adds), ("minAttackingEnemies", 2), ("defaultAppearDuration", 0.1f));
        On<LargeExploderInhale>(go, ("bossAnim", Mk<Animator>()), ("absorptionPoint", go.transform), ("absorbSpeed", 20f), ("animEndDuration", 0.1f), ("crunchAnimDuration", 0.1f),
            ("inhaleVFXAnim", Mk<Animator>()), ("inhaleVFXRenderer", Mk<SpriteRenderer>()), ("releasePoints", new[] { holes[0] }), ("_bossSoundController", sound));
        On<LargeExploderLaser>(go, ("anim", Mk<Animator>()), ("triLasers", new[] { tri }), ("quadLasers", new[] { Laser() }), ("startWaitDuration", 0.1f),
            ("announceDuration", 0.1f), ("shootDuration", 0.1f), ("disappearDuration", 0.1f), ("timeBetweenShots", 0.1f));
        var pool = new GameObject("Pool").transform;
        for (int i = 0; i < 7; i++) { var e = Mk<Transform>("Boom", pool); e.gameObject.SetActive(false); }
        var brain = On<LargeExploderBrain>(go, ("activateDelay", 0.1f), ("activateDuration", 0.1f), ("head", Mk<Transform>("Head", go.transform)), ("explosionPool", pool),
            ("bigExplosion", new GameObject("Big")), ("deathRemainders", new GameObject("Remains")), ("headSR", Mk<SpriteRenderer>()), ("headDestroyedSR", Mk<SpriteRenderer>()),
            ("gears", Mk<Animator>()), ("p1TimeBetweenAttacks", 0.2f), ("p2TimeBeforeTransformationRoutine", 0.1f), ("p2TimeAfterTransformationRoutine", 0.1f),
            ("p2RoutinesBeforeTransformation", 1), ("boss", Mk<Animator>()), ("_stressVeignObject", new GameObject()), ("_soundController", sound));
        var main = Set(Main(go, 20, (0.5f, brain.ActivatePhase2), (0f, brain.HandleDeath)), ("isDeathDestory", false));
        var part = Part(go);
        var controller = go.GetComponent<SmallExploderController>();
        EngineHost.Frame();

        brain.Activate(); // the arena trigger
        Assert.True(RunUntil(() => adds.Count(a => a.gameObject.activeSelf) == 2, 1));
        Assert.All(adds.Where(a => a.gameObject.activeSelf), a => Assert.Contains(a.transform.position, holes.Select(h => h.position)));
        Assert.True(RunUntil(() => adds.Any(a => Anim(a).firedTriggers.Contains("Idle")), 1)); // exploded
        Assert.True(RunUntil(() => controller.AttackReady && adds.All(a => !a.gameObject.activeSelf), 2));

        part.DecreaseHealth(10, false, true);
        Assert.True(RunUntil(() => !ball.gameObject.activeSelf, 2)); // inhaled
        Assert.True(RunUntil(() => Get<Collider2D>(tri, "dmgCollider").enabled, 3));
        Assert.True(RunUntil(() => ball.gameObject.activeSelf, 4)); // released after the bomb rush
        Assert.Equal(holes[0].position, ball.transform.position);

        part.DecreaseHealth(10, false, true);
        Assert.All(adds, a => Assert.False(a.gameObject.activeSelf));
        Assert.False(tri.gameObject.activeSelf);
        Assert.True(RunUntil(() => RunFinished, 4));
        Assert.True(Rewarded && Get<SpriteRenderer>(brain, "headDestroyedSR").enabled);
    }

    [Fact]
    public void RotatingLaserShootsFromItsGunsLeversBlockAGunPhaseTwoFiresLasersAndDies()
    {
        var go = Body(Vector2.zero, "RotatingLaser");
        go.SetActive(false);
        go.AddComponent<CircleCollider2D>();
        var model = Mk<Transform>("Model", go.transform);
        var bullet = new GameObject("Bullet");
        bullet.AddComponent<Rigidbody2D>().gravityScale = 0;
        EngineHost.MakePrefab(bullet);
        var guns = Enumerable.Range(0, 4).Select(i =>
        {
            var gun = new GameObject("Gun");
            gun.transform.SetParent(model);
            gun.transform.localRotation = Quaternion.Euler(0, 0, -90 * i);
            gun.transform.localPosition = gun.transform.up * 2;
            gun.AddComponent<SpriteRenderer>();
            var laser = Mk<LaserBase>("Laser", gun.transform, ("dmgCollider", Mk<BoxCollider2D>()), ("anim", Mk<Animator>()), ("lineLaserSprite", new GameObject().transform),
                ("endLaserSprite", new GameObject().transform), ("hitParticlesVFX", Mk<ParticleSystem>()), ("rayLength", 10), ("_laserLoopSound", Mk<StudioEventEmitter>()),
                ("_laserHitSound", Mk<StudioEventEmitter>()));
            return On<RotatingLaserGun>(gun, ("laser", laser), ("_laserLoopSound", Mk<StudioEventEmitter>()));
        }).ToArray();
        var levers = guns.Select(g => Mk<RotationLaserLever>("Lever", null, ("leverAnim", Mk<Animator>()), ("leverInfoAnim", Mk<Animator>()),
            ("timerText", Mk<TMPro.TextMeshPro>()), ("interactable", new GameObject()), ("timerSeconds", 1), ("laserGun", g))).ToArray();
        var scale = Activator.CreateInstance(typeof(RotatingLaserAttack).GetNestedType("ScaleAnimationData", System.Reflection.BindingFlags.NonPublic));
        Set(scale, ("scaleValue", 1f), ("scaleDuration", 0.05f));
        var attack = On<RotatingLaserAttack>(go, ("modelTransform", model), ("bulletPrefab", bullet), ("laserGuns", guns), ("levers", levers),
            ("scaleUp", scale), ("scaleDown", scale), ("_soundController", Sound<FMODRotatingLaserBossSoundController>(go.transform)));
        var brain = On<RotatingLaserBrain>(go, ("healthHitBox", go.GetComponent<BoxCollider2D>()), ("coreAnim", Mk<Animator>()), ("plateAnim", Mk<Animator>()),
            ("openAnim", Clip(0.1f)), ("closeAnim", Clip(0.1f)), ("waitShootDelay", 0.2f), ("restDuration", 0.2f), ("p1shootDelay", 0.1f), ("p1shootInterval", 0.1f),
            ("p1shootTicks", 2), ("p2laserShootDuration", 0.5f), ("switchGunsDuration", 0.2f), ("deathVFX", Mk<ParticleSystem>()),
            ("deathRemainderHolder", new GameObject("Remains")), ("_stressVeignObject", new GameObject()));
        var main = Main(go, 30, (0.66f, brain.IncreasePhase), (0.33f, brain.IncreasePhase), (0f, brain.Die));
        var part = Part(go);
        Vector2[] Shots() => All<Rigidbody2D>().Where(b => b.name.StartsWith("Bullet")).Select(b => b.velocity).ToArray();

        EngineHost.Frame();
        go.SetActive(true); // the arena trigger
        Assert.All(levers, l => Assert.True(l.isLocked)); // locked while the core opens
        Assert.True(RunUntil(() => !levers[0].isLocked, 1.5f));
        Assert.True(go.GetComponent<BoxCollider2D>().enabled); // the core is open to hits
        levers[3].PullLever();
        Assert.True(guns[3].IsBlocked);
        Assert.True(RunUntil(() => Shots().Length >= 2, 2));
        Assert.All(Shots(), v => Assert.Equal(12, v.magnitude, 2));
        Assert.DoesNotContain(Shots(), v => v.x < -1); // gun 3 (pointing left) is blocked
        EngineHost.Run(1f);
        Assert.False(guns[3].IsBlocked);

        part.DecreaseHealth(11, false, true);
        Assert.True(RunUntil(() => Get<Collider2D>(Get<LaserBase>(guns[1], "laser"), "dmgCollider").enabled, 3)); // phase 2 lasers
        Assert.Equal(2, Get<int>(brain, "phase"));
        part.DecreaseHealth(19, false, true);
        Assert.True(RunFinished && Rewarded);
    }

    [Fact]
    public void WallBossOpensItsLayersShootsAndBlowsMovesTheSurvivorDownAndDiesWithTheLastLayer()
    {
        var bars = new[] { Mk<Image>(), Mk<Image>() };
        Mk<WallBossHealthBars>("Bars", null, ("healthbars", bars));
        var bomb = new GameObject("Bomb");
        On<CanonBomb>(bomb);
        EngineHost.MakePrefab(bomb);
        T Layer<T>(global::WallLayer.LAYER_TYPE type, params (string, object)[] more) where T : global::WallLayer
        {
            var layer = Mk<T>(type.ToString(), null, ("type", type), ("layerObject", new GameObject("Inside").transform), ("objectAnimator", Mk<Animator>()),
                ("objectComeOutDuration", 0.1f), ("openedDuration", 1f), ("objectGoBackDuration", 0.1f), ("closedDuration", 0.3f), ("initStartLoopDelay", 0.1f),
                ("_stressVeignObject", new GameObject()));
            Set(layer, more);
            Mk<WallLayerHealth>("Health", layer).maxHP = 10;
            return layer;
        }
        var canon = Layer<WallLayer_Canon>(global::WallLayer.LAYER_TYPE.CANON, ("bombBulletInstance", bomb), ("spawnPoint", new GameObject().transform),
            ("canonRotationsZ_mid", new[] { 10f, 20f }), ("canonShootSpeed_mid", new[] { 5f, 5f }), ("_swivelSound", Mk<StudioEventEmitter>()));
        var fan = Layer<WallLayer_Fan>(global::WallLayer.LAYER_TYPE.FAN, ("fanPivot", new GameObject().transform), ("airwaves", new GameObject("Air")),
            ("airwavesCapPieceSR", Mk<SpriteRenderer>()), ("airwavesMainSR", Mk<SpriteRenderer>()), ("fanRotationZ_top_end", 30f));
        Emitters(fan);
        var rows = Enumerable.Range(0, 3).Select(i => new GameObject("Row" + i).transform).ToArray();
        var doors = rows.Select(r => Mk<WallLayerDoor>("Door", r, ("animFront", Mk<Animator>()), ("animBack", Mk<Animator>()))).ToArray();
        var boss = Mk<WallBossManager>("WallBoss", null, ("layers", new global::WallLayer[] { canon, fan }), ("layerHolders", rows), ("doors", doors),
            ("soundController", Sound<FMODWallBossSoundController>()), ("rewardSpawn", reward), ("restartLoopDelay", 0.1f));
        int deaths = 0;
        boss.OnDeath += () => deaths++;

        EngineHost.Frame();
        Assert.Equal((rows[1], rows[2]), (canon.transform.parent, fan.transform.parent)); // canon and fan never in the bottom row
        Assert.True(RunUntil(() => All<CanonBomb>().Length == 2, 2));
        Assert.Contains("open", Get<Animator>(doors[1], "animFront").firedTriggers);
        Assert.True(Get<GameObject>(fan, "airwaves").activeSelf);
        var shot = All<CanonBomb>()[0].transform;
        var at = shot.position;
        EngineHost.Run(0.2f);
        Assert.Equal(1, Vector3.Distance(at, shot.position), 1);
        Assert.DoesNotContain(Debug.Messages, m => m.Contains("bottom"));

        var canonHealth = canon.GetComponentInChildren<WallLayerHealth>();
        canonHealth.DecreaseHealth(4, false, true);
        Assert.Equal(0.6f, bars[0].fillAmount, 3);
        canonHealth.DecreaseHealth(6, false, true);
        Assert.True(canon.isDead);
        Assert.Equal(7.5f, Get<float>(fan, "startAttackBufferPercent")); // next phase: 15% halved
        Assert.True(RunUntil(() => fan.transform.parent == rows[1], 3)); // the survivor moves down one row
        Assert.Equal(0, deaths);
        fan.GetComponentInChildren<WallLayerHealth>().DecreaseHealth(10, false, true);
        Assert.Equal(1, deaths);
        Assert.True(RunFinished && Rewarded);
    }

    static void Node(WaypointNodeType type, float x, float y, out WaypointNode node)
    {
        node = Mk<WaypointNode>("Node");
        node.type = type;
        node.transform.position = new Vector3(x, y);
    }
}
