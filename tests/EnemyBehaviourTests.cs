/*
 * Tests for enemy behaviours, one per enemy. Each builds walls, a player and one enemy through the
 * EnemyTest base, sets serialized fields by name and wires the events the enemy's prefab would
 * wire. It then advances EngineHost time and checks velocity, facing, health, animator triggers
 * and spawned objects. Detector, Ray and Rays rebuild the sensor children an enemy relies on: a
 * wall detector that raises an event, and raycasters placed and rotated under the enemy. Where a
 * prefab trigger would call a method, the test calls it directly at the point in time it needs.
 */
using System.Linq;
using AlvoLio.Tools;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

/// <summary>Each enemy's behaviour, one short test per enemy.</summary>
public class EnemyBehaviourTests : EnemyTest
{
    /// <summary>
    /// The detector looks 1 unit ahead on the Walls mask, and its hitEvent calls onHit, for example
    /// TurnAround or HandleWallHit.
    /// </summary>
    static WallDetector Detector(Component parent, UnityAction onHit)
    {
        var d = Mk<WallDetector>("Detector", parent, ("_layerMask", Walls), ("_distance", 1f));
        Wire(d, "hitEvent", onHit);
        return d;
    }

    static NormalRay Ray(Component parent, float x = 0, float angle = 0, bool ignorePlatforms = false)
    {
        // With ignorePlatforms the ray is a NormalRayIgnore that skips objects tagged as one-way
        // platforms; otherwise it is a plain NormalRay that sees them.
        var ray = ignorePlatforms ? Mk<NormalRayIgnore>("Ray", parent, ("ignoreTags", new[] { "LevelElements/OneWayPlatform" })) : Mk<NormalRay>("Ray", parent);
        Set(ray, ("wallLayer", Walls), ("rayLength", 1f));
        (ray.transform.localPosition, ray.transform.localRotation) = (new Vector3(x, 0), Quaternion.Euler(0, 0, angle));
        return ray;
    }

    /// <summary>A crawler's bottom ray and its forward ray (turned to look ahead).</summary>
    static T Rays<T>(T crawler, bool ignorePlatforms = false) where T : SlopeWalk
        => Set(crawler, ("bottom", Ray(crawler, 0, 0, ignorePlatforms)), ("right", Ray(crawler, 0.5f, 90)));

    [Fact]
    public void WalkerTurnsAtWalls()
    {
        // The wall is centred at 3.5 and 1 wide, so its face is at x = 3, and the walker starts 3
        // away heading right at 2.
        Wall(3.5f, 0, 1, 4);
        var walker = Enemy<Walker>(Vector2.zero, ("_walkDirection", new Vector2(2, 0)));
        Detector(walker, walker.TurnAround);

        EngineHost.Run(1.2f);

        // The walker is expected to be moving left at 2 and flipped to a scale of -1 after turning
        // at the wall.
        Assert.Equal((-2f, -1f), (Rb(walker).velocity.x, walker.transform.localScale.x));
        Assert.InRange(walker.transform.position.x, 1, 2.5f);
    }

