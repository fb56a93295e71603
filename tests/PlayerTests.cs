/*
 * Builds the player prefab, its stage and a ball in code, then drives the player through its input
 * actions and checks the resulting states, physics, health, HUD and save data. SpawnPlayer must
 * run first in each test. It loads the run save, wires every component by field name, and fills
 * the player and keys fields that State and the tests read. TouchSpikes and SpawnBall add a hazard
 * or a ball to that stage. Time passes only through EngineHost frames, so each assertion follows a
 * fixed number of frames or seconds after an input change.
 */
using System.Linq;
using AlvoLio.Tools;
using Cinemachine;
using Databox;
using FMODUnity;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The player prefab built in code, driven by its input actions.
/// </summary>
public class PlayerTests : GameTest
{
    /// <summary>
    /// Unity layer indices. The masks built from them are bit shifts, so GroundLayer 6 gives a
    /// ground mask of 64 and BallLayer 9 a kick mask of 512.
    /// </summary>
    const int PlayerLayer = 8, GroundLayer = 6, BallLayer = 9;
    /// <summary>
    /// Set by SpawnPlayer. State and the assertions on the player read it, so every test calls
    /// SpawnPlayer before anything else.
    /// </summary>
    PlayerBehaviour player;
    /// <summary>
    /// The Player action map of the PlayerInput's own input asset, taken at the end of SpawnPlayer,
    /// so setting or pressing these actions reaches the actions that input component holds.
    /// </summary>
    PlayerInputAsset.PlayerActions keys;

    /// <summary>
    /// The stage around the player (ground, HUD, red border, damage texts, effector) and the player
    /// as its prefab is put together, with the run save's character loaded as a new run does.
    /// </summary>
    PlayerBehaviour SpawnPlayer(int dodge = 0, int health = -1)
    {
        RunSave.SaveDatabase(); // the run save exists and is loaded, as after boot
        RunSave.LoadDatabase();
        // Initial holds the starting data. RegisterToDatabase puts its StrikerSteve entry from the
        // Characters table under the run save's character entry, which the overrides below and
        // PlayerStats read.
        Initial.LoadDatabase();
        Initial.RegisterToDatabase(RunSave, "Characters", "StrikerSteve", DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName);
        // Reads one stat of that character entry. Dodge is always written (0 unless a test asks
        // for more), while the default health of -1 leaves the loaded health alone.
        IntType Stat(string key) => RunSave.GetData<IntType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName, key);
        Stat(DataTable_KEYS.Character._Dodge).Value = dodge;
        if (health >= 0) Stat(DataTable_KEYS.Character._CurrentHealth).Value = health;

        var ground = new GameObject("Ground") { layer = GroundLayer, tag = "LevelElements" };
        // Deep, because bodies are not pushed out of colliders: a player pressed into the floor stays grounded.
        ground.transform.position = new Vector3(0, -5, 0);
        // Centred at y -5 with height 10, the box's top is at y 0, exactly where the 1-high
        // capsule of a player at y 0.5 ends.
        ground.AddComponent<BoxCollider2D>().size = new Vector2(40, 10);

        var heart = new GameObject("Heart");
        heart.AddComponent<RectTransform>();
        new GameObject("Fill").transform.SetParent(heart.transform);
        // The HeartContainer template for the HUD. Its Fill child is the object the tests check to
        // see whether a heart is full.
        Set(heart.AddComponent<HeartContainer>(), ("Fill", heart.transform.GetChild(0).gameObject), ("Slot", heart.transform));
        EngineHost.MakePrefab(heart);
        Add<HealthPointsHUD>(("heardContainer", heart), ("offset", 0.25f)).transform.position = new Vector3(-8, 4, 0); // in a screen corner, not at the origin
        Add<RedBorderManager>(("border", new GameObject("Border").AddComponent<Image>()));
        var status = new GameObject("Status");
        // Template of the damage and status text. The dodge test looks through every
        // TextMeshProUGUI for the evade text.
        Set(status.AddComponent<StatusText>(), ("tm_text", status.AddComponent<TextMeshProUGUI>()), ("duration", 0.5f), ("endScale", Vector3.one));
        EngineHost.MakePrefab(status);
        Add<DmgTextHandler>(("textStatusTextPrefab", status));
        var cam = new GameObject("VCam");
        cam.AddComponent<CinemachineBasicMultiChannelPerlin>();
        var stick = new GameObject("Stick");
        stick.AddComponent<Animator>();
        // The charged-kick test reads the amplitude gain of this camera's noise component after
        // the kick.
        Add<Effector>(("vcam", cam.AddComponent<CinemachineVirtualCamera>()), ("stickEffect", stick));

