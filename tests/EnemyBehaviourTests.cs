using System.Linq;
using AlvoLio.Tools;
using FMODUnity;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

/// <summary>Issue 11, job 29: each enemy's behaviour, one short test per enemy.</summary>
public class EnemyBehaviourTests : EnemyTest
{
    static Rigidbody2D Body(Component c) => c.GetComponent<Rigidbody2D>();

    static T Wired<T>(Component parent, UnityAction onHit, params (string, object)[] fields) where T : Component
    {
        var c = Mk<T>(typeof(T).Name, parent, fields);
        Wire(Get<UnityEvent>(c, "hitEvent"), onHit);
        return c;
    }

    NormalRay Ray(Component parent, Vector2 at, float angle, bool ignorePlatforms = false)
    {
        var ray = ignorePlatforms ? Mk<NormalRayIgnore>("Ray", parent, ("ignoreTags", new[] { "LevelElements/OneWayPlatform" })) : Mk<NormalRay>("Ray", parent);
        Set(ray, ("wallLayer", (LayerMask)(1 << WallLayer)), ("rayLength", 1f));
        ray.transform.localPosition = at;
        ray.transform.localRotation = Quaternion.Euler(0, 0, angle);
        return ray;
    }

    [Fact]
    public void WalkerTurnsAtWalls()
    {
        Wall(3.5f, 0, 1, 4);
        var walker = Enemy<Walker>(Vector2.zero, 10, ("_walkDirection", new Vector2(2, 0)));
        Set(walker, ("anim", Anim(walker)));
        Wired<WallDetector>(walker, walker.TurnAround, ("_layerMask", (LayerMask)(1 << WallLayer)), ("_distance", 1f));

        EngineHost.Run(1.2f);

        Assert.Equal(-2, Body(walker).velocity.x);
        Assert.Equal(-1, walker.transform.localScale.x);
        Assert.InRange(walker.transform.position.x, 1, 2.5f);
    }

    [Fact]
    public void ShieldDasherChargesAndItsShieldTakesTheBall()
    {
        var dasher = Enemy<ShieldDasher>(Vector2.zero, 10, ("_walkDirection", new Vector2(1, 0)), ("spawnClip", Clip(0.1f)), ("dashActivationDelay", 0.2f),
            ("dashAnticipationDuration", 0.3f), ("dashDuration", 0.5f), ("visuals", new[] { new GameObject(), new GameObject(), new GameObject() }),
            ("dashSmokeVFX", Mk<ParticleSystem>()), ("hitParticlesVFX", Mk<ParticleSystem>()));
        var shield = Mk<BoxCollider2D>("Shield", dasher);
        shield.transform.localPosition = new Vector3(0.8f, 0, 0);
        var shieldAnim = On<Animator>(shield.gameObject);
        var forward = On<LANRIRIA_CollisionForward2D>(shield.gameObject, ("Tags", new[] { "Ball" }));
        Wire(Get<CollisionEvent2D>(forward, "EnterCollisionEvent"), dasher.TriggerBallShieldHit);
        Set(dasher, ("anim", Anim(dasher)), ("shieldAnim", shieldAnim), ("_soundController", Sound<FMODShieldDasherSoundController>(dasher)));

        EngineHost.Run(0.4f);
        Assert.Equal(1, Body(dasher).velocity.x);
        dasher.PrepareDash(); // the prefab's sight trigger calls this
        EngineHost.Run(0.2f);
        Assert.Equal(0, Body(dasher).velocity.x);
        EngineHost.Run(0.2f);
        Assert.Equal(20, Body(dasher).velocity.x);

        Body(dasher).velocity = Vector2.zero;
        Ball(dasher.transform.position + new Vector3(2, 0), new Vector2(-12, 0));
        EngineHost.Frames(3);
        Assert.Contains("Hit", shieldAnim.firedTriggers);
        Assert.Equal(10, Hp(dasher.GetComponent<MonsterHealth>()));
        Assert.Contains(RuntimeManager.Instances, r => r.Parameters.TryGetValue("Other_Ball_Speed", out var s) && s > 10);
    }

