/*
 * Builds the HomeBase and Tutorial scenes entirely in code on a fresh run save, then steps them
 * through the engine host to check the spawn capsule, the train call, the return to the menu,
 * interact zones, the character swap and the tutorial's control area. EnterHomeBase and
 * EnterTutorial each register a scene builder, load the scene and advance time so the components'
 * start code and timed openings have run. The builders fill the fields below, so a test may read
 * them only after its Enter call. The locks and allInside counters are raised by wired event
 * listeners and act as call counts.
 */
using System.Linq;
using AlvoLio.Tools;
using Databox;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The scenes "HomeBase" and "Tutorial" built in code, entered with a new run's save in memory.
/// </summary>
public class HomeAndTutorialTests : StageTest
{
    HomeStageController home;
    TutorialController tutorial;
    Train train;
    CharacterSwapCapsule swap;
    BallControlPlace controlArea;
    TutorialInput hint;
    /// <summary>
    /// Call counters fed by the swap capsule's Lock event and the control area's allInside event;
    /// xUnit makes a new instance per test, so each test starts them at zero.
    /// </summary>
    int locks, allInside;

    /// <summary>
    /// Wraps actions into one UnityEvent as persistent listeners, the kind a scene stores, invoked
    /// in the order given.
    /// </summary>
    static UnityEvent Calls(params UnityAction[] calls)
    {
        var e = new UnityEvent();
        foreach (var call in calls) UnityEventTools.AddPersistentListener(e, call);
        return e;
    }

    /// <summary>The capsule the player comes out of; `spawn` is what its opening does.</summary>
    static SpawnCapsule AddSpawnCapsule(UnityEvent spawn)
    {
        // The SpriteRenderer is added so the test can later see the open sprite put on it, and the
        // Steam child so it can see the steam switched on.
        var go = new GameObject("SpawnCapsule");
        go.AddComponent<SpriteRenderer>();
        return Set(go.AddComponent<SpawnCapsule>(), ("openSprite", new Sprite()), ("smokeParticles", go.AddComponent<ParticleSystem>()),
            ("SpawnSteam", Child(go, "Steam")), ("Spawn", spawn));
    }

    /// <summary>
    /// The defaults (first stage, first biotope, stage not finished) are the one combination the
    /// swap capsule theory expects to leave unlocked; money 9 is what the coins text must show.
    /// </summary>
    void EnterHomeBase(int stageX = 0, int biotope = 0, bool stageFinished = false)
    {
        NewRun(money: 9);
        // The run state is written before LoadScene so it is already in place when the scene's
        // components start; the lock theory depends on this.
        RunSave.GetData<IntType>("Game", "GameRunState", "CurrentStageX").Value = stageX;
        RunSave.GetData<IntType>("Game", "GameRunState", "Biotop").Value = biotope;
        RunSave.GetData<BoolType>("Game", "GameRunState", "Stage Finished").Value = stageFinished;
        EngineHost.RegisterScene("HomeBase", () =>
        {
            AddSceneBasics();
            train = AddTrain();
            // The train starts at x 100, away from the platform point at x 20.
            train.transform.position = new Vector3(100, 0, 0);
            var points = new GameObject("Points");
            home = Add<HomeStageController>(("runSave", RunSave), ("initial", Initial), ("gameSave", GameSave), ("train", train),
                ("coinsUI", new GameObject("Coins").AddComponent<TextMeshProUGUI>()), ("playerSpawnPoint", Child(points, "Spawn", new Vector3(0, 1, 0)).transform),
                ("playerSwapPoint", Child(points, "Swap", new Vector3(-6, 1, 0)).transform), ("ballsSpawnPoint", Child(points, "Balls", new Vector3(2, 3, 0)).transform),
                ("trainArrivePoint", Child(points, "Platform", new Vector3(20, 1, 0)).transform));
            // Opening the capsule first places the player at the spawn point, then switches the
            // balls on; the first test expects both after about three seconds.
            AddSpawnCapsule(Calls(home.HandlePlayer, () => home.SetBallActivations(true)));
            var call = Child(points, "TrainCall", new Vector3(10, 1, 0));
            // Pressing interact inside this zone at x 10 calls SendTrain; the train test walks the
            // player here.
            Zone(call, () => home.SendTrain(call));

            var capsule = Child(points, "SwapCapsule", new Vector3(-6, 1, 0));
            // Two state lights; the lock theory requires both to end up with one shared colour.
            var lights = new[] { Child(capsule, "Light").AddComponent<Light2D>(), Child(capsule, "Light2").AddComponent<Light2D>() };
            swap = capsule.AddComponent<CharacterSwapCapsule>();
            // The door zone opens the swap menu; it is kept so the Lock event can hide it.
            var door = Zone(Child(capsule, "Door"), swap.OpenSwapMenu);
            // After a swap the Spawn event replaces the player, deactivates the balls with it, and
            // then switches the balls back on, in that order.
            Set(swap, ("runSave", RunSave), ("smokeParticles", capsule.AddComponent<ParticleSystem>()), ("spawnSteam", Child(capsule, "Steam")),
                ("capsuleStateLight", lights[0]), ("capsuleStateLight2", lights[1]), ("availableColor", Color.green), ("disabledColor", Color.red),
                ("StartSpawn", new UnityEvent()), ("Spawn", Calls(home.SwapPlayer, () => home.ActivatePlayerAndSetBalls(false), () => home.SetBallActivations(true))),
                ("Lock", Calls(() => locks++, () => door.gameObject.SetActive(false))));
        });
        SceneManager.LoadScene("HomeBase");
        // One frame after loading lets the scene's components run their start code.
        EngineHost.Frame();
    }

