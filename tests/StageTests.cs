/*
 * Sets up stage scenes in code and plays them through in tests. StageTest prepares a new run save
 * from the saved schema, registers a prefab for each entry the initial tables name, and supplies
 * the HUD, devices, interaction zones and the train. StageTests registers a "GeneralLevel" scene
 * factory that holds these, loads it, and steps engine time to check spawning, drops, clearing,
 * leaving and death against the run and game saves. NewRun must come before the scene loads, and
 * `stage`, `train` and `drops` are only set once the scene factory has run.
 */
using System;
using System.IO;
using System.Linq;
using Databox;
using FMODUnity;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// What the stage scenes share, built in code as the scenes hold it: a new run's save, the prefabs its tables name,
/// the HUD and devices, and the train.
/// </summary>
public abstract class StageTest : GameTest
{
    /// <summary>
    /// Clears what RuntimeManager recorded, so asserts on global parameters see only values set in
    /// this test.
    /// </summary>
    protected StageTest() => RuntimeManager.ResetRecord();

    /// <summary>The run save as WorldGeneration.SetupDataBase leaves it; the prefabs its tables name are registered.</summary>
    protected void NewRun(string nextStage = "", int clearedBiotopes = 0, int money = 0)
    {
        BootSaves();
        RunSave.LoadDatabase();
        DefaultTables.LoadDatabase();
        var schema = ScriptableObject.CreateInstance<DataboxSchemes>();
        // The schema file is read from the Data folder beside the test binaries; each of its
        // scheme types then becomes an entry in table "Game" whose value type is created from the
        // type's name.
        Newtonsoft.Json.JsonConvert.PopulateObject(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "runSaveSchema.json")), schema);
        foreach (var scheme in schema.schemes)
            foreach (var type in scheme.schemeTypes)
                RunSave.AddData("Game", scheme.schemeName, type.name, (DataboxType)Activator.CreateInstance(DataBoxTools.GetTypeFromString(type.type)));
        // The character StrikerSteve and the default difficulty are copied from their source
        // tables into the run's Game table.
        Initial.RegisterToDatabase(RunSave, "Characters", "StrikerSteve", "Game", "Character");
        DefaultTables.RegisterToDatabase(RunSave, "Difficulty", StaticSettings.DIFFICULTY_ID, "Game", "Difficulty");
        var chips = RunSave.GetData<StringListType>("Game", "Character", "Chips").Value;
        // Each chip name in the character's list is replaced by the id AddChipFromInitial returns
        // after copying that entry into the run; balls go the same way below.
        for (int i = 0; i < chips.Count; i++) chips[i] = DataBoxTools.AddChipFromInitial(Initial, RunSave, chips[i]);
        var balls = RunSave.GetData<StringListType>("Game", "Character", "Balls").Value;
        for (int i = 0; i < balls.Count; i++) balls[i] = DataBoxTools.AddBallFromInitial(Initial, RunSave, balls[i]);
        RunSave.GetData<ResourceType>("Game", "GameRunState", "NextStage").resourcePath = nextStage;
        RunSave.GetData<IntListType>("Game", "GameRunState", "ClearedBiotopes").Value = Enumerable.Range(0, clearedBiotopes).ToList();
        RunSave.GetData<IntType>("Game", "Inventory", "Money").Value = money;
        RunSave.GetData<BoolType>("Game", "GameRunState", "Ongoing").Value = true;
        // Saving here lets copies read back from disk with Saved see the starting run.
        RunSave.SaveDatabase();

        // Every entry of these four tables gets a prefab built in code and registered under its
        // Prefab path; chips and ball chips share ChipPrefab.
        foreach (var (table, make) in new (string, Func<string, GameObject>)[] { ("Characters", Character), ("Chips", ChipPrefab), ("BallChips", ChipPrefab), ("Balls", BallPrefab) })
            foreach (var entry in Initial.GetEntriesFromTable(table))
                EngineHost.RegisterResource(Initial.GetData<ResourceType>(table, entry.Key, "Prefab").resourcePath, Prefab(make(entry.Key)));
    }

    /// <summary>The prefab of each chip the tables ship, with the script its entry stands for.</summary>
    GameObject ChipPrefab(string name)
    {
        var go = new GameObject(name);
        // The switch is kept only for its side effect; a chip name with no case throws, so any
        // chip the tables add needs a case here.
        _ = name switch
        {
            "c_shield" => (Component)Set(go.AddComponent<ShieldChip>(), ("spriteObject", Child(go, "Shield")), ("_shieldSound", go.AddComponent<StudioEventEmitter>())),
            "c_bonuslife" => Set(go.AddComponent<BonusLifeChip>(), ("runSave", RunSave)),
            "bc_combo" => Set(go.AddComponent<ComboDamage>(), ("particleSystem", Child(go, "Particles").AddComponent<ParticleSystem>())),
            "bc_charge" => Set(go.AddComponent<ChargeEffect>(), ("particleSystem", Child(go, "Particles").AddComponent<ParticleSystem>())),
            _ => throw new ArgumentException("No script stands for " + name)
        };
        return go;
    }

    protected static GameObject Prefab(GameObject go)
    {
        EngineHost.MakePrefab(go);
        return go;
    }

    protected static GameObject Child(GameObject parent, string name, Vector3 at = default)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        go.transform.localPosition = at;
        return go;
    }

    /// <summary>A character prefab: body, input, health and chip container; no movement states are needed here.</summary>
    static GameObject Character(string name)
    {
        var root = new GameObject(name) { tag = "Player" };
        root.AddComponent<Rigidbody2D>().gravityScale = 0;
        root.AddComponent<CapsuleCollider2D>().size = new Vector2(0.75f, 2);
        Set(root.AddComponent<PlayerAnimationHandler>(), ("PlayerAnimator", root.AddComponent<Animator>()), ("Renderer", root.AddComponent<SpriteRenderer>()));
        var input = root.AddComponent<PlayerInput>();
        var sound = root.AddComponent<FMODPlayerSoundController>();
        // An empty state array, since no movement states are needed.
        Set(root.AddComponent<PlayerBehaviour>(), ("Input", input), ("ControlSettings", ScriptableObject.CreateInstance<PlayerControlSettings>()),
            ("m_States", new ScriptableObject[0]), ("chipContainer", Child(root, "Chips").transform), ("_soundController", sound),
            ("_checkGroundSurfaceType", Set(root.AddComponent<FMODCheckGroundSurfaceType>(), ("_soundController", sound))));
        Set(root.AddComponent<PlayerHealth>(), ("shader", root.GetComponent<SpriteRenderer>()), ("ps", Child(root, "DeathFx").AddComponent<ParticleSystem>()),
            ("_heartbeatEmitter", root.AddComponent<StudioEventEmitter>()));
        return root;
    }

    static GameObject BallPrefab(string name)
    {
        var ball = new GameObject(name) { tag = "Ball" };
        ball.AddComponent<Rigidbody2D>().gravityScale = 0;
        ball.AddComponent<CircleCollider2D>().radius = 0.25f;
        var sound = Set(ball.AddComponent<FMODBallSoundController>(), ("_bounceSound", ball.AddComponent<StudioEventEmitter>()),
            ("_hitSound", ball.AddComponent<StudioEventEmitter>()), ("_damageModeLoopSound", ball.AddComponent<StudioEventEmitter>()));
        Set(ball.AddComponent<Ball>(), ("ballChipContainer", Child(ball, "Chips").transform), ("_soundController", sound),
            ("ballAnimator", ball.AddComponent<Animator>()), ("particleTrace", ball.AddComponent<ParticleSystem>()));
        return ball;
    }

    /// <summary>What every stage scene holds besides its controller: fade, devices and the health HUD.</summary>
    protected static void AddSceneBasics()
    {
        var fade = Add<BlackScreenFade>();
        Set(fade, ("canvasGroup", fade.gameObject.AddComponent<CanvasGroup>()));
        var devices = new GameObject("Devices");
        Set(devices.AddComponent<DeviceManager>(), ("playerInput", devices.AddComponent<UnityEngine.InputSystem.PlayerInput>()));
        var heart = new GameObject("Heart");
        Set(heart.AddComponent<HeartContainer>(), ("Fill", Child(heart, "Fill")), ("Slot", heart.AddComponent<RectTransform>()));
        // The heart object becomes the prefab the HUD copies for each heart; the field name
        // "heardContainer" is used as it stands.
        Add<HealthPointsHUD>(("heardContainer", Prefab(heart).GetComponent<HeartContainer>()));
    }

    /// <summary>An interaction zone with its prompt; `trigger` is what interacting does.</summary>
    protected static Interactable Zone(GameObject at, UnityAction trigger, float size = 2)
    {
        var zone = at.AddComponent<BoxCollider2D>();
        zone.isTrigger = true;
        zone.size = new Vector2(size, size);
        var prompt = Child(at, "Prompt");
        prompt.SetActive(false);
        // Each of the five events is created so none is left unset; only "Trigger" gets a
        // listener.
        var events = new[] { "On", "Off", "Trigger", "EnterZone", "LeaveZone" }.Select(n => (n, (object)new UnityEvent())).ToArray();
        var interactable = Set(at.AddComponent<Interactable>(), events.Append(("spriteRenderer", prompt.AddComponent<SpriteRenderer>())).ToArray());
        // The listener is added as persistent, so interacting with the zone calls `trigger`.
        UnityEventTools.AddPersistentListener(EngineHost.GetField<UnityEvent>(interactable, "Trigger"), trigger);
        return interactable;
    }

    /// <summary>The train with its door, whose interaction makes the train leave.</summary>
    protected static Train AddTrain()
    {
        var trainObject = new GameObject("Train");
        var sound = Set(trainObject.AddComponent<FMODTrainSoundController>(), ("_arriveEmitter", trainObject.AddComponent<StudioEventEmitter>()),
            ("_leaveEmitter", trainObject.AddComponent<StudioEventEmitter>()), ("_loopEmitter", trainObject.AddComponent<StudioEventEmitter>()));
        var train = Set(trainObject.AddComponent<Train>(), ("stopParticle", Child(trainObject, "Stop").AddComponent<ParticleSystem>()),
            ("movingParticle", Child(trainObject, "Smoke").AddComponent<ParticleSystem>()), ("spriteRenderer", trainObject.AddComponent<SpriteRenderer>()), ("_soundController", sound));
        // The door is a child zone whose interaction calls TrainLeave.
        return Set(train, ("interactable", Zone(Child(trainObject, "Door"), train.TrainLeave)));
    }

    protected static GameObject Player => AbstractStageController.Instance.playerInstance;

    protected static void MovePlayer(Vector3 to)
    {
        Player.transform.position = to;
        // Velocity is zeroed so the body stays where it was put; two frames then let its new
        // contacts be handled before the caller asserts.
        Player.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        EngineHost.Frames(2);
    }

    protected static void PressInteract()
    {
        // Interact is pressed and released at once, as one tap.
        var keys = EngineHost.GetField<PlayerInputAsset>(Player.GetComponent<PlayerInput>(), "_playerInputAsset").Player;
        keys.Interact.Press();
        keys.Interact.Release();
    }

    /// <summary>The train has come: the player walks into its door, presses interact and rides out.</summary>
    protected static void BoardTrain(Train train)
    {
        // 2.1 seconds for the train to arrive, then the same again after boarding for it to ride
        // out.
        EngineHost.Run(2.1f);
        MovePlayer(train.transform.position);
        PressInteract();
        EngineHost.Run(2.1f);
    }

    protected DataboxObject Saved(DataboxObject db)
    {
        // A fresh object reads the file at the same save path, so it shows what was written to
        // disk rather than what is in memory.
        var copy = Db(db.savePath, true);
        copy.LoadDatabase();
        return copy;
    }
}

