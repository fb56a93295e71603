/*
 * Tests the challenge stages (target shooting, breakable tiles, speed run, piñata) and the
 * training room by building a stage scene from code, kicking balls at targets and checking kill
 * progress, the stage-finished flag, spawned drops and the train. Every test calls Stage() first.
 * It loads the tables, registers the difficulty and creates the inactive stage controller, the
 * train and the objects other components reach through static Instance fields. Kick builds a ball,
 * kicks it and runs half a second so the hit lands before the asserts. Clock adds a 5 second
 * TimeUpClearStage, Cleared reads the run save's stage-finished flag, and Drops counts drops
 * spawned under the drop manager.
 */
using System.Linq;
using AlvoLio.Tools;
using Cinemachine;
using Databox;
using FMODUnity;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Tilemaps;
using Xunit;

/// <summary>
/// Challenge stages and the training room, hit by kicked balls.
/// </summary>
public class ChallengeTests : GameTest
{
    /// <summary>
    /// Built by Stage(). Tests call PlayerSpawnedCallback on it to start the stage's countdown as
    /// if the player had left the train.
    /// </summary>
    StageController stage;
    /// <summary>
    /// Kept so tests can check its door interactable and, in the speed run, where it ends up.
    /// </summary>
    Train train;

    /// <summary>
    /// What a challenge stage scene holds around the challenge: the stage controller (its own
    /// Awake, which spawns the player, is the stage's job, so it stays asleep and only its clear,
    /// train and finish conditions are used), the train, drops, progress, timer, texts, effects.
    /// </summary>
    void Stage()
    {
        RunSave.SaveDatabase();
        RunSave.LoadDatabase();
        Initial.LoadDatabase();
        DefaultTables.LoadDatabase();
        // Puts the "Normal" difficulty into the run save before DifficultyStats is built from that
        // save further down.
        DefaultTables.RegisterToDatabase(RunSave, DataTable_KEYS.Game.Difficulty.EntryName, "Normal", DataTable_KEYS.Game.TableName, DataTable_KEYS.Game.Difficulty.EntryName);

        var t = new GameObject("Train");
        var door = new GameObject("Door");
        // Holds the train's Interactable. The target-shooting test expects it Activated once the
        // stage is over, meaning the train can be boarded again.
        door.SetActive(false);
        var sound = t.AddComponent<FMODTrainSoundController>();
        // Arrive, leave and loop each get their own emitter on the train object.
        Set(sound, ("_arriveEmitter", t.AddComponent<StudioEventEmitter>()), ("_leaveEmitter", t.AddComponent<StudioEventEmitter>()), ("_loopEmitter", t.AddComponent<StudioEventEmitter>()));
        train = Set(t.AddComponent<Train>(), ("stopParticle", t.AddComponent<ParticleSystem>()), ("movingParticle", new GameObject("Smoke").AddComponent<ParticleSystem>()),
            ("interactable", door.AddComponent<Interactable>()), ("spriteRenderer", t.AddComponent<SpriteRenderer>()), ("_soundController", sound));
        var stageObject = new GameObject("StageController");
        stageObject.SetActive(false);
        // The spawn transform is a bare object, since the player is never spawned in these tests.
        stage = Set(stageObject.AddComponent<StageController>(), ("runSave", RunSave), ("train", train), ("playerSpawn", new GameObject("Spawn").transform));
        stage.difficultyStats = new DifficultyStats(RunSave);
        // Assigned by hand because the controller never runs its Awake while inactive.
        AbstractStageController.Instance = stage;

        // Builds a drop prefab with a Rigidbody2D body. Spawned copies end up as children of the
        // drop manager, which is what Drops<T> counts.
        GameObject Drop<T>() where T : AbstractDrop
        {
            var go = new GameObject(typeof(T).Name);
            go.AddComponent<Rigidbody2D>();
            go.AddComponent<T>();
            EngineHost.MakePrefab(go);
            return go;
        }
        Add<DropManager>(("money", Drop<CoinDropItem>()), ("health", Drop<HealthDropItem>()), ("itemPrefab", Drop<ItemDropItem>()));
        Add<StageProgress>();
        Add<Timer>(("textElement", new GameObject("Time").AddComponent<TextMeshProUGUI>()));
        var text = new GameObject("DmgText");
        // Damage numbers last 0.5 s. The same prefab serves as both the normal and the critical
        // text.
        Set(text.AddComponent<DmgTextDrop>(), ("tm_text", text.AddComponent<TextMeshProUGUI>()), ("duration", 0.5f), ("endScale", Vector3.one));
        EngineHost.MakePrefab(text);
        Add<DmgTextHandler>(("textDropPrefab", text), ("textCritDropPrefab", text));
        var cam = new GameObject("VCam");
        // The breakable-tiles test reads this noise component's m_AmplitudeGain to check camera
        // shake after a hit.
        cam.AddComponent<CinemachineBasicMultiChannelPerlin>();
        var stick = new GameObject("Stick");
        stick.AddComponent<Animator>();
        var splatter = new GameObject("Splatter");
        splatter.AddComponent<ParticleSystem>();
        // A single particle system stands in for all three particle fields of the effector.
        Add<Effector>(("vcam", cam.AddComponent<CinemachineVirtualCamera>()), ("stickEffect", stick), ("particleSplatterSpawner", splatter.AddComponent<ParticleSplatterSpawner>()),
            ("miniParticleSplatterSpawner", splatter.GetComponent<ParticleSystem>()), ("deathWallSplat", splatter.GetComponent<ParticleSystem>()), ("deathParticles", splatter.GetComponent<ParticleSystem>()));
        // One frame so the components added above get their startup before a test adds its own
        // challenge objects.
        EngineHost.Frame();
    }