    [Fact]
    public void ShieldDasherChargesAndItsShieldTakesTheBall()
    {
        var dasher = Enemy<ShieldDasher>(Vector2.zero, ("_walkDirection", new Vector2(1, 0)), ("spawnClip", Clip(0.1f)), ("dashActivationDelay", 0.2f),
            ("dashAnticipationDuration", 0.3f), ("visuals", new[] { new GameObject(), new GameObject(), new GameObject() }));
        var shield = Mk<BoxCollider2D>("Shield", dasher);
        shield.transform.localPosition = new Vector3(0.8f, 0);
        var forward = On<LANRIRIA_CollisionForward2D>(shield.gameObject, ("Tags", new[] { "Ball" }));
        Wire(Get<CollisionEvent2D>(forward, "EnterCollisionEvent"), dasher.TriggerBallShieldHit);

        // After 0.4 s, past the 0.1 s spawn clip and the 0.2 s activation delay, the dasher walks
        // at its speed of 1.
        EngineHost.Run(0.4f);
        Assert.Equal(1, Rb(dasher).velocity.x);
        dasher.PrepareDash(); // the prefab's sight trigger
        EngineHost.Run(0.2f);
        // 0.2 s into the 0.3 s anticipation it stands still.
        Assert.Equal(0, Rb(dasher).velocity.x);
        EngineHost.Run(0.2f);
        // Once the anticipation ends it dashes at 20.
        Assert.Equal(20, Rb(dasher).velocity.x);

        // The dash is stopped so the ball meets a still shield.
        Rb(dasher).velocity = Vector2.zero;
        // The ball starts 2 right of the dasher, moving at -12 toward the shield placed 0.8 in
        // front of it.
        Ball(dasher.transform.position + new Vector3(2, 0), new Vector2(-12, 0));
        EngineHost.Frames(3);
        Assert.Contains("Hit", A(dasher, "shieldAnim").firedTriggers);
        // Health stays at 10 because the ball struck the shield, not the body.
        Assert.Equal(10, Hp(dasher.GetComponent<MonsterHealth>()));
        // An FMOD instance is expected to carry the ball's impact speed, above 10, in its
        // Other_Ball_Speed parameter.
        Assert.Contains(FMODUnity.RuntimeManager.Instances, r => r.Parameters.TryGetValue("Other_Ball_Speed", out var s) && s > 10);
    }

    [Fact]
    public void TurtleFollowerDashesTowardThePlayerThenRests()
    {
        Player(new Vector2(-6, 0));
        var turtle = Enemy<TurtleFollower>(Vector2.zero, ("dashVelocity", new Vector2(4, 0)), ("lerpSpeed", 100f), ("prepareClip", Clip(0.2f)), ("dashDuration", 1f));

        // At 0.15 s the 0.2 s prepare clip is still playing, so the turtle has not moved.
        EngineHost.Run(0.15f);
        Assert.Equal(0, Rb(turtle).velocity.x);
        EngineHost.Run(0.3f);
        // The dash velocity of (4, 0) is turned toward the player on the left, giving -4.
        Assert.Equal(-4, Rb(turtle).velocity.x, 1);
        Assert.Equal(1, turtle.transform.localScale.x); // the art faces left
        EngineHost.Run(1.2f);
        // At 1.65 s the 0.2 s preparation and the 1 s dash are both over, so the turtle rests.
        Assert.Equal(0, Rb(turtle).velocity.x);
    }

    [Fact]
    public void TurtleBouncerDashesBouncesOffAWallAndStops()
    {
        // Both wall faces are at x = ±3, three units from the turtle's start.
        Wall(-3.5f, 0, 1, 4);
        Wall(3.5f, 0, 1, 4);
        var turtle = Enemy<TurtleBouncer>(Vector2.zero, ("prepareClip", Clip(0.1f)), ("dashSpeed", 5f), ("minBounces", 1), ("maxBounces", 2));
        Detector(turtle, turtle.HandleWallHit);

        EngineHost.Run(0.3f);
        // The dash may go either way, so the sign is read here and the rest of the test compares
        // against it.
        float dir = Mathf.Sign(Rb(turtle).velocity.x);
        Assert.Equal((5f, dir), (Mathf.Abs(Rb(turtle).velocity.x), Mathf.Sign(turtle.transform.localScale.x)));
        EngineHost.Run(0.5f);
        // After bouncing, the turtle has stopped and faces the other way.
        Assert.Equal((0f, -dir), (Rb(turtle).velocity.x, Mathf.Sign(turtle.transform.localScale.x)));
        Assert.InRange(Mathf.Abs(turtle.transform.position.x), 1.4f, 2.6f);
    }