        var root = new GameObject("Player") { tag = "Player", layer = PlayerLayer };
        root.transform.position = new Vector3(0, 0.5f, 0);
        // Puts every child on the player layer at a local position. Only the trigger zones are
        // created inactive.
        GameObject Child(string name, Transform parent, Vector2 at, bool active = true)
        {
            var go = new GameObject(name) { layer = PlayerLayer };
            go.transform.SetParent(parent);
            go.transform.localPosition = at;
            go.SetActive(active);
            return go;
        }
        root.AddComponent<Rigidbody2D>().gravityScale = 0; // the states drive the fall themselves
        root.AddComponent<CapsuleCollider2D>().size = new Vector2(0.5f, 1);
        var model = Child("Model", root.transform, Vector2.zero);
        // Animator and SpriteRenderer sit on Model, and the same Model object is handed to
        // PlayerHealth and KickAttack as their shader field.
        Set(root.AddComponent<PlayerAnimationHandler>(), ("PlayerAnimator", model.AddComponent<Animator>()), ("Renderer", model.AddComponent<SpriteRenderer>()));
        var input = root.AddComponent<PlayerInput>();
        var sound = root.AddComponent<FMODPlayerSoundController>();
        var surface = Set(root.AddComponent<FMODCheckGroundSurfaceType>(), ("_soundController", sound));
        var settings = ScriptableObject.CreateInstance<PlayerControlSettings>();
        settings.GroundMask = 1 << GroundLayer;
        var states = new ScriptableObject[]
        {
            ScriptableObject.CreateInstance<PlayerState_IDLE>(), ScriptableObject.CreateInstance<PlayerState_RUN>(),
            ScriptableObject.CreateInstance<PlayerState_JUMP>(), ScriptableObject.CreateInstance<PlayerState_FALL>(),
            ScriptableObject.CreateInstance<PlayerState_KICK>(), ScriptableObject.CreateInstance<PlayerState_HIT_KNOCKBACK>(),
            ScriptableObject.CreateInstance<PlayerState_STOPBALL>(), ScriptableObject.CreateInstance<PlayerState_DODGE>(),
        };
        // Each state's ID is its array index cast to PlayerStateID, so the array order (IDLE, RUN,
        // JUMP, FALL, KICK, HIT_KNOCKBACK, STOPBALL, DODGE) decides the ID each state carries.
        // Reordering it changes what State reports.
        for (int i = 0; i < states.Length; i++) ((PlayerStateBase)states[i]).ID = (PlayerStateID)i;
        // The ground check box sits 0.5 below the centre, at the capsule's bottom, and is 0.4 wide
        // and 0.05 high.
        var p = Set(root.AddComponent<PlayerBehaviour>(), ("Input", input), ("ControlSettings", settings), ("m_States", states),
            ("groundCheckBoxOrigin", new Vector2(0, -0.5f)), ("groundCheckBoxSize", new Vector2(0.4f, 0.05f)),
            ("chipContainer", Child("Chips", root.transform, Vector2.zero).transform), ("_soundController", sound), ("_checkGroundSurfaceType", surface));
        Set(root.AddComponent<PlayerHealth>(), ("shader", model), ("ps", Child("DeathFx", root.transform, Vector2.zero).AddComponent<ParticleSystem>()),
            ("_heartbeatEmitter", root.AddComponent<StudioEventEmitter>()));
        Set(root.AddComponent<PlayerEnergy>(), ("_playerBehaviour", p));
        Set(root.AddComponent<PlayerJumpLandParticle>(), ("playerBehaviour", p), ("jumpParticle", Child("JumpDust", root.transform, Vector2.zero).AddComponent<ParticleSystem>()),
            ("landParticle", Child("LandDust", root.transform, Vector2.zero).AddComponent<ParticleSystem>()));