    [Fact]
    public void PlayerComesOutOfTheSpawnCapsule()
    {
        EnterHomeBase();
        Assert.Equal("9", EngineHost.GetField<TMP_Text>(home, "coinsUI").text);
        // At 1.9 s there is still no player; by 3.1 s in total there is, so the capsule releases
        // the player between the two times.
        EngineHost.Run(1.9f);
        Assert.Null(home.playerInstance);

        EngineHost.Run(1.2f);
        Assert.True(Player.activeSelf);
        Assert.Equal(new Vector3(0, 1, 0), Player.transform.position);
        var ball = Assert.Single(home.GetBallInstances());
        Assert.True(ball.gameObject.activeSelf);
        // The ball must be strictly above the ball spawn point at y 3.
        Assert.True(ball.transform.position.y > 3);
        var capsule = Object.FindObjectOfType<SpawnCapsule>();
        Assert.NotNull(capsule.GetComponent<SpriteRenderer>().sprite);
        Assert.True(EngineHost.GetField<GameObject>(capsule, "SpawnSteam").activeSelf);
    }

    [Fact]
    public void CalledTrainTakesThePlayerToTheMap()
    {
        EnterHomeBase();
        bool left = false;
        home.LeaveStageCallback += () => left = true;
        // Waiting 3.1 s lets the capsule release the player before the walk to the call zone.
        EngineHost.Run(3.1f);
        MovePlayer(new Vector3(10, 1, 0));
        PressInteract();
        Assert.True(train.gameObject.activeSelf);

        BoardTrain(train);
        Assert.True(left);
        Assert.Equal("BetweenStages", EngineHost.ActiveScene);
    }

    [Fact]
    public void BackToMenuResumesTimeAndLoadsTheMainScreen()
    {
        EnterHomeBase();
        // Pausing first stops time; the menu return must put the time scale back to 1 before the
        // main screen loads.
        home.PauseGame();
        home.BackToMainMenu();
        EngineHost.Frame();
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal("MainScreen", EngineHost.ActiveScene);
    }

    [Fact]
    public void InteractableShowsItsPromptWhileThePlayerIsInsideAndToggles()
    {
        EnterHomeBase();
        EngineHost.Run(3.1f);
        int on = 0, off = 0, fired = 0;
        var locker = new GameObject("Locker");
        locker.transform.position = new Vector3(-20, 1, 0);
        var zone = Zone(locker, () => fired++);
        Set(zone, ("On", Calls(() => on++)), ("Off", Calls(() => off++)), ("pc_icon", new Sprite()), ("x_icon", new Sprite()));
        EngineHost.Frame();
        var prompt = EngineHost.GetField<SpriteRenderer>(zone, "spriteRenderer");
        // The scheme is switched after the zone has started, so the prompt sprite must follow the
        // change right away.
        EngineHost.GetField<UnityEngine.InputSystem.PlayerInput>(DeviceManager.instance, "playerInput").SwitchCurrentControlScheme("Xbox");
        Assert.Same(EngineHost.GetField<Sprite>(zone, "x_icon"), prompt.sprite);

        MovePlayer(new Vector3(-20, 1, 0));
        Assert.True(prompt.gameObject.activeSelf);
        PressInteract();
        PressInteract();
        // Two presses inside toggle On and then Off, and each press fires: on 1, off 1, fired 2.
        Assert.Equal((1, 1, 2), (on, off, fired));

        MovePlayer(new Vector3(-30, 1, 0));
        Assert.False(prompt.gameObject.activeSelf);
        // A press after leaving must not fire, and neither may a press inside a deactivated zone;
        // fired stays 2.
        PressInteract();
        zone.Activated = false;
        MovePlayer(new Vector3(-20, 1, 0));
        PressInteract();
        Assert.False(prompt.gameObject.activeSelf);
        Assert.Equal(2, fired);

        zone.Activated = true;
        MovePlayer(new Vector3(-30, 1, 0));
        MovePlayer(new Vector3(-20, 1, 0));
        // The zone must notice the player's return after it is switched back on, even though it
        // was deactivated while the player was inside.
        zone.Activated = false; // switched off with the player inside, who then leaves and comes back
        MovePlayer(new Vector3(-30, 1, 0));
        zone.Activated = true;
        MovePlayer(new Vector3(-20, 1, 0));
        PressInteract();
        // The toggle continues from its off state, so this press turns it on (on 2) and fires once
        // (fired 3), while off stays 1.
        Assert.Equal((2, 1, 3), (on, off, fired));
    }