    [Fact]
    public void TurtleFollowerDashesTowardThePlayerThenRests()
    {
        Player(new Vector2(-6, 0));
        var turtle = Enemy<TurtleFollower>(Vector2.zero, 10, ("dashVelocity", new Vector2(4, 0)), ("lerpSpeed", 100f), ("prepareClip", Clip(0.2f)),
            ("dashDuration", 1f), ("breakTime", 0.1f), ("wallDetector", new GameObject("Detector")), ("dashParticles", Mk<ParticleSystem>()));
        Set(turtle, ("anim", Anim(turtle)));

        EngineHost.Run(0.15f);
        Assert.Equal(0, Body(turtle).velocity.x);
        EngineHost.Run(0.3f);
        Assert.Equal(-4, Body(turtle).velocity.x, 1);
        Assert.Equal(1, turtle.transform.localScale.x); // the art faces left
        EngineHost.Run(1f);
        Assert.Equal(0, Body(turtle).velocity.x);
    }

    [Fact]
    public void TurtleBouncerDashesBouncesOffAWallAndStops()
    {
        Wall(-3.5f, 0, 1, 4);
        Wall(3.5f, 0, 1, 4);
        var turtle = Enemy<TurtleBouncer>(Vector2.zero, 10, ("prepareClip", Clip(0.1f)), ("dashSpeed", 5f), ("minBounces", 1), ("maxBounces", 2),
            ("dashParticles", Mk<ParticleSystem>()), ("_attackSound", Mk<StudioEventEmitter>()));
        Set(turtle, ("anim", Anim(turtle)));
        Wired<WallDetector>(turtle, turtle.HandleWallHit, ("_layerMask", (LayerMask)(1 << WallLayer)), ("_distance", 1f));

        EngineHost.Run(0.3f);
        float dir = Mathf.Sign(Body(turtle).velocity.x);
        Assert.Equal(5, Mathf.Abs(Body(turtle).velocity.x));
        Assert.Equal(dir, Mathf.Sign(turtle.transform.localScale.x));
        EngineHost.Run(0.5f);
        Assert.Equal(0, Body(turtle).velocity.x);
        Assert.Equal(-dir, Mathf.Sign(turtle.transform.localScale.x));
        Assert.InRange(Mathf.Abs(turtle.transform.position.x), 1.4f, 2.6f);
    }

    [Fact]
    public void SlopeWalkerClimbsTheWallItWalksInto()
    {
        Wall(0, -0.5f, 20, 1);
        Wall(3.5f, 2, 1, 6);
        var crawler = Enemy<SlopeWalk>(new Vector2(0, 0.5f), 10, ("isWalking", true), ("moveRight", true), ("gravity", 0f));
        Set(crawler, ("bottom", Ray(crawler, Vector2.zero, 0)), ("right", Ray(crawler, new Vector2(0.5f, 0), 90)));

        EngineHost.Run(0.3f);
        Assert.Equal(new Vector2(3, 0), Body(crawler).velocity);
        EngineHost.Run(1f);
        Assert.InRange(crawler.transform.eulerAngles.z, 30, 100);
        Assert.True(Body(crawler).velocity.y > 0);
    }

    [Fact]
    public void WalkBugWalksAtOnceFallsThroughIgnoredPlatformsAndTurns()
    {
        Difficulty(0, 0, 10, 0);
        Wall(0, -0.5f, 20, 1, "LevelElements/OneWayPlatform");
        var bug = Enemy<WalkBug>(new Vector2(0, 0.5f), 10, ("moveRight", true));
        var anim = Anim(bug);
        Set(bug, ("anim", anim), ("bottom", Ray(bug, Vector2.zero, 0, true)), ("right", Ray(bug, new Vector2(0.5f, 0), 90)), ("groundRay", Ray(bug, Vector2.zero, 0, true)));

        EngineHost.Frames(3);
        Assert.Equal(3.6f, Body(bug).velocity.x, 3); // speed x (1 + 2 x 10%)
        Assert.Equal(-5.5f, Body(bug).velocity.y, 3); // falling
        bug.Flip();
        EngineHost.Frames(2);
        Assert.Equal(-3.6f, Body(bug).velocity.x, 3);
        Assert.Contains("Hit Wall", anim.firedTriggers);
    }

