/*
 * Builds an enemy stage for each test and checks enemy health, death and loot, stun, rage and
 * contact hazards against the player. EnemyTest's constructor seeds the random generator and
 * clears static instances. It then loads the tables and difficulty and creates an inactive stage
 * controller with its train door, the effector, damage texts and the drop manager. Mk and On add
 * components through Defaults, which fills unset serialized fields the way Unity's serializer and
 * a prefab's plain parts would, then applies the fields a test names. Player, Ball, Enemy and Body
 * build "Enemy"-tagged enemies, the ball and the player from those helpers. EnemyTests drives them
 * frame by frame and asserts exact HP, velocities and timings.
 */
using System;
using System.Linq;
using System.Reflection;
using AlvoLio.Tools;
using Cinemachine;
using Databox;
using FMODUnity;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

/// <summary>
/// The stage around enemies and bosses (stage controller with difficulty stats, effector, damage texts, drops) and
/// builders for the player, a ball and "Enemy"-tagged enemies as their prefabs are put together.
/// </summary>
public abstract class EnemyTest : GameTest
{
    /// <summary>
    /// Layer 6 is used for walls. Walls is the matching layer mask.
    /// </summary>
    protected const int WallLayer = 6;
    protected static readonly LayerMask Walls = 1 << WallLayer;
    protected StageController Stage;
    protected Interactable TrainDoor;

    protected EnemyTest()
    {
        // A fixed seed makes random draws repeat from run to run.
        UnityEngine.Random.InitState(3);
        // Static instances outlive the objects of earlier tests, so they are cleared before the
        // new stage registers its own.
        RedBorderManager.Instance = null; FlowerSeedManager.Instance = null; PlayerBehaviour.Instance = null;
        Effector.Instance = null; DropManager.Instance = null; HealthPointsHUD.instance = null;
        // RunFinished treats this flag turning false as the run having finished.
        StaticSettings.IS_NEW_GAME = true;
        Initial.LoadDatabase();
        DefaultTables.LoadDatabase();
        DefaultTables.RegisterToDatabase(RunSave, "Difficulty", "Normal", DataTable_KEYS.Game.TableName, DataTable_KEYS.Game.Difficulty.EntryName);

        // The stage controller stays inactive (its Awake loads a level); the test plays the scene's part.
        var stageGo = new GameObject("Stage");
        stageGo.SetActive(false);
        Stage = stageGo.AddComponent<StageController>();
        TrainDoor = Mk<Interactable>("Door");
        // The door starts disabled. RunFinished looks at whether it has been Activated.
        TrainDoor.enabled = false;
        Set(Stage, ("train", Mk<Train>("Train", null, ("interactable", TrainDoor))), ("playerSpawn", new GameObject("Spawn").transform), ("coinsUI", Mk<TextMeshPro>()));
        AbstractStageController.Instance = Stage;
        Stage.difficultyStats = new DifficultyStats(RunSave);
        // Zero scaling and enemy level 0, so enemies keep their base stats unless a test calls
        // Difficulty.
        Difficulty(0, 0, 0, 0);

        var cam = Mk<CinemachineVirtualCamera>("VCam");
        cam.gameObject.AddComponent<CinemachineBasicMultiChannelPerlin>();
        var splat = Mk<ParticleSplatterSpawner>("Splat");
        splat.gameObject.AddComponent<ParticleSystem>();
        Mk<Effector>("Effector", null, ("vcam", cam), ("particleSplatterSpawner", splat), ("dangerEffect", Mk<PoisonSign>().gameObject), ("stickEffect", Mk<Animator>().gameObject));
        // Each text type gets its own prefab. Damage numbers last 0.5 s.
        Mk<DmgTextHandler>("Texts", null, ("textDropPrefab", Prefab<DmgTextDrop>(("duration", 0.5f))), ("textCritDropPrefab", Prefab<DmgTextPunch>()), ("textStatusTextPrefab", Prefab<StatusText>()));
        Mk<DropManager>("Drops", null, ("money", Prefab<CoinDropItem>()), ("health", Prefab<HealthDropItem>()), ("itemPrefab", Prefab<ItemDropItem>()), ("gumCoin", Prefab<GumCoinDropItem>()));
        EngineHost.Awaken();
    }