    [Fact]
    public void SwappingRebuildsTheRunsCharacterAndRespawnsThePlayer()
    {
        EnterHomeBase();
        EngineHost.Run(3.1f);
        var old = Player;
        MovePlayer(new Vector3(-6, 1, 0));
        PressInteract();
        Assert.False(old.activeSelf);
        // The character selection stores the pick and confirms it.
        GameSave.GetData<StringType>("GameProgression", "LastGame", "LastCharacterID").Value = "GoalieGina";
        swap.StartSwapRoutine();
        EngineHost.Run(3.1f);

        // Unity's overloaded equality reports a destroyed object as null, so this checks the old
        // player was destroyed, not just hidden.
        Assert.True(old == null);
        Assert.Equal("GoalieGina(Clone)", Player.name);
        Assert.Equal(new Vector3(-6, 1, 0), Player.transform.position);
        // The new player is built from GoalieGina's data: 7 HP and one ball, b_heavy, with the run
        // save holding exactly one ball and one chip entry afterwards.
        Assert.Equal(7, Player.GetComponent<PlayerHealth>().CurrentHP.Value);
        var saved = Saved(RunSave);
        Assert.Equal("GoalieGina", saved.GetData<StringType>("Game", "Character", "Name").Value);
        var ballId = Assert.Single(saved.GetData<StringListType>("Game", "Character", "Balls").Value);
        Assert.Equal("b_heavy", saved.GetData<StringType>("Balls", ballId, "Name").Value);
        Assert.Single(saved.GetEntriesFromTable("Balls"));
        Assert.Single(saved.GetEntriesFromTable("Chips"));
        var ball = Assert.Single(home.GetBallInstances());
        Assert.Equal("b_heavy(Clone)", ball.name);
        Assert.True(ball.gameObject.activeSelf);
    }

    /// <summary>
    /// Rows: only stage 0, biotope 0, unfinished stays unlocked; stage 1, biotope 2 or a finished
    /// stage each lock the capsule once and turn both lights red.
    /// </summary>
    [Theory]
    [InlineData(0, 0, false, false)]
    [InlineData(1, 0, false, true)]
    [InlineData(0, 2, false, true)]
    [InlineData(0, 0, true, true)]
    public void SwapCapsuleIsLockedAfterTheFirstStageOrOutsideTheFirstBiotope(int stageX, int biotope, bool finished, bool locked)
    {
        EnterHomeBase(stageX, biotope, finished);
        EngineHost.Frame();
        Assert.Equal(locked ? 1 : 0, locks);
        Assert.Equal(locked ? Color.red : Color.green, swap.GetComponentsInChildren<Light2D>().Select(l => l.color).Distinct().Single());
    }