    [Fact]
    public void LizardTurnsChasesAndBites()
    {
        var player = Player(new Vector2(-3, 0.5f));
        Wall(0, -0.5f, 20, 1);
        var lizard = Enemy<Lizard>(new Vector2(0, 0.5f), 10, ("moveRight", true), ("gravity", 0f), ("chaseRadius", 5f), ("attackRadius", 1.5f),
            ("tail", new GameObject("Tail").transform), ("tailEnd", new GameObject("TailEnd").transform), ("turnWaitDelay", 0.1f));
        var fire = Mk<DMGByContact>("Fire", lizard);
        fire.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
        var head = Mk<Animator>("Head", lizard);
        Set(lizard, ("headAnim", head), ("bodyAnim", Anim(lizard)), ("fire", fire.gameObject), ("bottom", Ray(lizard, Vector2.zero, 0)),
            ("right", Ray(lizard, new Vector2(0.5f, 0), 90)), ("groundRay", Ray(lizard, Vector2.zero, 0)));

        EngineHost.Run(1.5f);
        Assert.Equal(-1, lizard.transform.localScale.x);
        EngineHost.Run(1.5f);
        Assert.True(fire.gameObject.activeSelf);
        Assert.True(head.bools["IsOpenMouth"]);
        Assert.True(player.Health.CurrentHP.Value < 5);
        Assert.InRange(lizard.transform.position.x, -3.5f, -2f); // it stops within reach
    }

    [Fact]
    public void LaserLurkStopsAndFiresItsLaserToTheWall()
    {
        Wall(0, 4.5f, 10, 1);
        Wall(0, -1, 10, 1);
        var lurk = Enemy<LaserLurk>(Vector2.zero, 10, ("moveRight", true), ("gravity", 0f), ("spawnClip", Clip(0.1f)), ("shootCooldown", 0.5f),
            ("startWaitDuration", 0.2f), ("announceDuration", 0.1f), ("shootDuration", 0.2f), ("disappearDuration", 0.1f));
        var laser = Mk<LaserDoubleSpriteInverse>("Laser", lurk, ("hitParticlesVFX", Mk<ParticleSystem>()),
            ("lineLaserSprite", new GameObject("Line").transform), ("startLaserSprite", new GameObject("Start").transform), ("wallMask", (LayerMask)(1 << WallLayer)));
        var beam = Mk<BoxCollider2D>("Beam", laser);
        Set(laser, ("anim", Anim(laser)), ("dmgCollider", beam));
        Set(lurk, ("laser", laser), ("anim", Anim(lurk)), ("_soundController", Sound<FMODLaserlurkSoundController>(lurk)), ("bottom", Ray(lurk, Vector2.zero, 0)), ("right", Ray(lurk, new Vector2(0.5f, 0), 90)));

        EngineHost.Run(0.4f);
        Assert.Equal(3, Body(lurk).velocity.x);
        EngineHost.Run(0.5f);
        Assert.Equal(Vector2.zero, Body(lurk).velocity);
        Assert.Equal(90, laser.transform.localEulerAngles.z, 1);
        Assert.Equal(4, beam.size.x, 1); // up to the ceiling
        EngineHost.Run(0.15f);
        Assert.True(beam.enabled);
        Assert.Equal(new[] { "Buildup", "Laser" }, Anim(laser).firedTriggers);
        EngineHost.Run(0.4f);
        Assert.False(beam.enabled);
        Assert.Equal(3, Body(lurk).velocity.x);
    }