    public override void Dispose()
    {
        base.Dispose();
        AbstractStageController.Instance = null;
        PlayerBehaviour.Instance = null;
    }

    /// <summary>The run's difficulty (percent per enemy level) and the stage's enemy level.</summary>
    protected void Difficulty(float hp, float rage, float cooldown, int level)
    {
        (Stage.difficultyStats.HpScale, Stage.difficultyStats.RageModeTimerScale, Stage.difficultyStats.AttackCooldownScale) = (hp, rage, cooldown);
        // The enemy level is set by field name on the stage controller.
        Set(Stage, ("EnemyLevel", level));
    }

    /// <summary>True once RunFinish has sent the train in for the player (its door becomes usable).</summary>
    protected bool RunFinished => TrainDoor.Activated && !StaticSettings.IS_NEW_GAME;

    protected static T Mk<T>(string name = null, Component parent = null, params (string field, object value)[] fields) where T : Component
    {
        var go = new GameObject(name ?? typeof(T).Name);
        // Passing false keeps the new object's local position instead of its world position.
        if (parent != null) go.transform.SetParent(parent.transform, false);
        return On<T>(go, fields);
    }

    protected static T On<T>(GameObject go, params (string field, object value)[] fields) where T : Component
        => Set(Defaults(go.AddComponent<T>()), fields);

    /// <summary>
    /// Component types that Defaults creates on a fresh object when a field of that type is unset.
    /// </summary>
    static readonly Type[] Plain = { typeof(Animator), typeof(ParticleSystem), typeof(SpriteRenderer), typeof(StudioEventEmitter), typeof(UnityEngine.UI.Image) };

    /// <summary>
    /// Unity's serializer defaults (events, lists, arrays, serializable classes), and the prefab's plain parts: every
    /// unset animator, particle system, sprite, emitter, image, text, clip, object, transform and FMOD controller field
    /// gets its own new object named after the field.
    /// </summary>
    protected static T Defaults<T>(T c)
    {
        // Walks from the component's type up through its base types. It stops at Unity's own
        // assembly, so engine-declared fields are left alone.
        for (var t = c.GetType(); t.Assembly != typeof(Component).Assembly; t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Skips fields that already have a value and fields Unity would not serialize
                // (NonSerialized, or non-public without SerializeField).
                if (f.GetValue(c) != null || f.IsDefined(typeof(NonSerializedAttribute)) || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
                var ft = f.FieldType;
                // Strings become empty and arrays become empty arrays of their element type.
                object v = ft == typeof(string) ? "" : ft.IsArray ? Array.CreateInstance(ft.GetElementType(), 0)
                    : typeof(UnityEventBase).IsAssignableFrom(ft) || (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>))
                      || (ft.IsDefined(typeof(SerializableAttribute), false) && ft.Assembly == c.GetType().Assembly && ft.IsClass && ft.GetConstructor(Type.EmptyTypes) != null) ? Activator.CreateInstance(ft)
                    : ft == typeof(GameObject) ? new GameObject(f.Name) : ft == typeof(Transform) ? new GameObject(f.Name).transform : ft == typeof(AnimationClip) ? new AnimationClip()
                    : ft == typeof(TMP_Text) ? new GameObject(f.Name).AddComponent<TextMeshPro>()
                    : Plain.Contains(ft) || (ft.Name.StartsWith("FMOD") && typeof(MonoBehaviour).IsAssignableFrom(ft)) ? Defaults(new GameObject(f.Name).AddComponent(ft)) : null;
                if (v != null) f.SetValue(c, v);
            }
        return c;
    }