/// <summary>
/// The scene "GeneralLevel" built in code plays the stage stored in the run save.
/// </summary>
public class StageTests : StageTest
{
    /// <summary>
    /// The NextStage path the run is given; the stage prefab is registered here so the controller
    /// can load it.
    /// </summary>
    const string StagePath = "Prefabs/Stages/Test";
    StageController stage;
    Train train;
    DropManager drops;

    static GameObject Drop<T>(int value = 1) where T : AbstractDrop
    {
        var go = new GameObject(typeof(T).Name);
        go.AddComponent<Rigidbody2D>().gravityScale = 0;
        var col = go.AddComponent<CircleCollider2D>();
        col.isTrigger = true;
        col.radius = 0.3f;
        Set(go.AddComponent<T>(), ("value", value));
        return Prefab(go);
    }

    static GameObject Enemy(DropData loot = null)
    {
        var go = new GameObject("Enemy");
        // Every enemy starts with 100 maximum HP and no sprite renderers; without loot data it
        // gets an empty DropData.
        Set(go.AddComponent<MonsterHealth>(), ("maxHP", 100), ("dropData", loot ?? new DropData()), ("spriteRenderers", new SpriteRenderer[0]));
        return Prefab(go);
    }

    /// <summary>
    /// A stage is chosen on the map: "GeneralLevel" loads as it holds its objects and the train brings the player in;
    /// `stageContent` fills the stage prefab, `sceneContent` the scene.
    /// </summary>
    void PlayStage(Action<GameObject> stageContent = null, Action sceneContent = null, int clearedBiotopes = 0, int money = 0)
    {
        NewRun(StagePath, clearedBiotopes, money);
        var stagePrefab = new GameObject("Stage");
        // The spawn point lies at (3, 2, 0), where the first test expects the player.
        Set(stagePrefab.AddComponent<PlayerSpawnPoint>(), ("spawnPoint", Child(stagePrefab, "Spawn", new Vector3(3, 2, 0)).transform));
        stageContent?.Invoke(stagePrefab);
        EngineHost.RegisterResource(StagePath, Prefab(stagePrefab));
        // One prefab of each drop kind, handed to the DropManager below.
        var loot = (coin: Drop<CoinDropItem>(), heart: Drop<HealthDropItem>(), item: Drop<ItemDropItem>(), gum: Drop<GumCoinDropItem>());

        EngineHost.RegisterScene("GeneralLevel", () =>
        {
            AddSceneBasics();
            Add<StudioListener>().gameObject.AddComponent<PositionConstraint>();
            Add<StageProgress>(("progressBar", new GameObject("Bar").AddComponent<Image>()), ("progressText", new GameObject("Kills").AddComponent<TextMeshProUGUI>()));
            drops = Add<DropManager>(("money", loot.coin), ("health", loot.heart), ("itemPrefab", loot.item), ("gumCoin", loot.gum));
            train = AddTrain();
            // Scene content is added before the StageController, so its objects are already in the
            // scene when the controller is created.
            sceneContent?.Invoke();
            stage = Add<StageController>(("runSave", RunSave), ("initial", Initial), ("defaultTable", DefaultTables), ("gameSave", GameSave), ("train", train),
                ("coinsUI", new GameObject("Coins").AddComponent<TextMeshProUGUI>()));
        });
        SceneManager.LoadScene("GeneralLevel");
        // One frame loads the scene, then 2.1 seconds let the train bring the player in.
        EngineHost.Frame();
        EngineHost.Run(2.1f);
    }