    void EnterTutorial()
    {
        // NewRun is called without money here, unlike EnterHomeBase.
        NewRun();
        EngineHost.RegisterScene("Tutorial", () =>
        {
            AddSceneBasics();
            train = AddTrain();
            train.transform.position = new Vector3(30, 0, 0);
            var points = new GameObject("Points");
            tutorial = Add<TutorialController>(("runSave", RunSave), ("initial", Initial), ("gameSave", GameSave), ("train", train),
                ("arrivePosition", train.transform), ("playerSpawnPoint", Child(points, "Spawn", new Vector3(0, 1, 0)).transform),
                ("ballsSpawnPoint", Child(points, "Balls", new Vector3(2, 1, 0)).transform));
            AddSpawnCapsule(Calls(tutorial.HandlePlayer, tutorial.HandleBalls));

            var area = Child(points, "ControlArea", new Vector3(10, 1, 0));
            // A 3 by 3 trigger centred at x 10, so the player and ball count as inside from x 8.5
            // to 11.5.
            area.AddComponent<BoxCollider2D>().size = new Vector2(3, 3);
            area.GetComponent<BoxCollider2D>().isTrigger = true;
            controlArea = area.AddComponent<BallControlPlace>();
            controlArea.allInside = Calls(() => allInside++);
            // One collision forwarder per tag, so the player and the ball each report their own
            // entry (true) and exit (false) to the control area.
            foreach (var (tag, report) in new (string, UnityAction<bool>)[] { ("Player", controlArea.PlayerInside), ("Ball", controlArea.BallInside) })
            {
                var enter = new TriggerEvent2D();
                UnityEventTools.AddPersistentListener(enter, c => report(true));
                var exit = new TriggerEvent2D();
                UnityEventTools.AddPersistentListener(exit, c => report(false));
                // The events the area does not use are still given empty instances, so every event
                // field is set.
                Set(area.AddComponent<LANRIRIA_CollisionForward2D>(), ("Tags", new[] { tag }), ("EnterTriggerEvent", enter), ("ExitTriggerEvent", exit),
                    ("StayTriggerEvent", new TriggerEvent2D()), ("EnterCollisionEvent", new CollisionEvent2D()), ("ExitCollisionEvent", new CollisionEvent2D()));
            }
            Child(points, "BallSpawn", new Vector3(-3, 4, 0)).AddComponent<BallSpawn>();
            var sign = Child(points, "Hint");
            Child(sign, "Icon").AddComponent<SpriteRenderer>();
            hint = Set(sign.AddComponent<TutorialInput>(), ("pc_icon", new Sprite()), ("ps_icon", new Sprite()));
        });
        SceneManager.LoadScene("Tutorial");
        EngineHost.Frame();
        // Waiting 2.1 s after loading lets the capsule hand out the player and the ball before the
        // tests read them.
        EngineHost.Run(2.1f);
    }

    [Fact]
    public void ControlAreaReportsWhenBothPlayerAndBallAreInside()
    {
        EnterTutorial();
        var ball = tutorial.GetBallInstances().Single();
        Assert.Equal(new Vector3(2, 1, 0), ball.transform.position);
        ball.transform.position = new Vector3(10, 1, 0);
        // Two frames let the physics register the ball in the trigger; with only the ball inside,
        // allInside must stay 0.
        EngineHost.Frames(2);
        Assert.Equal(0, allInside);
        MovePlayer(new Vector3(10, 1, 0));
        Assert.Equal(1, allInside);
        // Both leave and only the player returns, so the count must stay at 1.
        ball.transform.position = new Vector3(0, 1, 0);
        MovePlayer(new Vector3(0, 1, 0));
        MovePlayer(new Vector3(10, 1, 0));
        Assert.Equal(1, allInside);

        // The input hint follows the control scheme.
        var icon = hint.GetComponentInChildren<SpriteRenderer>();
        EngineHost.GetField<UnityEngine.InputSystem.PlayerInput>(DeviceManager.instance, "playerInput").SwitchCurrentControlScheme("Playstation");
        Assert.Same(EngineHost.GetField<Sprite>(hint, "ps_icon"), icon.sprite);
    }

    [Fact]
    public void BallsSpawnWhereTheTutorialAsks()
    {
        EnterTutorial();
        var ball = tutorial.GetBallInstances().Single();
        // A nonzero velocity shows that Spawn both moves the ball to the spawn point at (-3, 4)
        // and stops it.
        ball.RBody.velocity = new Vector2(8, 3);
        Object.FindObjectOfType<BallSpawn>().Spawn();
        Assert.Equal(new Vector3(-3, 4, 0), ball.transform.position);
        Assert.Equal(Vector2.zero, ball.RBody.velocity);
    }

    [Fact]
    public void TutorialEndMarksItPlayedAndLoadsTheFirstStage()
    {
        EnterTutorial();
        // Clearing the stage and boarding the train must mark the tutorial as played in the stored
        // game save, turn the static tutorial flag off and load GeneralLevel.
        tutorial.StageClear();
        BoardTrain(train);

        Assert.True(Saved(GameSave).GetData<BoolType>("GameProgression", "Tutorial", "PlayTutorial").Value);
        Assert.False(StaticSettings.DO_PLAY_TUTORIAL);
        Assert.Equal("GeneralLevel", EngineHost.ActiveScene);
    }
}