    protected static GameObject Prefab<T>(params (string field, object value)[] fields) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.AddComponent<Rigidbody2D>();
        var c = On<T>(go, fields);
        // Fills the tm_text field when the component has one. Types without it fall through the
        // caught MissingFieldException.
        try { EngineHost.SetField(c, "tm_text", go.AddComponent<TextMeshPro>()); } catch (MissingFieldException) { }
        EngineHost.MakePrefab(go);
        return go;
    }

    protected static AnimationClip Clip(float length) => new AnimationClip { length = length };

    /// <summary>A static level box, tagged and layered as the level's tiles.</summary>
    protected static BoxCollider2D Wall(float x, float y, float w, float h, string tag = "LevelElements")
    {
        // The tag defaults to "LevelElements". The layer matches the Walls mask.
        var box = Mk<BoxCollider2D>("Wall");
        (box.tag, box.gameObject.layer, box.transform.position, box.size) = (tag, WallLayer, new Vector3(x, y), new Vector2(w, h));
        return box;
    }

    /// <summary>The player as its prefab is put together, without its state machine (it stands where it is put).</summary>
    protected PlayerBehaviour Player(Vector2 at, int hp = 5)
    {
        // The heart prefab the HUD builds its health display from: a Fill child and a
        // RectTransform slot.
        var heart = new GameObject("Heart");
        new GameObject("Fill").transform.SetParent(heart.transform);
        Set(heart.AddComponent<HeartContainer>(), ("Fill", heart.transform.GetChild(0).gameObject), ("Slot", heart.AddComponent<RectTransform>()));
        EngineHost.MakePrefab(heart);
        // "heardContainer" is the HUD field's own name.
        Mk<HealthPointsHUD>("HUD", null, ("heardContainer", heart));

        var go = new GameObject("Player") { tag = "Player" };
        go.transform.position = at;
        go.AddComponent<Rigidbody2D>().gravityScale = 0;
        go.AddComponent<CapsuleCollider2D>().size = new Vector2(0.5f, 1);
        var sr = go.AddComponent<SpriteRenderer>();
        On<PlayerAnimationHandler>(go, ("Renderer", sr));
        var pb = On<PlayerBehaviour>(go, ("Input", go.AddComponent<PlayerInput>()), ("ControlSettings", ScriptableObject.CreateInstance<PlayerControlSettings>()));
        pb.enabled = false;
        // Maximum and current health are both hp, 5 by default, which is what the contact tests
        // count down from.
        pb.SetPlayerStats(new PlayerStats { MaxHealth = new IntType(hp), CurrentHealth = new IntType(hp), Dodge = new IntType(0) });
        On<PlayerHealth>(go, ("shader", sr));
        // One frame so the player's components start before the test acts.
        EngineHost.Frame();
        return pb;
    }

    /// <summary>A ball of the run (b_basic, damage 2) moving at velocity; it hurts what it enters while fast.</summary>
    protected Ball Ball(Vector2 at, Vector2 velocity)
    {
        var go = new GameObject("Ball") { tag = "Ball" };
        go.transform.position = at;
        var rb = go.AddComponent<Rigidbody2D>();
        (rb.gravityScale, rb.velocity) = (0, velocity);
        go.AddComponent<CircleCollider2D>().radius = 0.25f;
        var ball = On<Ball>(go);
        ball.Stats = new BallStats(Initial, "b_basic");
        On<NormalBallDmg>(go, ("ball", ball));
        // Only the enter event is wired. It calls the ball's enemy handler for "Enemy"-tagged
        // colliders.
        Wire(Get<TriggerEvent2D>(On<LANRIRIA_CollisionForward2D>(go, ("Tags", new[] { "Enemy" })), "EnterTriggerEvent"), ball.EnterEnemyTrigger);
        return ball;
    }

    /// <summary>An "Enemy"-tagged enemy: body, trigger hit box, sprite and its health as the prefab has them, plus its script.</summary>
    protected T Enemy<T>(Vector2 at, params (string field, object value)[] fields) where T : Component => Enemy<T, MonsterHealth>(at, fields);

    /// <summary>
    /// When T is the health type itself, that health component is returned and no second T is
    /// added, so the named fields are not applied in that case.
    /// </summary>
    protected T Enemy<T, THealth>(Vector2 at, params (string field, object value)[] fields) where T : Component where THealth : MonsterHealth
    {
        var go = Body(at, typeof(T).Name);
        var health = On<THealth>(go, ("spriteRenderers", new[] { go.GetComponent<SpriteRenderer>() }), ("FadeTimeMultiplier", 5f));
        return health as T ?? On<T>(go, fields);
    }

    /// <summary>An "Enemy"-tagged body: rigidbody without gravity, trigger hit box and sprite.</summary>
    protected static GameObject Body(Vector2 at, string name)
    {
        var go = new GameObject(name) { tag = "Enemy" };
        go.transform.position = at;
        go.AddComponent<Rigidbody2D>().gravityScale = 0;
        go.AddComponent<BoxCollider2D>().isTrigger = true;
        go.AddComponent<SpriteRenderer>();
        return go;
    }

    protected static T[] All<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsOfType<T>();
    protected static T Get<T>(object o, string field) => EngineHost.GetField<T>(o, field);
    protected static Animator A(object o, string field = "anim") => Get<Animator>(o, field);
    protected static Rigidbody2D Rb(Component c) => c.GetComponent<Rigidbody2D>();
    protected static void Wire(UnityEvent e, UnityAction call) => UnityEventTools.AddPersistentListener(e, call);
    protected static void Wire<T>(UnityEvent<T> e, UnityAction<T> call) => UnityEventTools.AddPersistentListener(e, call);
    protected static void Wire(object o, string field, UnityAction call) => Wire(Get<UnityEvent>(o, field), call);
    /// <summary>
    /// Current HP read from the health's private field.
    /// </summary>
    protected static int Hp(Health h) => Get<int>(h, "_currentHP");
    protected static bool Until(Func<bool> done, float seconds)
    {
        // Counts 60 frames per second, so 2 seconds allows up to 120 frames. It stops as soon as
        // done() holds.
        for (int i = 0; i < seconds * 60 && !done(); i++) EngineHost.Frame();
        return done();
    }
}