    [Fact]
    public void SlopeWalkerClimbsTheWallItWalksInto()
    {
        // The floor's top is at y = 0 and the wall rises from -1 to 5 with its face at x = 3.
        Wall(0, -0.5f, 20, 1);
        Wall(3.5f, 2, 1, 6);
        var crawler = Rays(Enemy<SlopeWalk>(new Vector2(0, 0.5f), ("isWalking", true), ("moveRight", true), ("gravity", 0f)));

        EngineHost.Run(0.3f);
        // Before the wall it walks right at 3 with no vertical speed.
        Assert.Equal(new Vector2(3, 0), Rb(crawler).velocity);
        EngineHost.Run(1f);
        // Climbing turns the crawler between 30 and 100 degrees and gives it an upward velocity.
        Assert.InRange(crawler.transform.eulerAngles.z, 30, 100);
        Assert.True(Rb(crawler).velocity.y > 0);
    }

    [Fact]
    public void WalkBugWalksAtOnceFallsThroughIgnoredPlatformsAndTurns()
    {
        Difficulty(0, 0, 10, 0);
        // Tagged as a one-way platform, this floor is skipped by every ray the bug has, since all
        // three are built to ignore it.
        Wall(0, -0.5f, 20, 1, "LevelElements/OneWayPlatform");
        var bug = Rays(Enemy<WalkBug>(new Vector2(0, 0.5f), ("moveRight", true)), true);
        Set(bug, ("groundRay", Ray(bug, 0, 0, true)));

        EngineHost.Frames(3);
        // 3 raised by 20% gives 3.6.
        Assert.Equal(3.6f, Rb(bug).velocity.x, 3); // speed x (1 + 2 x 10%)
        Assert.Equal(-5.5f, Rb(bug).velocity.y, 3); // falling
        // Flip is called directly; the bug is expected to reverse to -3.6 and fire its Hit Wall
        // trigger.
        bug.Flip();
        EngineHost.Frames(2);
        Assert.Equal(-3.6f, Rb(bug).velocity.x, 3);
        Assert.Contains("Hit Wall", A(bug).firedTriggers);
    }

    [Fact]
    public void WalkBugOnAPlatformOnlyItsGroundRaySeesDoesNotFall()
    {
        Wall(0, -0.5f, 20, 1, "LevelElements/OneWayPlatform");
        var bug = Rays(Enemy<WalkBug>(new Vector2(0, 0.5f), ("moveRight", true)), true);
        // Here the ground ray is a plain ray that sees the platform, while the bottom and forward
        // rays still ignore it.
        Set(bug, ("groundRay", Ray(bug)));

        EngineHost.Frames(3);
        Assert.Equal(-2f, Rb(bug).velocity.y, 3); // its walking gravity, not the fall's
    }

    [Fact]
    public void LizardTurnsChasesAndBites()
    {
        var player = Player(new Vector2(-3, 0.5f));
        Wall(0, -0.5f, 20, 1);
        // The player at x = -3 is inside the 5 chase radius, behind the lizard, which starts
        // facing right.
        var lizard = Rays(Enemy<Lizard>(new Vector2(0, 0.5f), ("moveRight", true), ("gravity", 0f), ("chaseRadius", 5f), ("attackRadius", 1.5f), ("turnWaitDelay", 0.1f)));
        var fire = Mk<DMGByContact>("Fire", lizard);
        fire.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
        // The fire object is the lizard's biting hitbox, a trigger that deals contact damage.
        Set(lizard, ("fire", fire.gameObject), ("groundRay", Ray(lizard)));

        EngineHost.Run(1.5f);
        // The lizard is expected to have turned to face the player at the left.
        Assert.Equal(-1, lizard.transform.localScale.x);
        EngineHost.Run(1.5f);
        // The fire object is expected to be active and the head's IsOpenMouth set while the player
        // has lost HP.
        Assert.True(fire.gameObject.activeSelf && A(lizard, "headAnim").bools["IsOpenMouth"]);
        Assert.True(player.Health.CurrentHP.Value < 5);
        Assert.InRange(lizard.transform.position.x, -3.5f, -2f); // it stops within reach
    }