    [Fact]
    public void FlyingChargesAtThePlayerAndReturnsOnATurn()
    {
        var player = Player(new Vector2(6, -2));
        var fly = Enemy<Flying>(Vector2.zero, 10, ("_FlyDirection", new Vector2(1, 0)), ("chargeFrequency", 1f));
        Set(fly, ("anim", Anim(fly)));

        EngineHost.Run(5.2f);
        Assert.True(Anim(fly).bools["Attack"]);
        EngineHost.Run(0.5f);
        var v = Body(fly).velocity;
        Assert.Equal(10, v.magnitude, 2);
        Assert.True(Vector2.Dot(v, player.transform.position - fly.transform.position) > 0);
        fly.TurnAround(); // its wall detector
        Assert.Equal(0, Body(fly).velocity.x);
        Assert.True(Body(fly).velocity.y > 0);
        Assert.False(Anim(fly).bools["Attack"]);
    }

    [Fact]
    public void MushroomJumpsAwayFromWallsAndDiesIntoAPoisonCloudThatHurtsWhileInside()
    {
        Wall(1.5f, 0, 1, 4);
        var player = Player(new Vector2(0, 5));
        var cloud = Mk<PoisonCloud>("Cloud", null, ("anim", new GameObject().AddComponent<Animator>()),
            ("poisonCloudManagerPrefab", Prefab<PoisonCloudManager>(("damage", 1), ("poisonTime", 1f)).GetComponent<PoisonCloudManager>()));
        cloud.gameObject.AddComponent<CircleCollider2D>().isTrigger = true;
        var forward = On<LANRIRIA_CollisionForward2D>(cloud.gameObject, ("Tags", new[] { "Player" }));
        Wire(Get<TriggerEvent2D>(forward, "EnterTriggerEvent"), cloud.PlayerEnters);
        Wire(Get<TriggerEvent2D>(forward, "ExitTriggerEvent"), cloud.PlayerLeaves);
        EngineHost.MakePrefab(cloud.gameObject);
        var mushroom = Enemy<MushroomExploder, MonsterEventHealth>(Vector2.zero, 10, ("waitTime", 0.3f), ("wallLayer", (LayerMask)(1 << WallLayer)), ("Cloud", cloud.gameObject),
            ("landVFX", Mk<ParticleSystem>()), ("_soundController", Sound<FMODMushroomExloderSoundController>()));
        On<GroundCheck>(mushroom.gameObject);
        Mk<Animator>("Model", mushroom);
        var health = mushroom.GetComponent<MonsterHealth>();

        EngineHost.Run(0.8f);
        Assert.Equal(new Vector2(-3, 10), Body(mushroom).velocity); // away from the wall on its right
        Wire(Get<UnityEvent>(health, "deathEvent"), mushroom.SpawnCloud);
        player.transform.position = mushroom.transform.position;
        health.DecreaseHealth(10, false, true);
        EngineHost.Run(0.5f);
        Assert.Equal(5, player.Health.CurrentHP.Value);
        Assert.True(Get<GameObject>(Effector.Instance, "dangerEffect").activeSelf);
        EngineHost.Run(1.1f);
        Assert.Equal(4, player.Health.CurrentHP.Value);
        player.transform.position += new Vector3(5, 0);
        EngineHost.Run(2f);
        Assert.Equal(4, player.Health.CurrentHP.Value);
        Assert.False(Get<GameObject>(Effector.Instance, "dangerEffect").activeSelf);
    }

    [Fact]
    public void MushroomKnockbackPushesThePlayerAwayOncePerCooldown()
    {
        var player = Player(new Vector2(0, 1));
        var bounce = Mk<MushroomKnockback>("Mushroom", null, ("anim", new GameObject().AddComponent<Animator>()), ("shadowAnim", new GameObject().AddComponent<Animator>()),
            ("sporesVFX", Mk<ParticleSystem>()));
        EngineHost.Frame();

        bounce.KnockbackObjectsInRadius(); // its top trigger
        EngineHost.Run(0.3f);
        Assert.Equal(new Vector2(0, 15), player.Body.velocity);
        player.Body.velocity = Vector2.zero;
        player.transform.position = new Vector3(0, 1);
        bounce.KnockbackObjectsInRadius();
        EngineHost.Run(0.3f);
        Assert.Equal(Vector2.zero, player.Body.velocity);
        Assert.Single(Get<Animator>(bounce, "anim").firedTriggers);
    }