/// <summary>Enemy health, death and loot, stun, rage and contact damage.</summary>
public class EnemyTests : EnemyTest
{
    [Fact]
    public void BallHitLowersHealthByDamageTimesMultiplier()
    {
        // A plain monster with 10 HP at x = 2.
        var health = Enemy<MonsterHealth>(new Vector2(2, 0));
        health.dmgMultiply = 1.5f;
        // The health bar is a child of the enemy and is shown on every HP change.
        var bar = Mk<EnemyHealthbar>("Bar", health, ("HPCanvasGroup", Mk<CanvasGroup>()));
        Wire(Get<UnityEvent<float>>(health, "hpPercentChange"), bar.ShowHealthbar);
        // From the origin moving 12 toward the enemy. The basic ball hits for 2.
        Ball(Vector2.zero, new Vector2(12, 0));

        EngineHost.Run(0.5f);

        Assert.Equal(7, Hp(health)); // 10 - 2 x 1.5
        // 7 of 10 HP fills the bar to 0.7.
        Assert.Equal(0.7f, Get<UnityEngine.UI.Image>(bar, "healthbarInfo").fillAmount, 3);
        // The damage text shows the multiplied damage of 3.
        Assert.Contains(All<DmgTextDrop>(), t => t.GetComponent<TextMeshPro>().text == "3");
        EngineHost.Run(1f);
        Assert.True(Get<CanvasGroup>(bar, "HPCanvasGroup").alpha < 0); // the bar fades out after a second
    }