    [Fact]
    public void LaserLurkStopsAndFiresItsLaserToTheWall()
    {
        // The ceiling's underside is at y = 4 and the floor's top at -0.5, with the lurk at y = 0.
        Wall(0, 4.5f, 10, 1);
        Wall(0, -1, 10, 1);
        var lurk = Rays(Enemy<LaserLurk>(Vector2.zero, ("moveRight", true), ("gravity", 0f), ("spawnClip", Clip(0.1f)), ("shootCooldown", 0.5f),
            ("startWaitDuration", 0.2f), ("announceDuration", 0.1f), ("shootDuration", 0.2f), ("disappearDuration", 0.1f)));
        var laser = Mk<LaserDoubleSpriteInverse>("Laser", lurk, ("wallMask", Walls));
        var beam = Mk<BoxCollider2D>("Beam", laser);
        Set(laser, ("dmgCollider", beam));
        Set(lurk, ("laser", laser));

        EngineHost.Run(0.4f);
        // After the 0.1 s spawn clip and 0.2 s start wait, the lurk walks at 3.
        Assert.Equal(3, Rb(lurk).velocity.x);
        EngineHost.Run(0.5f);
        // By 0.9 s it has stopped to shoot, with the laser turned 90 degrees so it points up.
        Assert.Equal(Vector2.zero, Rb(lurk).velocity);
        Assert.Equal(90, laser.transform.localEulerAngles.z, 1);
        Assert.Equal(4, beam.size.x, 1); // up to the ceiling
        EngineHost.Run(0.15f);
        // 0.15 s later the 0.1 s announcement is over and the beam's collider is on, after the
        // Buildup then Laser triggers.
        Assert.True(beam.enabled);
        Assert.Equal(new[] { "Buildup", "Laser" }, A(laser).firedTriggers);
        EngineHost.Run(0.4f);
        // The 0.2 s shot and the 0.1 s disappearance have passed, so the beam is off and the lurk
        // walks again.
        Assert.False(beam.enabled);
        Assert.Equal(3, Rb(lurk).velocity.x);
    }

    [Fact]
    public void FlyingChargesAtThePlayerAndReturnsOnATurn()
    {
        var player = Player(new Vector2(6, -2));
        var fly = Enemy<Flying>(Vector2.zero, ("_FlyDirection", new Vector2(1, 0)), ("chargeFrequency", 1f));

        EngineHost.Run(5.2f);
        // With a charge frequency of 1, Attack is expected to be set within 5.2 s.
        Assert.True(A(fly).bools["Attack"]);
        EngineHost.Run(0.5f);
        var v = Rb(fly).velocity;
        // The charge runs at speed 10, in a direction with a positive dot product toward the
        // player.
        Assert.Equal(10, v.magnitude, 2);
        Assert.True(Vector2.Dot(v, player.transform.position - fly.transform.position) > 0);
        fly.TurnAround(); // its wall detector
        // Turning around ends the charge: no horizontal speed, rising, and Attack cleared.
        Assert.True(Rb(fly).velocity.x == 0 && Rb(fly).velocity.y > 0 && !A(fly).bools["Attack"]);
    }