    [Fact]
    public void SeedFlowerShootsSeedsThatStickAndCostAHeartAtTheMaximum()
    {
        var player = Player(Vector2.zero);
        Set(player, ("AttackAbility", On<KickAttack>(player.gameObject, ("shader", player.GetComponent<SpriteRenderer>()))));
        player.AttackAbility.enabled = false;
        var manager = new GameObject("Seeds");
        On<FlowerSeedManager>(manager, ("collider", manager.AddComponent<CircleCollider2D>()), ("MaxSeeds", 3));
        EngineHost.MakePrefab(manager);
        var seedPrefab = new GameObject("Seed");
        seedPrefab.AddComponent<SpriteRenderer>();
        EngineHost.MakePrefab(seedPrefab);
        var flower = Enemy<SeedFlower>(new Vector2(3, 0), 10, ("startAttackDelay", 2f), ("ps", Mk<ParticleSystem>("Seeds")));
        Set(flower, ("anim", Anim(flower)));
        var seeds = On<FlowerSeed>(Get<ParticleSystem>(flower, "ps").gameObject, ("prefab", seedPrefab), ("flowerSeedManagerPrefab", manager),
            ("sprites", new[] { new Sprite() }), ("_seedParticleSystem", Get<ParticleSystem>(flower, "ps")));

        EngineHost.Run(4.3f);
        Assert.Contains("Attack", Anim(flower).firedTriggers);
        Assert.True(Get<ParticleSystem>(flower, "ps").isPlaying);
        for (int i = 0; i < 2; i++) seeds.gameObject.SendMessage("OnParticleCollision", player.gameObject, SendMessageOptions.DontRequireReceiver);
        Assert.Equal(2, FlowerSeedManager.Instance.seeds.Count);
        Assert.Equal(FlowerSeedManager.Instance.transform, FlowerSeedManager.Instance.seeds[0].transform.parent);
        Assert.Equal(player.transform, FlowerSeedManager.Instance.transform.parent);
        seeds.gameObject.SendMessage("OnParticleCollision", player.gameObject, SendMessageOptions.DontRequireReceiver);
        Assert.Equal(4, player.Health.CurrentHP.Value);
        Assert.Empty(FlowerSeedManager.Instance.seeds);
    }

    [Fact]
    public void RopeEnemyDropsShootsAndItsShotPinsThePlayer()
    {
        var player = Player(new Vector2(4, -2));
        var root = new GameObject("RopeRoot");
        var shot = new GameObject("Shot");
        On<Projectile>(shot);
        On<RopeEnemyProjectile>(shot);
        EngineHost.MakePrefab(shot);
        var rope = Enemy<RopeEnemy>(Vector2.zero, 10, ("_shootingDirections", new[] { Vector2.right, Vector2.left }.ToList()), ("_projectilePrefab", shot),
            ("_waitTillStart", 0.5f), ("_stayDownDuration", 0.5f), ("_soundController", Sound<FMODRopeEnemySoundController>()));
        rope.transform.SetParent(root.transform);
        var eye = Mk<Rigidbody2D>("Eye", rope);
        eye.gravityScale = 0;
        Set(rope, ("_eyeRB", eye), ("_animator", Anim(rope)), ("health", rope.GetComponent<MonsterHealth>()), ("_projectileHolder", root.transform));

        EngineHost.Frame();
        Assert.False(rope.GetComponent<Collider2D>().enabled);
        EngineHost.Run(1.1f);
        Assert.Equal(-2, eye.position.y, 2);
        Assert.True(rope.GetComponent<Collider2D>().enabled);
        var shots = All<RopeEnemyProjectile>();
        Assert.Equal(2, shots.Length);
        Assert.Contains("BounceImpact", Anim(rope).firedTriggers);

        shots[0].PlayerHit(); // its contact event with the player
        Assert.Equal((0f, 0f), (player.MaxSpeed, player.JumpPower));
        EngineHost.Run(0.6f);
        Assert.Equal(player.ControlSettings.MaxSpeed, player.MaxSpeed);
        EngineHost.Run(1.5f);
        Assert.Equal(0, eye.position.y, 2); // climbed back up
        rope.GetComponent<MonsterHealth>().Die();
        EngineHost.Frame();
        Assert.True(root == null);
    }