    /// <summary>A ball as its prefab is put together (damage on enemy contact), kicked from at.</summary>
    Ball Kick(Vector2 at, Vector2 velocity, int damage = 0)
    {
        // Tagged "Ball" the way the ball prefab is.
        var go = new GameObject("Ball") { tag = "Ball" };
        go.transform.position = at;
        // No gravity, so the ball travels in a straight line along the kick velocity.
        go.AddComponent<Rigidbody2D>().gravityScale = 0;
        go.AddComponent<CircleCollider2D>().radius = 0.25f;
        var ball = Set(go.AddComponent<Ball>(), ("_soundController", go.AddComponent<FMODBallSoundController>()), ("ballAnimator", go.AddComponent<Animator>()),
            ("particleTrace", go.AddComponent<ParticleSystem>()));
        // Basic-ball stats, added to the run save from the initial database. Per EnemyTest's ball
        // summary, b_basic hits for 2.
        ball.Stats = new BallStats(RunSave, DataBoxTools.AddBallFromInitial(Initial, RunSave, "b_basic"));
        if (damage > 0) ball.Stats.Dmg = damage; // an upgraded ball
        Set(go.AddComponent<NormalBallDmg>(), ("ball", ball));
        // A child trigger of radius 0.3, slightly wider than the 0.25 body, that reports
        // "Enemy"-tagged colliders to the ball.
        var sensor = new GameObject("EnemySensor");
        sensor.transform.SetParent(go.transform);
        sensor.transform.localPosition = Vector3.zero;
        var col = sensor.AddComponent<CircleCollider2D>();
        col.isTrigger = true;
        col.radius = 0.3f;
        var enter = new TriggerEvent2D();
        var exit = new TriggerEvent2D();
        // Persistent listeners so the forwarder's enter and exit events call the ball's
        // enemy-trigger handlers, as wiring saved in a prefab would.
        UnityEventTools.AddPersistentListener(enter, ball.EnterEnemyTrigger);
        UnityEventTools.AddPersistentListener(exit, ball.ExitEnemyTrigger);
        Set(sensor.AddComponent<LANRIRIA_CollisionForward2D>(), ("Tags", new[] { "Enemy" }), ("EnterTriggerEvent", enter), ("ExitTriggerEvent", exit),
            ("StayTriggerEvent", new TriggerEvent2D()), ("EnterCollisionEvent", new CollisionEvent2D()), ("ExitCollisionEvent", new CollisionEvent2D()));
        // One frame so the new components start before the kick.
        EngineHost.Frame();
        ball.Kick(velocity);
        // At a speed of 20 the ball covers 10 units in this half second. A kick from 3 units away
        // reaches its target after about 0.15 s.
        EngineHost.Run(0.5f);
        return ball;
    }