    [Theory]
    [InlineData(false, 1)]
    [InlineData(true, 0)]
    public void DeathDropsLootRaisesOnDeathAndRemovesTheEnemy(bool lootDisabled, int coins)
    {
        // HP scaled 10% per level at enemy level 3.
        Difficulty(10, 0, 0, 3);
        var health = Enemy<MonsterEventHealth, MonsterEventHealth>(Vector2.zero);
        int deaths = 0, events = 0;
        // Counts the death event only while the enemy still exists.
        Wire(health, "deathEvent", () => events += health != null ? 1 : 0);
        health.OnDeath += () => deaths++;
        Transform died = null;
        Action<Transform> seen = t => died = t;
        // The subscription to the static event is removed in finally so later tests don't see it.
        EnemyEvents.OnDeath += seen;
        try
        {
            EngineHost.Frame();
            if (lootDisabled) health.DisableLoot();
            health.DecreaseHealth(18, false, true); // 10 HP + 10% x level 3 squared = 19
            Assert.True(health.IsAlive);
            // 5 more brings the damage to 23, past the 19 HP.
            health.DecreaseHealth(5, false, true);
            // One frame for the dead enemy to be removed.
            EngineHost.Frame();
        }
        finally { EnemyEvents.OnDeath -= seen; }

        Assert.Equal((1, 1), (deaths, events));
        Assert.NotNull(died);
        Assert.True(health == null);
        Assert.Equal(coins, All<CoinDropItem>().Length);
    }

    [Fact]
    public void StunStopsTheEnemyForItsTimeAndChainedStunsWeaken()
    {
        var walker = Enemy<Walker>(Vector2.zero, ("_walkDirection", new Vector2(2, 0)));
        EngineHost.Frames(2);
        // After two frames the walker moves at its walk speed of 2.
        Assert.Equal(2, Rb(walker).velocity.x);

        walker.StunMe(1f);
        EngineHost.Run(0.5f);
        // Stunned: no velocity and the animator is paused.
        Assert.Equal((0f, 0f), (Rb(walker).velocity.x, A(walker).speed));
        walker.StunMe(1f); // 1 x 0.8 added, 0.5 already served: 1.3 s from now
        // 1.7 s in total, still short of the stun's end at 1.8 s.
        EngineHost.Run(1.2f);
        Assert.Equal(0, Rb(walker).velocity.x);
        EngineHost.Run(0.15f);
        // At 1.85 s it walks again and the animator speed is back to 1.
        Assert.Equal((2f, 1f), (Rb(walker).velocity.x, A(walker).speed));
    }

    [Fact]
    public void RageStartsAfterTheDifficultyScaledTimer()
    {
        Difficulty(0, 5, 0, 2); // 30 s - 5% x level 2 = 27 s
        var walker = Enemy<Walker>(Vector2.zero, ("_useRageMode", true));
        int raged = 0;
        Wire(walker, "ragemodeStart", () => raged++);

        // Just under the scaled 27 s.
        EngineHost.Run(26.9f);
        Assert.Equal(0, raged);
        // At 27.1 s rage has started, exactly once.
        EngineHost.Run(0.2f);
        Assert.Equal(1, raged);
        Assert.True(Get<GameObject>(walker, "_stressVeignObject").activeSelf);
        // Rage also tints the sprite through the material's color ramp blend.
        Assert.Equal(0.3f, walker.GetComponent<SpriteRenderer>().material.GetFloat("_ColorRampBlend"));
    }

    [Fact]
    public void PlayerInsideContactDamageLosesHealthAndIsKnockedBack()
    {
        // The player stands at x = 0.5, inside the spikes' trigger at the origin.
        var player = Player(new Vector2(0.5f, 0));
        Mk<DMGByContact>("Spikes", null, ("dmg", 2)).gameObject.AddComponent<BoxCollider2D>().isTrigger = true;

        EngineHost.Run(0.45f); // the contact timer starts at 0, so the first hit comes at 0.5 s
        Assert.Equal(5, player.Health.CurrentHP.Value);
        EngineHost.Run(0.1f);

        // 5 - 2 = 3.
        Assert.Equal(3, player.Health.CurrentHP.Value);
        // Knocked to the right, away from the spikes at the origin.
        Assert.Equal(new Vector2(10, 0), player.Body.velocity);
        // Right after the hit the player is in knockback and cannot be hurt.
        Assert.True(player.PlayerKnockback && !player.Health.Violable);
    }