    [Fact]
    public void MushroomJumpsAwayFromWallsAndDiesIntoAPoisonCloudThatHurtsWhileInside()
    {
        Wall(1.5f, 0, 1, 4);
        var player = Player(new Vector2(0, 5));
        // The cloud's manager prefab does 1 damage after 1 s of poison.
        var cloud = Mk<PoisonCloud>("Cloud", null, ("poisonCloudManagerPrefab", Prefab<PoisonCloudManager>(("damage", 1), ("poisonTime", 1f)).GetComponent<PoisonCloudManager>()));
        cloud.gameObject.AddComponent<CircleCollider2D>().isTrigger = true;
        var forward = On<LANRIRIA_CollisionForward2D>(cloud.gameObject, ("Tags", new[] { "Player" }));
        Wire(Get<TriggerEvent2D>(forward, "EnterTriggerEvent"), cloud.PlayerEnters);
        Wire(Get<TriggerEvent2D>(forward, "ExitTriggerEvent"), cloud.PlayerLeaves);
        EngineHost.MakePrefab(cloud.gameObject);
        // MonsterEventHealth is used because it carries the deathEvent that SpawnCloud is wired to
        // below.
        var mushroom = Enemy<MushroomExploder, MonsterEventHealth>(Vector2.zero, ("waitTime", 0.3f), ("wallLayer", Walls), ("Cloud", cloud.gameObject));
        On<GroundCheck>(mushroom.gameObject);
        Mk<Animator>("Model", mushroom);
        var health = mushroom.GetComponent<MonsterEventHealth>();
        Wire(health, "deathEvent", mushroom.SpawnCloud);
        // Danger reads the Effector's dangerEffect object, which the cloud shows while the player
        // is inside.
        GameObject Danger() => Get<GameObject>(Effector.Instance, "dangerEffect");

        EngineHost.Run(0.8f);
        // With a wall to its right, the jump of (-3, 10) goes up and to the left.
        Assert.Equal(new Vector2(-3, 10), Rb(mushroom).velocity); // away from the wall on its right
        player.transform.position = mushroom.transform.position;
        health.DecreaseHealth(10, false, true);
        EngineHost.Run(0.5f);
        // Half a second inside the cloud, no damage yet, but the danger effect is on.
        Assert.True(player.Health.CurrentHP.Value == 5 && Danger().activeSelf);
        EngineHost.Run(1.1f);
        // After the 1 s poison time, 1 damage has landed.
        Assert.Equal(4, player.Health.CurrentHP.Value);
        player.transform.position += new Vector3(5, 0);
        EngineHost.Run(2f);
        // Five units out, HP stays at 4 for 2 s and the danger effect is off.
        Assert.True(player.Health.CurrentHP.Value == 4 && !Danger().activeSelf);
        player.transform.position -= new Vector3(5, 0); // back in, and the cloud is killed around the player
        EngineHost.Run(0.5f);
        All<PoisonCloud>().Single().KillCloud();
        EngineHost.Run(2f);
        // Killing the cloud with the player inside stops further damage and turns the effect off.
        Assert.True(player.Health.CurrentHP.Value == 4 && !Danger().activeSelf);
    }

    [Fact]
    public void MushroomKnockbackPushesThePlayerAwayOncePerCooldown()
    {
        var player = Player(new Vector2(0, 1));
        var bounce = Mk<MushroomKnockback>("Mushroom");
        // One frame lets the mushroom finish its setup before it is triggered.
        EngineHost.Frame();

        bounce.KnockbackObjectsInRadius(); // its top trigger
        EngineHost.Run(0.3f);
        // The player just above is pushed straight up at 15.
        Assert.Equal(new Vector2(0, 15), player.Body.velocity);
        (player.Body.velocity, player.transform.position) = (Vector2.zero, new Vector3(0, 1));
        bounce.KnockbackObjectsInRadius();
        EngineHost.Run(0.3f);
        // The second call falls inside the cooldown, so the player stays still and only one
        // animator trigger has fired.
        Assert.Equal(Vector2.zero, player.Body.velocity);
        Assert.Single(A(bounce).firedTriggers);
    }