    /// <summary>A target of one unit, tagged as an enemy so balls hit it.</summary>
    static T Target<T>(Vector2 at) where T : Health
    {
        // A trigger collider, so the ball's enemy sensor picks the target up instead of bouncing
        // off it.
        var go = new GameObject(typeof(T).Name) { tag = "Enemy" };
        go.transform.position = at;
        go.AddComponent<CircleCollider2D>().isTrigger = true;
        go.AddComponent<SpriteRenderer>();
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Wraps one call in a UnityEvent as its single persistent listener, for event fields that are
    /// filled by name.
    /// </summary>
    static UnityEvent Calls(UnityAction call)
    {
        var e = new UnityEvent();
        UnityEventTools.AddPersistentListener(e, call);
        return e;
    }

    /// <summary>
    /// Counts T components anywhere under the drop manager, including spawned drops.
    /// </summary>
    int Drops<T>() where T : AbstractDrop => DropManager.Instance.GetComponentsInChildren<T>().Length;
    /// <summary>
    /// False when the flag is missing from the run save, so a stage that never finished reads as
    /// not cleared.
    /// </summary>
    bool Cleared => RunSave.TryGetData(DataTable_KEYS.Game.TableName, DataTable_KEYS.Game.GameRunState.EntryName, DataTable_KEYS.Game.GameRunState._StageFinished, out BoolType b) && b.Value;

    TimeUpClearStage Clock(GameObject on, UnityAction timeUp)
    {
        // A 5 second countdown whose time-up event calls timeUp. Tests run 5 s of game time to
        // reach it.
        return Set(on.AddComponent<TimeUpClearStage>(), ("timer", 5), ("TimeUpEvent", Calls(timeUp)));
    }

    /// <summary>
    /// Two kills meet targetsToKill and finish the stage early. One kill leaves it to the clock.
    /// </summary>
    [Theory]
    [InlineData(2, false)]
    [InlineData(1, true)]
    public void TargetShooting_KillsInTimeFinishAndClear_TimeUpClearsWithoutTheItems(int kills, bool timeUp)
    {
        Stage();
        // Three spots at x = 6, heights 1, 3 and 5, where the target can be placed.
        var spots = new[] { 1f, 3f, 5f }.Select(y => new GameObject("Spot") { transform = { position = new Vector3(6, y, 0) } }.transform).ToArray();
        var target = Target<TargetHealth>(new Vector2(6, 3));
        var aiming = new GameObject("Aiming").AddComponent<AimingLevelManagerScript>();
        int successes = 0;
        aiming.OnSuccess += () => successes++;
        // With 2 HP, one 2-damage basic ball kills the target. respawn makes it come back on
        // another spot.
        Set(target, ("maxHP", 2), ("respawn", true), ("managerScript", aiming), ("spriteRenderer", target.GetComponent<SpriteRenderer>()));
        Set(aiming, ("targetsToKill", 2), ("targetHealth", target), ("randomPositions", spots), ("finishedTask", new UnityEvent()),
            ("timeUpClearStage", Clock(aiming.gameObject, aiming.TimeUp)));
        EngineHost.Frame();
        // After the first frame the target sits on one of the spots.
        Assert.Contains(spots, s => s.position == target.transform.position);
        stage.PlayerSpawnedCallback(); // the player is out of the train: the countdown runs
        var firstSpot = target.transform.position;
        // Each kick starts 3 units left of wherever the target is now, because it moves after
        // every kill.
        for (int i = 0; i < kills; i++) Kick((Vector2)aiming.targetHealth.transform.position - new Vector2(3, 0), new Vector2(20, 0));
        Assert.Equal(kills, StageProgress.Instance.CurrentlyKilled);
        // With two kills the stage clears at once. With one kill it is not cleared yet.
        Assert.Equal(!timeUp, Cleared);
        // Runs past the 5 second clock in both cases.
        EngineHost.Run(5f);
        Assert.True(Cleared);
        // The success event fires only when the kill count is met in time.
        Assert.Equal(timeUp ? 0 : 1, successes);
        // One coin per kill and one health drop either way. The two items drop only when the stage
        // finished in time.
        Assert.Equal((kills, 1, timeUp ? 0 : 2), (Drops<CoinDropItem>(), Drops<HealthDropItem>(), Drops<ItemDropItem>()));
        Assert.True(EngineHost.GetField<Interactable>(train, "interactable").Activated); // the train is back to board
        if (!timeUp) return;
        Assert.NotEqual(firstSpot, aiming.targetHealth.transform.position); // respawned elsewhere
        // After time runs out the target's collider stays off, so balls no longer hit it.
        Assert.False(aiming.targetHealth.GetComponent<Collider2D>().enabled);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)] // a map of tiles only counts one fewer: it finishes with one tile left, whose break drops nothing more
    public void BreakableTiles_BallHitsDamageAndBreakTheirCells_AllBrokenClearsTheStage(bool rewardInMap)
    {
        Stage();
        var map = new GameObject("Tiles").AddComponent<Tilemap>();
        var rewardSpot = new GameObject("Reward").transform;
        if (rewardInMap) rewardSpot.SetParent(map.transform);
        var shares = new System.Collections.Generic.List<float>();
        // Three tiles in cells x = 2, 3, 4 at row 3, centered at 2.5, 3.5, 4.5 on y = 3.5, each a
        // child of the map.
        var tiles = Enumerable.Range(2, 3).Select(x =>
        {
            var go = new GameObject("Tile");
            go.transform.SetParent(map.transform);
            go.transform.position = new Vector3(x + 0.5f, 3.5f, 0);
            go.AddComponent<BoxCollider2D>();
            var tile = go.AddComponent<BreakableTile>();
            var hurt = new UnityEvent<float>();
            // Records every HP fraction the tile reports, so the test can check how much damage
            // each hit did.
            UnityEventTools.AddPersistentListener(hurt, shares.Add);
            // 4 HP each. A tile is its own parallel tile here.
            Set(tile, ("maxHP", 4), ("speedMultiplier", 1f), ("hpPercentChange", hurt), ("parallelTile", tile));
            var cell = new Vector3Int(x, 3, 0);
            map.SetTile(cell, ScriptableObject.CreateInstance<RuleTile>());
            map.instantiatedObjects[cell] = go; // the GameObject the tile put in its cell
            return tile;
        }).ToArray();
        var manager = map.gameObject.AddComponent<BreakableTileManager>();
        Set(manager, ("RewardPos", rewardSpot), ("finishedTask", new UnityEvent()), ("timeUpClearStage", Clock(new GameObject("Clock"), manager.TimeUp)));
        EngineHost.Frame();
        Assert.Equal(rewardInMap ? 3 : 2, StageProgress.Instance.TotalEnemyLimit);

        // From x = 0 along y = 3.5, moving right, the ball passes through all three tiles and hits
        // each once for 2.
        Kick(new Vector2(0, 3.5f), new Vector2(20, 0));
        Assert.Equal(new[] { 0.5f, 0.5f, 0.5f }, shares); // 2 damage of 4 HP each
        // Each tile is at 2 of 4 HP, so none has broken.
        Assert.All(tiles, t => Assert.True(t.IsAlive));
        Assert.False(Cleared);
        tiles[0].DecreaseHealth(1); // damage from elsewhere plays the hit effects too
        // Tile 0 drops from 2 to 1 of 4 HP, reported as 0.25.
        Assert.Equal(0.25f, shares.Last());
        Assert.Equal(6f, Object.FindObjectOfType<CinemachineBasicMultiChannelPerlin>().m_AmplitudeGain);

        // Back from x = 7, moving left. Another 2 damage breaks tile 0 (1 HP left) and the other
        // two (2 HP left).
        Kick(new Vector2(7, 3.5f), new Vector2(-20, 0));
        // Destroyed Unity objects compare equal to null.
        Assert.All(tiles, t => Assert.True(t == null));
        // Breaking a tile also clears its cell from the tilemap.
        Assert.Empty(map.tiles);
        Assert.Equal(3, StageProgress.Instance.CurrentlyKilled);
        Assert.True(Cleared);
        // One coin, one health drop and two items for finishing.
        Assert.Equal((1, 1, 2), (Drops<CoinDropItem>(), Drops<HealthDropItem>(), Drops<ItemDropItem>()));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void SpeedRun_OnlyAFastBallHurtsTheSpeedTarget_FinishingRewardsOnlyInTime(bool timeUp)
    {
        Stage();
        var run = new GameObject("SpeedRun").AddComponent<SpeedRunManager>();
        // The point at x = 30 where the train moves to and where the reward drops.
        var trainStop = new GameObject("TrainStop") { transform = { position = new Vector3(30, 0, 0) } }.transform;
        Set(run, ("finishedTask", new UnityEvent()), ("trainNewPos", trainStop), ("dropPos", trainStop), ("timeUpClearStage", Clock(run.gameObject, run.TimeUp)));
        var goal = Target<TargetHealthSpeed>(new Vector2(6, 2));
        // Takes damage only from contacts moving at 10 or more. Its 2 HP fall to a single basic
        // ball, and its death finishes the speed run.
        Set(goal, ("minSpeedToTakeDmg", 10f), ("layerMask", (LayerMask)~0), ("maxHP", 2), ("Death", Calls(run.FinishedTask)));
        var meter = new GameObject("SpeedMeter") { transform = { position = new Vector3(3, 2, 0) } };
        // A trigger at x = 3, between the kick start and the goal at x = 6, that measures passing
        // balls.
        meter.AddComponent<BoxCollider2D>().isTrigger = true;
        int fast = 0;
        // The meter's event counts each pass at the 10 threshold or above.
        Set(meter.AddComponent<BallSpeedMeter>(), ("speedThreshold", 10f), ("speedmeterEvent", Calls(() => fast++)),
            ("speedFiller", meter.AddComponent<SpriteRenderer>()), ("threshArrow", new GameObject("Arrow").transform));
        EngineHost.Frame();
        stage.PlayerSpawnedCallback();

        Kick(new Vector2(0, 2), new Vector2(8, 0)); // fast enough to hurt enemies, not this target
        Assert.True(goal.IsAlive);
        // A speed of 8 is under the meter's threshold of 10.
        Assert.Equal(0, fast);
        // In the time-up case the 5 s clock runs out before any fast ball.
        if (timeUp) EngineHost.Run(5f);
        Assert.Equal(timeUp, Cleared);
        // A speed of 20 passes both thresholds and the 2 damage kills the goal.
        Kick(new Vector2(0, 2), new Vector2(20, 0));
        Assert.True(goal == null);
        Assert.True(fast > 0);
        Assert.True(Cleared);
        // The reward of 5 coins, 1 health drop and 2 items comes only when the goal falls before
        // the clock.
        Assert.Equal(timeUp ? (0, 0, 0) : (5, 1, 2), (Drops<CoinDropItem>(), Drops<HealthDropItem>(), Drops<ItemDropItem>()));
        EngineHost.Run(2f);
        // After 2 s the train has moved to the stop at x = 30, checked to 3 decimal places.
        Assert.Equal(30f, train.transform.position.x, 3);
    }

    [Fact]
    public void Pinata_DropsCoinsByTheDamage_ItemsOnDeath_ThenClearsTheStage()
    {
        Stage();
        var pinata = Target<PinataHealth>(new Vector2(4, 3));
        int deaths = 0;
        pinata.OnDeath += () => deaths++;
        // 60 HP, hit here for 25 per kick.
        Set(pinata, ("maxHP", 60), ("hitParticle", pinata.gameObject.AddComponent<ParticleSystem>()));
        EngineHost.Frame();
        void Hit() => Kick(new Vector2(1, 3), new Vector2(20, 0), damage: 25);
        Hit(); // ignored in its first 3 seconds
        EngineHost.Run(3f);
        Hit();
        Assert.Equal(2, Drops<CoinDropItem>()); // a tenth of 25
        // The second counted hit adds another 2 coins, for 4 in total.
        Hit();
        Assert.Equal((4, 0), (Drops<CoinDropItem>(), Drops<ItemDropItem>()));
        Assert.False(Cleared);
        // The third counted hit brings the damage to 75 of 60 HP. The coins rise to 9 and two
        // items drop on death.
        Hit();
        Assert.Equal((9, 2), (Drops<CoinDropItem>(), Drops<ItemDropItem>()));
        Assert.Equal(1, deaths);
        Assert.True(pinata == null);
        Assert.True(Cleared);
    }

    [Fact]
    public void TrainingRoom_ToggleStartsMovingTargets_KillsAddTheirScore_StoppingReportsIt()
    {
        Stage();
        // The target prefab: an "Enemy"-tagged trigger with a canvas child showing its points.
        var prefab = new GameObject("TrainingTarget") { tag = "Enemy" };
        prefab.AddComponent<CircleCollider2D>().isTrigger = true;
        var canvas = new GameObject("Canvas");
        canvas.AddComponent<Canvas>();
        canvas.transform.SetParent(prefab.transform);
        var points = new GameObject("Points");
        points.transform.SetParent(canvas.transform);
        // isDisableOnDeath deactivates a killed target instead of destroying it, which lets the
        // pool reuse it.
        Set(prefab.AddComponent<TrainingTargetHealth>(), ("isDisableOnDeath", true), ("pointText", points.AddComponent<TextMeshProUGUI>()), ("spriteRenderer", prefab.AddComponent<SpriteRenderer>()));
        EngineHost.MakePrefab(prefab);
        // Creates one of the manager's non-public nested serializable types by name and sets its
        // fields by reflection.
        object Serialized(string type, params (string field, object value)[] fields)
        {
            var o = System.Activator.CreateInstance(typeof(TrainingTargetManager).GetNestedType(type, System.Reflection.BindingFlags.NonPublic));
            foreach (var (f, v) in fields) EngineHost.SetField(o, f, v);
            return o;
        }
        // A path between two points at x = 5, from y up to y + 0.2, taking 5 s per step.
        object Path(float y) => Serialized("OrientationPair", ("stepDuration", 5f),
            ("orientationPoints", new[] { new Vector3(5, y, 0), new Vector3(5, y + 0.2f, 0) }.Select(p => new GameObject("Point") { transform = { position = p } }.transform).ToArray()));
        var scoreText = new GameObject("Score").AddComponent<TextMeshProUGUI>();
        var door = new GameObject("ExitDoor");
        var lamp = new GameObject("Lamp").AddComponent<UnityEngine.Rendering.Universal.Light2D>();
        var pool = new GameObject("Pool").transform;
        // At most two targets at once, 2 HP each so one basic ball kills them, worth 250 points
        // each.
        var manager = Add<TrainingTargetManager>(("maxTargetsAtOnce", 2), ("targetHealth", 2), ("targetPrefab", prefab), ("targetPool", pool),
            ("orientationPairs", new[] { Path(2), Path(6) }), ("targetScaleScores", new[] { Serialized("TargetScaleScore", ("scale", Vector2.one), ("scoreValue", 250)) }),
            ("scoreUI", Set(scoreText.gameObject.AddComponent<ScoreTextCounter>(), ("scoreText", scoreText))), ("exitDoorInteractable", door),
            ("lampLight", lamp), ("readyColor", Color.green), ("trainingColor", Color.red));
        int? stopped = null;
        manager.OnTrainingStopped += score => stopped = score;
        EngineHost.Frame();
        // The score stays hidden until training starts.
        Assert.False(scoreText.gameObject.activeSelf);

        manager.ToggleTraining();
        EngineHost.Run(1f);
        var targets = pool.GetComponentsInChildren<TrainingTargetHealth>();
        Assert.Equal(2, targets.Length);
        // The paths start at y = 2 and y = 6, and y % 4 maps both to about 2. After 1 s of a 5 s
        // step each target has moved about 0.04 up, past 2.01.
        Assert.All(targets, t => Assert.True(t.transform.position.y % 4 > 2.01f)); // on their way along their paths
        Assert.Equal((Color.red, false, true, "0"), (lamp.color, door.activeSelf, scoreText.gameObject.activeSelf, scoreText.text));

        // The target on the y = 2 path.
        var low = targets.First(t => t.transform.position.y < 4);
        Kick(new Vector2(2, low.transform.position.y), new Vector2(20, 0));
        Assert.False(low.gameObject.activeSelf);
        Assert.Equal("250", scoreText.text);
        Set(manager, ("targetScaleScores", new[] { Serialized("TargetScaleScore", ("scale", Vector2.one), ("scoreValue", 400)) })); // the next size drawn
        EngineHost.Run(1f);
        Assert.True(low.gameObject.activeSelf); // back from the pool
        Assert.Equal("400", EngineHost.GetField<TMP_Text>(low, "pointText").text); // showing its new points

        // Toggling again stops training and reports the score collected so far.
        manager.ToggleTraining();
        Assert.Equal(250, stopped);
        Assert.All(targets, t => Assert.False(t.gameObject.activeSelf));
        Assert.Equal((Color.green, true), (lamp.color, door.activeSelf));
    }
}