    [Fact]
    public void SmallExploderPopsOutOfAHoleAndExplodes()
    {
        var player = Player(new Vector2(5, 0));
        var holes = new[] { new GameObject("Hole1").transform, new GameObject("Hole2").transform };
        holes[0].position = new Vector3(5, 0);
        holes[1].position = new Vector3(5.5f, 0);
        var exploder = Enemy<SmallExploder>(new Vector2(-10, 0), 10, ("positionChangeTick", 0.2f), ("visibleDuration", 0.6f), ("chargeAnimDuration", 0.5f),
            ("explosion", Mk<ParticleSystem>()), ("_explosionSound", Mk<StudioEventEmitter>()));
        var box = Mk<DMGByContact>("Blast", exploder, ("repeatRate", 0.1f));
        box.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(3, 3);
        box.GetComponent<BoxCollider2D>().isTrigger = true;
        Set(exploder, ("anim", Anim(exploder)), ("explosionDamageBox", box.gameObject));
        EngineHost.MakePrefab(exploder.gameObject);
        var spawner = Mk<SmallExploderSpawner>("Spawner", null, ("enemyPrefab", exploder.gameObject), ("spawnHoles", holes), ("spawnTime", 0.1f));
        EngineHost.Frame();

        spawner.SpawnEnemy(spawner.transform);
        EngineHost.Run(0.45f);
        var popped = All<SmallExploder>().Single();
        Assert.Contains(popped.transform.position.x, new[] { 5f, 5.5f });
        Assert.False(popped.GetComponent<BoxCollider2D>().enabled);
        EngineHost.Run(0.4f);
        Assert.True(popped.GetComponent<BoxCollider2D>().enabled);
        Assert.Equal(5, player.Health.CurrentHP.Value);
        EngineHost.Run(0.4f);
        Assert.True(Get<ParticleSystem>(popped, "explosion").isPlaying);
        Assert.Equal(4, player.Health.CurrentHP.Value);
        EngineHost.Run(0.7f);
        Assert.Equal(new[] { "Appear", "Explode", "Idle", "Hide" }, Anim(popped).firedTriggers.Take(4));
    }

    [Fact]
    public void SpatSlimeBouncesThenBecomesACrawlingSlime()
    {
        Wall(1.5f, 0, 0.2f, 4);
        Wall(3, 0, 0.2f, 4);
        var container = new GameObject("Container").transform;
        var slime = Enemy<Slime>(Vector2.zero, 10, ("gravity", 0f));
        slime.GetComponent<BoxCollider2D>().isTrigger = false;
        Set(slime, ("bottom", Ray(slime, Vector2.zero, 0)), ("right", Ray(slime, new Vector2(0.5f, 0), 90)));
        var bounce = On<SlimeBounce>(slime.gameObject, ("anim", Anim(slime)), ("landVFX", Mk<ParticleSystem>()), ("trailVFX", Mk<ParticleSystem>()),
            ("_landSound", Mk<StudioEventEmitter>()), ("_movementSound", Mk<StudioEventEmitter>()));
        bounce.Init(Vector2.right, 8, container, 2);
        Assert.False(slime.enabled);

        EngineHost.Run(0.3f);
        Assert.Equal(6, Body(slime).velocity.x, 3);
        EngineHost.Run(0.4f);
        Assert.True(slime.enabled);
        Assert.True(bounce == null);
        Assert.Equal(container, slime.transform.parent);
        Assert.Equal(0.5f, Body(slime).gravityScale);
    }
}