    [Fact]
    public void SpawnInvincibleAndSporeHealthsIgnoreHits()
    {
        var fresh = Enemy<MonsterEventHealthInvincible, MonsterEventHealthInvincible>(Vector2.zero);
        // Spores ignore damage but still fire their hit event.
        var spores = Enemy<SporesHealth, SporesHealth>(new Vector2(5, 0));
        int hits = 0;
        Wire(spores, "hitEvent", () => hits++);
        EngineHost.Frame();

        fresh.DecreaseHealth(3, false, true);
        spores.DecreaseHealth(3, false, true);
        Assert.Equal((10, 10, 1), (Hp(fresh), Hp(spores), hits));
        // After 1.1 s the spawn invincibility is over, and 3 damage takes 10 to 7.
        EngineHost.Run(1.1f);
        fresh.DecreaseHealth(3, false, true);
        Assert.Equal(7, Hp(fresh));
    }

    [Fact]
    public void ExplosionHurtsEnemiesInItsRadiusAfterItsDelay()
    {
        var near = Enemy<MonsterHealth>(new Vector2(1, 0));
        var far = Enemy<MonsterHealth>(new Vector2(4, 0));
        var player = Player(new Vector2(-1, 0));
        // Radius 2 around the origin reaches the near enemy at x = 1 and the player at x = -1, but
        // not the far enemy at x = 4.
        var bomb = Mk<ExplosionDamage>("Bomb", null, ("radius", 2f), ("targetMask", (LayerMask)~0), ("startDelay", 0.3f), ("damage", 4));
        EngineHost.Frame();

        bomb.Explode();
        // 0.2 s is still inside the 0.3 s delay.
        EngineHost.Run(0.2f);
        Assert.Equal(10, Hp(near));
        EngineHost.Run(0.2f);
        // Only the near enemy took the 4 damage. The player, though within the radius, keeps 5 HP.
        Assert.Equal((6, 10, 5), (Hp(near), Hp(far), player.Health.CurrentHP.Value));
    }

    [Fact]
    public void SlowingContactHalvesPlayerSpeedUntilItLeaves()
    {
        var player = Player(Vector2.zero);
        // The goo's trigger at the origin overlaps the player.
        Mk<SpeedByContact>("Goo").gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
        EngineHost.Frames(3);
        Assert.Equal((player.ControlSettings.MaxSpeed / 2, player.ControlSettings.JumpPower / 2), (player.MaxSpeed, player.JumpPower));
        Assert.True(Get<GameObject>(Effector.Instance, "slowEffect").activeSelf);

        // Moved out of the goo.
        player.transform.position = new Vector3(5, 0);
        EngineHost.Frames(2);
        Assert.Equal(player.ControlSettings.MaxSpeed, player.MaxSpeed);
        Assert.False(Get<GameObject>(Effector.Instance, "slowEffect").activeSelf);
    }

    [Fact]
    public void OtherContactsForwardTheTargetStopBallsAndParticlesHurt()
    {
        var player = Player(Vector2.zero);
        // Starts at x = 4 moving left, toward the net at x = 2.
        var ball = Ball(new Vector2(4, 0), new Vector2(-12, 0));
        Collider2D seen = null;
        var sensor = Mk<EventByContact>("Sensor", null, ("destroyAfterHit", true));
        sensor.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
        Wire(Get<UnityEvent<Collider2D>>(sensor, "_eventOnContact"), c => seen = c);
        var net = Mk<BallStopByContact>("Net", null, ("targetTag", "Ball"));
        (net.transform.position, net.gameObject.AddComponent<BoxCollider2D>().isTrigger) = (new Vector3(2, 0), true);

        EngineHost.Run(0.6f);
        // The sensor passed on the player's collider and was destroyed after that hit.
        Assert.True(seen == player.GetComponent<Collider2D>() && sensor == null);
        // The net stopped the ball.
        Assert.Equal(Vector2.zero, Rb(ball).velocity);
        // Sends the particle collision message directly, as the particle system would.
        Mk<ParticleDmg>("Drops").gameObject.SendMessage("OnParticleCollision", player.gameObject, SendMessageOptions.DontRequireReceiver);
        // The particles cost the player 1 HP.
        Assert.Equal(4, player.Health.CurrentHP.Value);
    }
}