    void BoardTrain() => BoardTrain(train);

    DataboxObject SavedRun() => Saved(RunSave);

    [Fact]
    public void StageLoadsTheStoredStageAndSpawnsTheRunsCharacter()
    {
        // One enemy is placed in the stage prefab so its HP scaling by enemy level can be checked.
        PlayStage(s => Child(s, "Enemy").AddComponent<MonsterHealth>().maxHP = 100, clearedBiotopes: 2, money: 7);

        var spawn = UnityEngine.Object.FindObjectOfType<PlayerSpawnPoint>().SpawnPoint;
        Assert.Equal(new Vector3(3, 2, 0), spawn.position);
        Assert.True(Player.activeSelf);
        Assert.Equal(3f, Player.transform.position.x, 3);
        var shield = Assert.Single(Player.GetComponentsInChildren<ShieldChip>());
        Assert.Equal(new[] { "cooldown" }, shield.StatNames);
        Assert.Equal(new[] { 5 }, shield.StatValues);
        var ball = Assert.Single(stage.GetBallInstances());
        Assert.True(ball.gameObject.activeSelf);
        var combo = ball.GetComponentInChildren<ComboDamage>();
        Assert.Equal(new[] { "damage" }, combo.StatNames);
        Assert.Equal(new[] { 1 }, combo.StatValues);
        // The ball's crit chance of 5 comes from the run as NewRun built it.
        Assert.Equal(5, ball.CritChance);
        Assert.Equal(2, stage.EnemyLevel);
        // HP grows by HpScaling percent per squared enemy level: 100 + 100/100 * 1 * 4.
        Assert.Equal(104, UnityEngine.Object.FindObjectOfType<MonsterHealth>().maxHP);
        Assert.Equal("7", EngineHost.GetField<TMP_Text>(stage, "coinsUI").text);
        // The audio listener's attenuation object is the spawn point's object.
        Assert.Same(spawn.gameObject, UnityEngine.Object.FindObjectOfType<StudioListener>().attenuationObject);
        // The train that brought the player drives off and is switched off.
        EngineHost.Run(2f);
        Assert.False(train.gameObject.activeSelf);
    }