    [Fact]
    public void SeedFlowerShootsSeedsThatStickAndCostAHeartAtTheMaximum()
    {
        var player = Player(Vector2.zero);
        Set(player, ("AttackAbility", On<KickAttack>(player.gameObject, ("shader", player.GetComponent<SpriteRenderer>()))));
        // The player gets a KickAttack for the seed code to use, disabled so it never kicks.
        player.AttackAbility.enabled = false;
        var manager = new GameObject("Seeds");
        // MaxSeeds is 3, so the third seed to stick costs a heart.
        On<FlowerSeedManager>(manager, ("collider", manager.AddComponent<CircleCollider2D>()), ("MaxSeeds", 3));
        EngineHost.MakePrefab(manager);
        var seed = Mk<SpriteRenderer>("Seed").gameObject;
        EngineHost.MakePrefab(seed);
        var flower = Enemy<SeedFlower>(new Vector2(3, 0), ("startAttackDelay", 2f));
        var ps = Get<ParticleSystem>(flower, "ps");
        var seeds = On<FlowerSeed>(ps.gameObject, ("prefab", seed), ("flowerSeedManagerPrefab", manager), ("sprites", new[] { new Sprite() }), ("_seedParticleSystem", ps));
        // Hit sends Unity's OnParticleCollision message with the player, as a seed particle
        // striking them would.
        void Hit() => seeds.gameObject.SendMessage("OnParticleCollision", player.gameObject, SendMessageOptions.DontRequireReceiver);

        EngineHost.Run(4.3f);
        // With a 2 s start delay, the flower has attacked and its particle system is playing by
        // 4.3 s.
        Assert.True(A(flower).firedTriggers.Contains("Attack") && ps.isPlaying);
        Hit();
        Hit();
        var stuck = FlowerSeedManager.Instance;
        Assert.Equal(2, stuck.seeds.Count);
        // Stuck seeds hang under the manager, which hangs under the player.
        Assert.True(stuck.seeds[0].transform.parent == stuck.transform && stuck.transform.parent == player.transform);
        Hit();
        // The third seed reaches the maximum: the player drops from 5 to 4 HP and the stuck seeds
        // are cleared.
        Assert.Equal(4, player.Health.CurrentHP.Value);
        Assert.Empty(stuck.seeds);
    }

    [Fact]
    public void RopeEnemyDropsShootsAndItsShotPinsThePlayer()
    {
        var player = Player(new Vector2(4, -2));
        var root = new GameObject("RopeRoot");
        var shot = Mk<Projectile>("Shot").gameObject;
        On<RopeEnemyProjectile>(shot);
        EngineHost.MakePrefab(shot);
        // Two shooting directions, right and left, give the two projectiles counted below.
        var rope = Enemy<RopeEnemy>(Vector2.zero, ("_shootingDirections", new[] { Vector2.right, Vector2.left }.ToList()), ("_projectilePrefab", shot),
            ("_waitTillStart", 0.5f), ("_stayDownDuration", 0.5f));
        // The root parent lets the test check below that dying removes the whole hierarchy.
        rope.transform.SetParent(root.transform);
        var eye = Mk<Rigidbody2D>("Eye", rope);
        eye.gravityScale = 0;
        Set(rope, ("_eyeRB", eye), ("health", rope.GetComponent<MonsterHealth>()));

        EngineHost.Frame();
        // On the first frame the rope's collider is off; it turns on by the time the eye has
        // dropped.
        Assert.False(rope.GetComponent<Collider2D>().enabled);
        EngineHost.Run(1.1f);
        Assert.Equal(-2, eye.position.y, 2);
        Assert.True(rope.GetComponent<Collider2D>().enabled);
        var shots = All<RopeEnemyProjectile>();
        Assert.Equal(2, shots.Length);
        Assert.Contains("BounceImpact", A(rope, "_animator").firedTriggers);

        shots[0].PlayerHit(); // its contact event with the player
        // Being pinned sets the player's MaxSpeed and JumpPower to 0.
        Assert.Equal((0f, 0f), (player.MaxSpeed, player.JumpPower));
        EngineHost.Run(0.6f);
        // By 0.6 s the pin has worn off and MaxSpeed equals the control settings' value again.
        Assert.Equal(player.ControlSettings.MaxSpeed, player.MaxSpeed);
        EngineHost.Run(1.5f);
        Assert.Equal(0, eye.position.y, 2); // climbed back up
        rope.StunMe(1.9f); // from the top until just after the next drop begins
        EngineHost.Run(2.5f);
        Assert.Equal(-2, eye.position.y, 2); // the drop completes after the stun
        rope.GetComponent<MonsterHealth>().Die();
        EngineHost.Frame();
        // After Die the root compares equal to null under Unity's equality, so it has been
        // destroyed.
        Assert.True(root == null);
    }