        // Kick: a trigger zone in front of the player whose forwarder calls KickAttack.TriggerStay.
        var debuff = Child("Battery", root.transform, new Vector2(0, 1));
        debuff.AddComponent<SpriteRenderer>();
        var kickGo = Child("Kick", root.transform, Vector2.zero);
        var kick = kickGo.AddComponent<KickAttack>();
        // The detector sits 0.6 right of the player's centre with radius 0.75. With the player at
        // (0, 0.5), its centre is (0.6, 0.5), the point AimFromZone aims from.
        var kickZone = Zone("KickDetector", kickGo.transform, new Vector2(0.6f, 0), 0.75f, kick.TriggerStay);
        // The KickCircle child gets a null parent, so it stays at the scene root instead of moving
        // with the player. The charged-kick test finds it moved to the ball.
        Set(kick, ("_playerBehaviour", p), ("shader", model), ("ChargingParticle", Child("Charging", kickGo.transform, Vector2.zero)),
            ("chargeKickParticle", Set(Child("KickCircle", null, Vector2.zero).AddComponent<ChargeKickParticle>(), ("kickCircle", new GameObject("Circle").AddComponent<ParticleSystem>()))),
            ("layerMask", (LayerMask)(1 << BallLayer)), ("kickDebuffHandler", debuff.AddComponent<KickDebuffHandler>()), ("loadingSoundEvent", kickGo.AddComponent<StudioEventEmitter>()),
            ("kickDetector", kickZone));
        var stopGo = Child("StopBall", root.transform, Vector2.zero);
        var stop = stopGo.AddComponent<StopBall>();
        // DribblePos is (0.7, -0.2) under Dribble and StopBall, both at the root's origin. With
        // the player at (0, 0.5), that is world (0.7, 0.3), where the stop-ball test expects the
        // held ball.
        Set(stop, ("_playerBehaviour", p), ("stopBallDetector", Zone("StopDetector", stopGo.transform, new Vector2(0.6f, 0), 0.75f, stop.TriggerStay)),
            ("dribblePos", Child("DribblePos", Child("Dribble", stopGo.transform, Vector2.zero).transform, new Vector2(0.7f, -0.2f)).transform));
        // The abilities are assigned only now because p was created before the kick and stop-ball
        // components existed.
        Set(p, ("AttackAbility", kick), ("StopBallAbility", stop));

        // Builds an inactive trigger circle whose forwarder, filtered to the Ball tag, calls the
        // given TriggerStay through a persistent listener. The other five events get empty
        // instances.
        Transform Zone(string name, Transform parent, Vector2 at, float radius, UnityEngine.Events.UnityAction<Collider2D> stay)
        {
            var zone = Child(name, parent, at, false);
            var col = zone.AddComponent<CircleCollider2D>();
            col.isTrigger = true;
            col.radius = radius;
            var ev = new TriggerEvent2D();
            UnityEventTools.AddPersistentListener(ev, stay);
            Set(zone.AddComponent<LANRIRIA_CollisionForward2D>(), ("Tags", new[] { "Ball" }), ("StayTriggerEvent", ev), ("EnterTriggerEvent", new TriggerEvent2D()),
                ("ExitTriggerEvent", new TriggerEvent2D()), ("EnterCollisionEvent", new CollisionEvent2D()), ("ExitCollisionEvent", new CollisionEvent2D()));
            return zone.transform;
        }