    [Fact]
    public void ClearedStageBringsTheTrainAndLeavingSavesTheRun()
    {
        PlayStage(sceneContent: () => Add<MusicStarter>(), money: 4);
        // These drops lie on the ground when the player boards: the saved Money becomes 4 + 2 = 6
        // and NewItemsCount 1.
        drops.CoinDrop(new Vector3(-5, 0, 0), 2);
        drops.ItemDrop(new Vector3(8, 0, 0));

        stage.DelayedStageClear(); // the stage clears five seconds later
        // At 4.9 seconds the stage is not finished yet; 0.2 more passes the five seconds.
        EngineHost.Run(4.9f);
        Assert.False(RunSave.GetData<BoolType>("Game", "GameRunState", "Stage Finished").Value);
        EngineHost.Run(0.2f);
        Assert.True(RunSave.GetData<BoolType>("Game", "GameRunState", "Stage Finished").Value);
        Assert.True(train.gameObject.activeSelf);
        Assert.Equal(1f, RuntimeManager.GlobalParameters["Is_Stage_Clear"]);
        BoardTrain();

        Assert.Contains("BetweenStages", EngineHost.LoadedScenes);
        var saved = SavedRun();
        Assert.Equal(6, saved.GetData<IntType>("Game", "Inventory", "Money").Value);
        Assert.Equal(1, saved.GetData<IntType>("Game", "Inventory", "NewItemsCount").Value);
        // Leaving the stage saves NextStageCreated as false.
        Assert.False(saved.GetData<BoolType>("Game", "GameRunState", "NextStageCreated").Value);

        // The left stage's music no longer hears stage clears: a later shop is not marked as cleared.
        Add<MusicStarter>(("_stagetype", GameStates.Stagetype.Shop));
        EngineHost.Frame();
        AbstractStageController.OnStageCleared?.Invoke();
        Assert.Equal(0f, RuntimeManager.GlobalParameters["Is_Stage_Clear"]);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void DeathOrGivingUpEndsTheRunAndStartsANewOne(bool giveUp)
    {
        PlayStage(sceneContent: () => Add<RetryMenu>(("menu", new GameObject("Menu"))));
        // Either the retry menu is opened, or the shield is broken and a second hit of 5 ends the
        // run.
        if (giveUp) stage.ShowRetryMenu();
        else BreakShieldAndHit(5);

        // The run is saved as no longer ongoing right away.
        Assert.False(SavedRun().GetData<BoolType>("Game", "GameRunState", "Ongoing").Value);
        // GenerateWorld is not loaded at 3.9 seconds but is the active scene by 4.1.
        EngineHost.Run(3.9f);
        Assert.DoesNotContain("GenerateWorld", EngineHost.LoadedScenes);
        EngineHost.Run(0.2f);
        Assert.Equal("GenerateWorld", EngineHost.ActiveScene);
        Assert.True(StaticSettings.IS_NEW_GAME);
        Assert.False(StaticSettings.DO_PLAY_TUTORIAL);
    }

    [Fact]
    public void BossKillTakesTheTrainToANewBiotope()
    {
        PlayStage(s => Child(s, "Reward", new Vector3(-8, 0, 0)).AddComponent<BossRewardSpawn>(), money: 3);
        int gum = DataBoxTools.GetGumCoins(GameSave).Value;
        UnityEngine.Object.FindObjectOfType<BossRewardSpawn>().SpawnBossReward();
        // The boss reward puts four drops under the drop manager.
        Assert.Equal(4, drops.transform.childCount);
        // Set to true so the assert below shows that finishing the run leaves it false.
        StaticSettings.IS_NEW_GAME = true;
        stage.RunFinish();
        BoardTrain();

        // The gum coins left lying were gathered when the player boarded.
        Assert.Equal(gum + 3, DataBoxTools.GetGumCoins(Saved(GameSave)).Value);

        Assert.Equal("GenerateWorld", EngineHost.ActiveScene);
        Assert.False(StaticSettings.IS_NEW_GAME);
        // Money is carried over unchanged at 3.
        Assert.Equal(3, SavedRun().GetData<IntType>("Game", "Inventory", "Money").Value);
    }

    [Fact]
    public void SpawnManagerSpawnsItsWavesAndClearsTheStageWhenAllAreKilled()
    {
        var enemy = Enemy();
        PlayStage(s =>
        {
            // The spawner keeps at most two enemies alive, one second apart; the manager stops at
            // three in all.
            Set(Child(s, "Spawner").AddComponent<EnemySpawner>(), ("enemyPrefab", enemy), ("maxEnemiesAtOnce", 2), ("spawnTime", 1f));
            Set(s.AddComponent<EnemySpawnManager>(), ("enemyLimit", 3), ("spawnContainer", Child(s, "Enemies").transform));
        });
        var container = EngineHost.GetField<Transform>(UnityEngine.Object.FindObjectOfType<EnemySpawnManager>(), "spawnContainer");
        var progress = UnityEngine.Object.FindObjectOfType<StageProgress>();
        var kills = EngineHost.GetField<TMP_Text>(progress, "progressText");

        // The two first enemies were queued at Start and came one spawn time apart.
        Assert.Equal(2, container.childCount);
        Assert.Equal("0 / 3", kills.text);
        // Each pass kills one enemy and waits 1.1 seconds, longer than the spawn time, so a
        // replacement can come; only the third kill finishes the stage.
        for (int killed = 1; killed <= 3; killed++)
        {
            container.GetComponentsInChildren<MonsterHealth>().First().Die();
            EngineHost.Run(1.1f);
            Assert.Equal($"{killed} / 3", kills.text);
            Assert.Equal(killed < 3, !RunSave.GetData<BoolType>("Game", "GameRunState", "Stage Finished").Value);
        }
        Assert.Equal(0, container.childCount);
        // With all three killed the progress bar is full.
        Assert.Equal(1f, EngineHost.GetField<Image>(progress, "progressBar").fillAmount);
        Assert.True(train.gameObject.activeSelf);
    }

    [Theory]
    [InlineData("SporeFlower", 4f, false)]
    [InlineData("Science", 4f, true)]
    [InlineData("Slime", 6f, false)]
    [InlineData("SlimeCrawler", 6f, true)]
    [InlineData("Underground", 3.5f, false)]
    [InlineData("ScienceCeiling", 7f, true)]
    public void EachSpawnerKindDeliversItsEnemyAfterItsAnimation(string kind, float seconds, bool atSpawnPoint)
    {
        var enemy = Enemy();
        PlayStage(s =>
        {
            var go = Child(s, "Spawner", new Vector3(-4, 0, 0));
            var point = Child(s, "Point", new Vector3(6, 1, 0)).transform;
            // Each phase clip is half a second long.
            AnimationClip Clip() => Set(new AnimationClip(), ("length", 0.5f));
            EnemySpawner spawner = kind switch
            {
                "SporeFlower" => go.AddComponent<SporeFlowerSpawner>(),
                "Science" => Set(go.AddComponent<ScienceSpawner>(), ("spawnPoint", point)),
                "Slime" => Set(go.AddComponent<SlimeSpawner>(), ("slimeAnim", go.AddComponent<Animator>()), ("phase1", Clip()), ("phase2", Clip())),
                "SlimeCrawler" => Set(go.AddComponent<SlimeCrawlerSpawner>(), ("slimeAnim", go.AddComponent<Animator>()), ("phase1", Clip()), ("phase2", Clip()),
                    ("rotationReference", point), ("spawnpoint", point)),
                "Underground" => Set(go.AddComponent<UndergroundSpawner>(), ("peak", Clip()), ("spawn", Clip())),
                _ => Set(go.AddComponent<ScienceCeilingSpawner>(), ("spawnPoint", point), ("open", Clip()), ("close", Clip())),
            };
            go.AddComponent<Animator>();
            Set(spawner, ("enemyPrefab", enemy), ("maxEnemiesAtOnce", 1), ("spawnTime", 4f));
            Set(s.AddComponent<EnemySpawnManager>(), ("enemyLimit", 2), ("spawnContainer", Child(s, "Enemies").transform));
        });
        var container = EngineHost.GetField<Transform>(UnityEngine.Object.FindObjectOfType<EnemySpawnManager>(), "spawnContainer");

        // The stage started 2.1 s ago.
        EngineHost.Run(seconds - 2.2f);
        Assert.Equal(0, container.childCount);
        EngineHost.Run(0.2f);
        var spawned = Assert.Single(container.GetComponentsInChildren<MonsterHealth>());
        // Kinds with a spawn point put the enemy at (6, 1, 0); the others put it at the spawner's
        // own (-4, 0, 0).
        Assert.Equal(atSpawnPoint ? new Vector3(6, 1, 0) : new Vector3(-4, 0, 0), spawned.transform.position);
        spawned.Die();
        Assert.Equal("1 / 2", EngineHost.GetField<TMP_Text>(StageProgress.Instance, "progressText").text);
    }

    [Fact]
    public void CountdownFinishesWhenTimeIsUpButSharesItsIdWithTheTrainSpawn()
    {
        PlayStage(s =>
        {
            // A twelve-second countdown with its alarm at ten.
            Set(s.AddComponent<TimeUpClearStage>(), ("timer", 12), ("alarmTime", 10));
            s.AddComponent<TrainSpawn>();
        }, () => Add<Timer>(("textElement", new GameObject("Time", typeof(RectTransform)).AddComponent<TextMeshProUGUI>())));
        var time = EngineHost.GetField<TMP_Text>(Timer.Instance, "textElement");

        // The countdown started with the player's arrival; its first tick ran at once.
        Assert.Equal("0:11", time.text);
        EngineHost.Run(2f);
        // Two seconds later the countdown parameter reads 9.
        Assert.Equal(9f, RuntimeManager.GlobalParameters["UI_Countdown_Timer"]);
        EngineHost.Run(10f);
        Assert.Equal("0:00", time.text);
        Assert.Equal(1f, RuntimeManager.GlobalParameters["Is_Stage_Clear"]);
        Assert.Equal(11f, RuntimeManager.GlobalParameters["UI_Countdown_Timer"]);
        // The train spawn registered under the same "Countdown" id, so the stage is not clear yet.
        Assert.False(RunSave.GetData<BoolType>("Game", "GameRunState", "Stage Finished").Value);
        UnityEngine.Object.FindObjectOfType<TrainSpawn>().Spawn();
        Assert.True(RunSave.GetData<BoolType>("Game", "GameRunState", "Stage Finished").Value);
    }

    [Fact]
    public void TargetKillConditionFinishesOnItsLastKill()
    {
        // Count how often each event of the condition fires.
        int entered = 0, completed = 0;
        var onEnter = new UnityEvent();
        UnityEventTools.AddPersistentListener(onEnter, () => entered++);
        var onDone = new UnityEvent();
        UnityEventTools.AddPersistentListener(onDone, () => completed++);
        PlayStage(s =>
        {
            var room = Child(s, "Room", new Vector3(20, 0, 0));
            room.AddComponent<BoxCollider2D>().isTrigger = true;
            Set(room.AddComponent<TargetKillCondition>(), ("targetsToKill", 2), ("EnteredRoom", onEnter), ("ConditionCompleted", onDone));
        });
        var condition = UnityEngine.Object.FindObjectOfType<TargetKillCondition>();
        MovePlayer(new Vector3(20, 0, 0));
        // Walking into the room fires EnteredRoom once.
        Assert.Equal(1, entered);

        condition.Killed();
        Assert.Equal(0, completed);
        Assert.False(RunSave.GetData<BoolType>("Game", "GameRunState", "Stage Finished").Value);
        condition.Killed();
        Assert.Equal(1, completed);
        Assert.True(RunSave.GetData<BoolType>("Game", "GameRunState", "Stage Finished").Value);

        // Leaving the room and coming back does not fire EnteredRoom again.
        MovePlayer(Vector3.zero);
        MovePlayer(new Vector3(20, 0, 0));
        Assert.Equal(1, entered);
    }

    [Theory]
    [InlineData(1f, 0f, true, false, 1, 1, 0)]
    [InlineData(0f, 1f, false, false, 0, 0, 1)]
    [InlineData(1f, 1f, true, true, 0, 0, 0)]
    public void KilledEnemyDropsWhatItsDropDataSays(float heart, float item, bool coins, bool lootDisabled, int coinCount, int heartCount, int itemCount)
    {
        PlayStage();
        var enemy = UnityEngine.Object.Instantiate(Enemy(new DropData { HealthDropChance = heart, ItemDropChance = item, IsDropCoins = coins }));
        // One frame lets the new enemy start before it is hit.
        EngineHost.Frame();
        if (lootDisabled) enemy.GetComponent<MonsterHealth>().DisableLoot();
        enemy.GetComponent<MonsterHealth>().Die();

        Assert.Equal(coinCount, drops.GetComponentsInChildren<CoinDropItem>().Length);
        Assert.Equal(heartCount, drops.GetComponentsInChildren<HealthDropItem>().Length);
        Assert.Equal(itemCount, drops.GetComponentsInChildren<ItemDropItem>().Length);
    }

    [Fact]
    public void MissedItemDropsRaiseTheNextChanceUntilOneDrops()
    {
        PlayStage();
        // Five kills without an item chance (loot disabled) add 5 x 0.2, so a chance of 0.01 then always drops.
        for (int i = 0; i < 5; i++) drops.NormalEnemyDrop(Vector3.zero, 0, 0, false);
        drops.NormalEnemyDrop(Vector3.zero, 0, 0.01f, false);
        Assert.Single(drops.GetComponentsInChildren<ItemDropItem>());
        // The item drop resets the raised chance to 0.
        Assert.Equal(0f, EngineHost.GetField<float>(drops, "luckyFactor"));
    }

    /// <summary>The character's starting shield chip takes the first hit; the next one after the short invulnerability hurts.</summary>
    void BreakShieldAndHit(int damage)
    {
        var health = Player.GetComponent<PlayerHealth>();
        health.DecreaseHealth(damage);
        // The shield takes the first hit, so HP stays at 5; 0.6 seconds then pass the
        // invulnerability.
        Assert.Equal(5, health.CurrentHP.Value);
        EngineHost.Run(0.6f);
        health.DecreaseHealth(damage);
    }

    [Fact]
    public void TouchingPickupsPaysCoinsHealsAddsItemsAndGumCoins()
    {
        PlayStage(money: 1);
        var health = Player.GetComponent<PlayerHealth>();
        // HP falls from 5 to 2, and the heart later heals it to 3; the coins go from 1 to 3.
        BreakShieldAndHit(3);
        int gum = DataBoxTools.GetGumCoins(GameSave).Value;
        var at = new Vector3(30, 0, 0);
        drops.CoinDrop(at, 2);
        drops.HealthDrop(at);
        drops.ItemDrop(at);
        drops.GumCoinDrop(at, 3);

        MovePlayer(at);
        Assert.Empty(drops.GetComponentsInChildren<AbstractDrop>());
        Assert.Equal(3, stage.Coins);
        Assert.Equal("3", EngineHost.GetField<TMP_Text>(stage, "coinsUI").text);
        Assert.Equal(3, health.CurrentHP.Value);
        Assert.Equal(1, EngineHost.GetField<int>(stage, "newItemCount"));
        Assert.Equal(gum + 3, DataBoxTools.GetGumCoins(Saved(GameSave)).Value);
    }

    [Fact]
    public void CollectAllGathersEveryDropButHearts()
    {
        PlayStage();
        // The player is far from every drop, so nothing is picked up by touching.
        MovePlayer(new Vector3(0, 50, 0));
        drops.CoinDrop(new Vector3(-10, 0, 0), 1);
        drops.ItemDrop(new Vector3(10, 0, 0));
        drops.HealthDrop(new Vector3(10, 5, 0));

        drops.CollectAllItems(UnityEngine.Object.FindObjectOfType<PlayerSpawnPoint>().SpawnPoint);
        EngineHost.Run(0.7f);
        // After 0.7 seconds all three drops are still there; by 0.9 the coin and the item have
        // been gathered, and only the heart is left.
        Assert.Equal(3, drops.GetComponentsInChildren<AbstractDrop>().Length);
        EngineHost.Run(0.2f);
        Assert.IsType<HealthDropItem>(Assert.Single(drops.GetComponentsInChildren<AbstractDrop>()));
        Assert.Equal(1, stage.Coins);
        Assert.Equal(1, EngineHost.GetField<int>(stage, "newItemCount"));
    }

    [Fact]
    public void FinishScreenLeavesOnlyAfterTenSeconds()
    {
        var handler = Add<FinishSceneHandler>();
        // A call at 5 seconds loads nothing; after 11.5 seconds the same call loads MainScreen.
        EngineHost.Run(5f);
        handler.LoadScene("MainScreen");
        EngineHost.Frame();
        Assert.Empty(EngineHost.LoadedScenes);
        EngineHost.Run(6.5f);
        handler.LoadScene("MainScreen");
        EngineHost.Frame();
        Assert.Equal("MainScreen", EngineHost.ActiveScene);
    }
}