    [Fact]
    public void SmallExploderPopsOutOfAHoleAndExplodes()
    {
        var player = Player(new Vector2(5, 0));
        // The two holes, at 5 and 5.5, lie on the player's x.
        var holes = new[] { 5f, 5.5f }.Select(x => { var h = new GameObject("Hole").transform; h.position = new Vector3(x, 0); return h; }).ToArray();
        var exploder = Enemy<SmallExploder>(new Vector2(-10, 0), ("positionChangeTick", 0.2f), ("visibleDuration", 0.6f), ("chargeAnimDuration", 0.5f));
        var box = Mk<DMGByContact>("Blast", exploder, ("repeatRate", 0.1f)).gameObject.AddComponent<BoxCollider2D>();
        (box.size, box.isTrigger) = (new Vector2(3, 3), true);
        Set(exploder, ("explosionDamageBox", box.gameObject));
        // The exploder in the scene becomes the prefab the spawner instantiates.
        EngineHost.MakePrefab(exploder.gameObject);
        var spawner = Mk<SmallExploderSpawner>("Spawner", null, ("enemyPrefab", exploder.gameObject), ("spawnHoles", holes), ("spawnTime", 0.1f));
        EngineHost.Frame();

        spawner.SpawnEnemy(spawner.transform);
        EngineHost.Run(0.45f);
        var popped = All<SmallExploder>().Single();
        // The spawned exploder is expected to sit on one of the two holes.
        Assert.Contains(popped.transform.position.x, new[] { 5f, 5.5f });
        Assert.False(popped.GetComponent<BoxCollider2D>().enabled);
        EngineHost.Run(0.4f);
        // Its collider is on, but the blast has not yet done damage.
        Assert.True(popped.GetComponent<BoxCollider2D>().enabled && player.Health.CurrentHP.Value == 5);
        EngineHost.Run(0.4f);
        Assert.True(Get<ParticleSystem>(popped, "explosion").isPlaying);
        // The explosion is playing and the 3 by 3 blast box has cost the player 1 HP.
        Assert.Equal(4, player.Health.CurrentHP.Value);
        EngineHost.Run(0.7f);
        Assert.Equal(new[] { "Appear", "Explode", "Idle", "Hide" }, A(popped).firedTriggers.Take(4));

        var blast = Get<GameObject>(popped, "explosionDamageBox");
        // Until waits up to 0.5 s for a second Appear, the start of the next cycle.
        Assert.True(Until(() => A(popped).firedTriggers.Count(t => t == "Appear") == 2, 0.5f));
        popped.StunMe(1f); // stunned while popping out again: that cycle stops, the stun's end starts a new one
        // Within 0.9 s the blast never activates, yet it does within 1.5 s, after the 1 s stun
        // ends.
        Assert.False(Until(() => blast.activeSelf, 0.9f));
        Assert.True(Until(() => blast.activeSelf, 1.5f));
    }

    [Fact]
    public void SpatSlimeBouncesThenBecomesACrawlingSlime()
    {
        // Two thin walls at 1.5 and 3 keep the slime bouncing between them.
        Wall(1.5f, 0, 0.2f, 4);
        Wall(3, 0, 0.2f, 4);
        var container = new GameObject("Container").transform;
        var slime = Rays(Enemy<Slime>(Vector2.zero, ("gravity", 0f)));
        // A solid collider rather than a trigger lets the slime bounce off the walls.
        slime.GetComponent<BoxCollider2D>().isTrigger = false;
        var bounce = On<SlimeBounce>(slime.gameObject);
        bounce.Init(Vector2.right, 8, container, 2); // as the slime spewer spits it
        // While SlimeBounce drives it, the slime's own behaviour is disabled.
        Assert.False(slime.enabled);

        EngineHost.Run(0.3f);
        // By 0.3 s the initial speed of 8 has fallen to 6.
        Assert.Equal(6, Rb(slime).velocity.x, 3);
        EngineHost.Run(0.4f);
        Assert.True(slime.enabled && bounce == null);
        // Afterwards the slime sits under the container with a gravity scale of 0.5.
        Assert.Equal((container, 0.5f), (slime.transform.parent, Rb(slime).gravityScale));
    }
}