        // Stats are built from the run save after the overrides above. Then one frame passes
        // before keys is taken from the input's private asset field.
        p.SetPlayerStats(new PlayerStats(RunSave));
        EngineHost.Frame();
        player = p;
        keys = EngineHost.GetField<PlayerInputAsset>(input, "_playerInputAsset").Player;
        return p;
    }

    /// <summary>
    /// Adds b_basic from the initial data to the run save and gives the ball the stats of that new
    /// id. Gravity is 0, so a ball placed in the air stays put until something moves it.
    /// </summary>
    Ball SpawnBall(Vector2 at)
    {
        var id = DataBoxTools.AddBallFromInitial(Initial, RunSave, "b_basic");
        var go = new GameObject("Ball") { tag = "Ball", layer = BallLayer };
        go.transform.position = at;
        go.AddComponent<Rigidbody2D>().gravityScale = 0;
        go.AddComponent<CircleCollider2D>().radius = 0.25f;
        go.AddComponent<ParticleSystem>();
        var ball = Set(go.AddComponent<Ball>(), ("_soundController", go.AddComponent<FMODBallSoundController>()), ("ballAnimator", go.AddComponent<Animator>()),
            ("particleTrace", go.GetComponent<ParticleSystem>()));
        ball.Stats = new BallStats(RunSave, id);
        EngineHost.Frame();
        return ball;
    }

    /// <summary>Contact damage from the left (it may hit only from 0.5 s into the game).</summary>
    void TouchSpikes()
    {
        EngineHost.Run(0.5f);
        var spikes = new GameObject("Spikes") { tag = "Enemy" };
        // At x -0.5, the trigger overlaps the left side of the player, so in the hit test the
        // knockback velocity points right (x > 0).
        spikes.transform.position = new Vector3(-0.5f, 0.5f, 0);
        spikes.AddComponent<BoxCollider2D>().isTrigger = true;
        spikes.AddComponent<DMGByContact>();
        EngineHost.Frames(3);
    }

    PlayerStateID State => player.FSM.CurrentState.ID;

    [Fact]
    public void Move_RunsAndReleasingReturnsToIdle()
    {
        SpawnPlayer();
        Assert.Equal(PlayerStateID.IDLE, State);
        keys.Move.SetValue(new Vector2(1, 0));
        EngineHost.Run(0.3f);
        Assert.Equal(PlayerStateID.RUN, State);
        Assert.Equal(10f, player.Body.velocity.x, 2);
        Assert.True(player.transform.position.x > 1);

        keys.Move.SetValue(Vector2.zero);
        // Three frames after letting go, the state is IDLE and the velocity is zeroed, not sliding
        // on.
        EngineHost.Frames(3);
        Assert.Equal(PlayerStateID.IDLE, State);
        Assert.Equal(Vector2.zero, player.Body.velocity);
    }

    /// <summary>
    /// Holding jump with no move must reach a top between 2.5 and 3.5 and land in IDLE. Releasing
    /// at once while moving right keeps the top between 0.8 and 1.6 and lands in RUN.
    /// </summary>
    [Theory]
    [InlineData(0f, true, 2.5f, 3.5f, PlayerStateID.IDLE)]
    [InlineData(1f, false, 0.8f, 1.6f, PlayerStateID.RUN)] // letting go early cuts the jump short
    public void Jump_RisesFallsAndLandsIntoIdleOrRun(float move, bool holdJump, float minTop, float maxTop, PlayerStateID landed)
    {
        SpawnPlayer();
        int lands = 0;
        player.Land += () => lands++;
        keys.Jump.Press();
        EngineHost.Frames(2);
        Assert.Equal(PlayerStateID.JUMP, State);
        Assert.True(player.Body.velocity.y > 0);
        if (!holdJump) keys.Jump.Release();
        keys.Move.SetValue(new Vector2(move, 0));
        float top = 0;
        // Steps one frame at a time, for at most 120 frames, until FALL. top keeps the height from
        // the frame the fall was reached.
        for (int i = 0; i < 120 && State != PlayerStateID.FALL; i++) { EngineHost.Frame(); top = player.transform.position.y; }
        Assert.Equal(PlayerStateID.FALL, State);
        Assert.InRange(top, minTop, maxTop);
        // Releasing here makes each later press in the loop below a new press.
        keys.Jump.Release();
        EngineHost.Run(1f);
        Assert.Equal(landed, State);
        Assert.Equal(1, lands);
        var dust = Object.FindObjectOfType<PlayerJumpLandParticle>();
        Assert.Equal((1, 2), (EngineHost.GetField<ParticleSystem>(dust, "jumpParticle").playCount, EngineHost.GetField<ParticleSystem>(dust, "landParticle").playCount)); // the first ground check counts as a landing
        // The FMOD global parameters must hold these values after the landing.
        Assert.Equal((4f, 1f), (RuntimeManager.GlobalParameters["Player_Movement_State"], RuntimeManager.GlobalParameters["Player_Is_Grounded"]));
        // Back on the ground, the centre is between 0.2 and 0.55, around its spawn height of 0.5.
        Assert.InRange(player.transform.position.y, 0.2f, 0.55f);

        for (int i = 0; i < 4; i++) { keys.Jump.Press(); EngineHost.Frames(2); keys.Jump.Release(); EngineHost.Frames(2); }
        Assert.Equal(2, player.JumpCount); // MaxJumps 2: one jump and one air jump
    }

    [Fact]
    public void Hit_LowersSavedHealthShowsItAndKnocksBack()
    {
        SpawnPlayer();
        TouchSpikes();
        Assert.Equal(PlayerStateID.HIT_KNOCKBACK, State);
        Assert.True(player.Body.velocity.x > 0);
        // Health starts at 5, so one contact hit leaves 4 and only the fifth heart's Fill is
        // inactive.
        Assert.Equal(4, player.Health.CurrentHP.Value);
        var hearts = HealthPointsHUD.instance.GetComponentsInChildren<HeartContainer>();
        Assert.Equal(new[] { true, true, true, true, false }, hearts.Select(h => EngineHost.GetField<GameObject>(h, "Fill").activeSelf));
        Assert.Equal(new[] { 0.25f, -0.25f, 0.25f, -0.25f, 0.25f }.Select(y => new Vector2(0, y)), hearts.Select(h => (Vector2)h.transform.position)); // spawned at the origin, only shifted up or down
        var border = EngineHost.GetField<Image>(RedBorderManager.Instance, "border");
        Assert.True(border.color.a > 0.8f); // the red border flashes

        // Saving and then loading the file into a separate database shows the lowered health
        // reached the save file, not just the run save in memory.
        RunSave.SaveDatabase();
        var saved = Db(RunSave.savePath, true);
        saved.LoadDatabase();
        Assert.Equal(4, saved.GetData<IntType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName, DataTable_KEYS.Character._CurrentHealth).Value);
        // After 0.5 s, the knockback has ended in IDLE and the red border has faded to alpha 0.
        EngineHost.Run(0.5f);
        Assert.Equal(PlayerStateID.IDLE, State);
        Assert.Equal(0f, border.color.a);
    }

    [Fact]
    public void DodgeRoll_AvoidsTheDamageAndDodges()
    {
        // With dodge 100, the contact hit becomes a dodge: no health lost, one Dodge event, and
        // the evade text spawned among the texts.
        SpawnPlayer(dodge: 100);
        int dodges = 0;
        player.Dodge += () => dodges++;
        TouchSpikes();
        Assert.Equal(PlayerStateID.DODGE, State);
        Assert.Equal(1, dodges);
        Assert.Equal(5, player.Health.CurrentHP.Value);
        Assert.Contains(Object.FindObjectsOfType<TextMeshProUGUI>(), t => t.text == PlayerState_DODGE.Evede_Text);
        EngineHost.Run(0.4f);
        Assert.Equal(PlayerStateID.IDLE, State);
        Assert.False(player.PlayerDodge);

        EngineHost.Run(0.2f); // hittable again
        keys.Move.SetValue(new Vector2(1, 0));
        keys.Attack.Press();
        keys.Attack.Release();
        EngineHost.Frames(3);
        Assert.Equal(PlayerStateID.KICK, State);
        // Damage arrives while kicking. The test expects it dodged once the kick is over, with
        // health still 5.
        player.Health.DecreaseHealth(1, Vector3.zero, 0);
        EngineHost.Run(0.2f); // past the kick's end, within the dodge
        Assert.Equal((PlayerStateID.DODGE, 5), (State, player.Health.CurrentHP.Value));
    }

    [Fact]
    public void OneWayPlatform_JumpedThroughFromBelow_LandedOn_DroppedThroughWithDown()
    {
        SpawnPlayer();
        // Tagged as a one-way platform on the ground layer. Centred at 1.9 and 0.2 high, its top
        // is at 2.0.
        var platform = new GameObject("Platform") { tag = "LevelElements/OneWayPlatform", layer = GroundLayer };
        platform.transform.position = new Vector3(0, 1.9f, 0);
        var col = platform.AddComponent<BoxCollider2D>();
        col.size = new Vector2(4, 0.2f);
        keys.Jump.Press();
        // The jump starts under the platform and passes up through it. After 1.2 s the player
        // stands on it, with the top at 2.0 plus half the capsule's height, 0.5, giving y 2.5.
        EngineHost.Run(1.2f);
        Assert.Equal(PlayerStateID.IDLE, State);
        Assert.Equal(2.5f, player.transform.position.y, 3); // snapped onto the top

        keys.Jump.Release();
        // Holding down on the platform disables its collider so the player drops. 0.3 s later the
        // collider is enabled again, once the player is below it.
        keys.Move.SetValue(new Vector2(0, -1));
        EngineHost.Run(0.2f);
        Assert.False(col.enabled);
        Assert.Equal(PlayerStateID.FALL, State);
        EngineHost.Run(0.3f);
        Assert.True(col.enabled);
        keys.Move.SetValue(Vector2.zero);
        EngineHost.Run(0.5f);
        Assert.Equal(PlayerStateID.IDLE, State);
        // The player ends on the real ground, below the platform.
        Assert.True(player.transform.position.y < 1);
    }

    [Fact]
    public void ZeroHealth_CallsTheStagesCharacterDead()
    {
        SpawnPlayer(health: 1);
        var stageObject = new GameObject("Stage");
        stageObject.SetActive(false); // only its CharacterDead is used here
        // The StageController becomes the static instance with this run save, so dying reaches its
        // CharacterDead.
        AbstractStageController.Instance = Set(stageObject.AddComponent<StageController>(), ("runSave", RunSave));
        Add<BlackScreenFade>(("canvasGroup", new GameObject("Fade").AddComponent<CanvasGroup>()));
        int deaths = 0;
        System.Action died = () => deaths++;
        // OnPlayerDeath is static, so the handler is removed in finally; otherwise it would keep
        // counting in later tests.
        PlayerHealth.OnPlayerDeath += died;
        try { TouchSpikes(); } finally { PlayerHealth.OnPlayerDeath -= died; }

        Assert.Equal(1, deaths);
        // Unity's overloaded == reports a destroyed object as null, so this passes only if death
        // destroyed the player.
        Assert.True(player == null);
        var saved = Db(RunSave.savePath, true);
        saved.LoadDatabase();
        Assert.False(saved.GetData<BoolType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Game.GameRunState.EntryName, DataTable_KEYS.Game.GameRunState._Ongoing).Value);
        Assert.Equal(0, saved.GetData<IntType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName, DataTable_KEYS.Character._CurrentHealth).Value);
    }

    [Fact]
    public void Healing_StopsAtMax_AndNoDamageWhileInviolable()
    {
        // Starting at 3, +1 gives 4, +5 is capped at the maximum of 5, and every heart is then
        // full.
        SpawnPlayer(health: 3);
        Health health = player.Health;
        health.IncreaseHealth(1);
        Assert.Equal(4, player.Health.CurrentHP.Value);
        health.IncreaseHealth(5);
        Assert.Equal(5, player.Health.CurrentHP.Value);
        Assert.All(HealthPointsHUD.instance.GetComponentsInChildren<HeartContainer>(), h => Assert.True(EngineHost.GetField<GameObject>(h, "Fill").activeSelf));

        // The first call takes 5 to 3 and leaves the player not violable. A second call right away
        // changes nothing, and after 0.6 s damage applies again: 3 - 1 = 2.
        health.DecreaseHealth(2, false, true);
        Assert.Equal(3, player.Health.CurrentHP.Value);
        Assert.False(player.Health.Violable);
        health.DecreaseHealth(2, false, true);
        Assert.Equal(3, player.Health.CurrentHP.Value);
        EngineHost.Run(0.6f);
        Assert.True(player.Health.Violable);
        health.DecreaseHealth(1, false, true);
        Assert.Equal(2, player.Health.CurrentHP.Value);
    }
    static readonly Vector2 BallSpot = new Vector2(1, 0.9f);
    /// <summary>
    /// (1, 0.9) - (0.6, 0.5) = (0.4, 0.4), normalized to about (0.707, 0.707): the direction from
    /// the kick detector's centre to the ball.
    /// </summary>
    static readonly Vector2 AimFromZone = (BallSpot - new Vector2(0.6f, 0.5f)).normalized;

    [Fact]
    public void ReleasingAttack_KicksTheBallInTheZoneInTheAimDirectionAtKickSpeed()
    {
        SpawnPlayer();
        var ball = SpawnBall(BallSpot);
        keys.Attack.Press();
        EngineHost.Frame();
        keys.Attack.Release();
        EngineHost.Frames(3);
        Assert.Equal(PlayerStateID.KICK, State);
        // normalKickVelocity 25, +10 % per KickStrength point (StrikerSteve has 10)
        Assert.Equal(AimFromZone * 50, ball.RBody.velocity);
        Assert.True(ball._dmgMode);
        EngineHost.Run(0.3f);
        Assert.Equal(PlayerStateID.IDLE, State);
    }

    [Fact]
    public void ChargedKick_MultipliesTheSpeed()
    {
        SpawnPlayer();
        var ball = SpawnBall(BallSpot);
        keys.Attack.Press();
        EngineHost.Run(4.1f); // PowerLoadingSpeed 1 charges 0.5 a second up to 2
        Assert.Equal(2f, player.KickChargeLevel);
        keys.Attack.Release();
        EngineHost.Frames(3);
        // At charge level 2, the kick speed doubles: 50 × 2 = 100 along the same aim.
        Assert.Equal(AimFromZone * 100, ball.RBody.velocity);
        var circle = Object.FindObjectOfType<ChargeKickParticle>();
        // The charge circle, kept at the scene root, is moved to the ball's position and plays
        // there.
        Assert.Equal((Vector3)BallSpot, circle.transform.position);
        Assert.True(EngineHost.GetField<ParticleSystem>(circle, "kickCircle").isPlaying);
        Assert.Equal(6f, Object.FindObjectOfType<CinemachineBasicMultiChannelPerlin>().m_AmplitudeGain);
    }

    [Fact]
    public void HoldingStopBall_StopsAndHoldsTheBall_ReleasingStopsItUpwards()
    {
        SpawnPlayer();
        var ball = SpawnBall(new Vector2(1, 0.5f));
        // The ball rolls right at 1 unit per second into the stop detector.
        ball.RBody.velocity = new Vector2(1, 0);
        keys.StopBall.Press();
        EngineHost.Run(1f);
        Assert.Equal(Vector2.zero, ball.RBody.velocity);
        // (0.7, 0.3) is the world position of DribblePos with the player at (0, 0.5).
        Assert.True(Vector2.Distance(new Vector2(0.7f, 0.3f), ball.transform.position) < 0.05f);

        keys.StopBall.Release();
        EngineHost.Frames(3);
        Assert.Equal(PlayerStateID.STOPBALL, State);
        // Releasing StopBall enters STOPBALL and sends the held ball straight up at 4.5.
        Assert.Equal(new Vector2(0, 4.5f), ball.RBody.velocity);
    }

    [Fact]
    public void KickingTooOften_BlocksKickingForAWhile()
    {
        SpawnPlayer();
        var ball = SpawnBall(BallSpot);
        var battery = Object.FindObjectOfType<KickDebuffHandler>();
        // Three distinct sprites let Assert.Same tell which level the battery shows.
        var sprites = new[] { new Sprite(), new Sprite(), new Sprite() };
        Set(battery, ("_sprites", sprites));
        // Puts the ball back at BallSpot at rest, taps attack, waits 0.3 s, and reports whether
        // the kick moved the ball.
        bool Kick()
        {
            ball.transform.position = BallSpot;
            ball.RBody.velocity = Vector2.zero;
            keys.Attack.Press();
            keys.Attack.Release();
            EngineHost.Run(0.3f);
            return ball.RBody.velocity != Vector2.zero;
        }
        // && short-circuits, so one failed kick stops the chain. Three kicks in a row move the
        // ball, and the battery then shows sprites[1].
        Assert.True(Kick() && Kick() && Kick());
        Assert.Same(sprites[1], battery.GetComponent<SpriteRenderer>().sprite);
        Assert.True(Kick());
        Assert.Same(sprites[2], battery.GetComponent<SpriteRenderer>().sprite);
        // The fifth kick leaves the ball at rest. After 3 s without kicking, kicks work again.
        Assert.False(Kick());
        EngineHost.Run(3f);
        Assert.True(Kick());
    }
}
