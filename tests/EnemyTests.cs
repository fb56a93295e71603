using System;
using System.Collections;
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
/// The stage around enemies and bosses: a stage controller with difficulty stats, the effector, damage texts,
/// drops, and builders for the player, a ball and an "Enemy"-tagged enemy as their prefabs are put together.
/// </summary>
public abstract class EnemyTest : GameTest
{
    protected const int WallLayer = 6;
    protected StageController Stage;
    protected Interactable TrainDoor;

    protected EnemyTest()
    {
        UnityEngine.Random.InitState(3);
        RedBorderManager.Instance = null; FlowerSeedManager.Instance = null; PlayerBehaviour.Instance = null;
        Effector.Instance = null; DropManager.Instance = null; HealthPointsHUD.instance = null;
        StaticSettings.IS_NEW_GAME = true;
        Initial.LoadDatabase();
        DefaultTables.LoadDatabase();
        DefaultTables.RegisterToDatabase(RunSave, "Difficulty", "Normal", DataTable_KEYS.Game.TableName, DataTable_KEYS.Game.Difficulty.EntryName);

        // The stage controller stays inactive (its Awake loads a level); the test does the scene's part.
        var stageGo = new GameObject("Stage");
        stageGo.SetActive(false);
        Stage = stageGo.AddComponent<StageController>();
        TrainDoor = Mk<Interactable>("Door");
        TrainDoor.enabled = false;
        var train = Mk<Train>("Train", null, ("interactable", TrainDoor), ("movingParticle", Mk<ParticleSystem>()), ("stopParticle", Mk<ParticleSystem>()),
            ("_soundController", Sound<FMODTrainSoundController>()), ("spriteRenderer", Mk<SpriteRenderer>()));
        Set(Stage, ("train", train), ("playerSpawn", new GameObject("Spawn").transform), ("coinsUI", Mk<TextMeshPro>()));
        AbstractStageController.Instance = Stage;
        Stage.difficultyStats = new DifficultyStats(RunSave);
        Difficulty(0, 0, 0, 0);

        var cam = Mk<CinemachineVirtualCamera>("VCam");
        cam.gameObject.AddComponent<CinemachineBasicMultiChannelPerlin>();
        var splat = Mk<ParticleSplatterSpawner>("Splat");
        splat.gameObject.AddComponent<ParticleSystem>();
        var danger = Mk<PoisonSign>("Danger", null, ("sign", Mk<SpriteRenderer>()));
        Mk<Effector>("Effector", null, ("vcam", cam), ("particleSplatterSpawner", splat), ("deathWallSplat", Mk<ParticleSystem>()),
            ("miniParticleSplatterSpawner", Mk<ParticleSystem>()), ("deathParticles", Mk<ParticleSystem>()), ("slowEffect", new GameObject("Slow")),
            ("dangerEffect", danger.gameObject), ("stickEffect", Mk<Animator>("Stick").gameObject));
        Mk<DmgTextHandler>("Texts", null, ("textDropPrefab", Prefab<DmgTextDrop>(("duration", 0.5f))), ("textCritDropPrefab", Prefab<DmgTextPunch>(("duration", 0.5f))),
            ("textStatusTextPrefab", Prefab<StatusText>(("duration", 0.5f))));
        Mk<DropManager>("Drops", null, ("money", Prefab<CoinDropItem>()), ("health", Prefab<HealthDropItem>()), ("itemPrefab", Prefab<ItemDropItem>()), ("gumCoin", Prefab<GumCoinDropItem>()));
        EngineHost.Awaken();
    }

    /// <summary>The run's difficulty (percent per enemy level) and the stage's enemy level.</summary>
    protected void Difficulty(float hp, float rage, float cooldown, int level)
    {
        Stage.difficultyStats.HpScale = hp;
        Stage.difficultyStats.RageModeTimerScale = rage;
        Stage.difficultyStats.AttackCooldownScale = cooldown;
        Set(Stage, ("EnemyLevel", level));
    }

    /// <summary>True once RunFinish has sent the train in for the player (its door becomes usable).</summary>
    protected bool RunFinished => TrainDoor.Activated && !StaticSettings.IS_NEW_GAME;

    /// <summary>A component on a new object, with Unity's serializer defaults (events, lists, arrays, serializable classes).</summary>
    protected static T Mk<T>(string name = null, Component parent = null, params (string field, object value)[] fields) where T : Component
    {
        var go = new GameObject(name ?? typeof(T).Name);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        return On<T>(go, fields);
    }

    protected static T On<T>(GameObject go, params (string field, object value)[] fields) where T : Component
        => Set(Defaults(go.AddComponent<T>()), fields);

    protected static T Defaults<T>(T c)
    {
        for (var t = c.GetType(); t.Assembly != typeof(Component).Assembly; t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.GetValue(c) != null || f.IsDefined(typeof(NonSerializedAttribute)) || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
                var ft = f.FieldType;
                if (ft == typeof(string)) f.SetValue(c, "");
                else if (ft.IsArray) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
                else if (typeof(UnityEventBase).IsAssignableFrom(ft) || (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>))
                    || (ft.IsDefined(typeof(SerializableAttribute), false) && ft.Assembly == c.GetType().Assembly && ft.IsClass && !ft.IsAbstract && ft.GetConstructor(Type.EmptyTypes) != null))
                    f.SetValue(c, Activator.CreateInstance(ft));
            }
        return c;
    }

    /// <summary>A sound controller with an emitter for each of its emitter fields.</summary>
    protected static T Sound<T>(Component parent = null, GameObject host = null) where T : Component
        => Emitters(host != null ? On<T>(host) : Mk<T>(null, parent));

    protected static T Emitters<T>(T c) where T : Component
    {
        for (var t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (f.FieldType == typeof(StudioEventEmitter) && f.GetValue(c) == null) f.SetValue(c, c.gameObject.AddComponent<StudioEventEmitter>());
        return c;
    }

    protected static GameObject Prefab<T>(params (string field, object value)[] fields) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.AddComponent<Rigidbody2D>();
        var c = On<T>(go, fields);
        var text = go.AddComponent<TextMeshPro>();
        foreach (var f in new[] { "tm_text", "text" })
            try { EngineHost.SetField(c, f, text); } catch (MissingFieldException) { }
        EngineHost.MakePrefab(go);
        return go;
    }

    protected static AnimationClip Clip(float length) => new AnimationClip { length = length };

    protected static Animator Anim(Component host) => host.GetComponent<Animator>() ?? host.gameObject.AddComponent<Animator>();

    /// <summary>A static level box, tagged and layered as the level's tiles.</summary>
    protected static BoxCollider2D Wall(float x, float y, float w, float h, string tag = "LevelElements")
    {
        var go = new GameObject("Wall") { tag = tag, layer = WallLayer };
        go.transform.position = new Vector3(x, y, 0);
        var box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(w, h);
        return box;
    }

    /// <summary>The player as its prefab is put together, without its state machine (it stands where it is put).</summary>
    protected PlayerBehaviour Player(Vector2 at, int hp = 5)
    {
        var heart = new GameObject("Heart");
        heart.AddComponent<RectTransform>();
        new GameObject("Fill").transform.SetParent(heart.transform);
        Set(heart.AddComponent<HeartContainer>(), ("Fill", heart.transform.GetChild(0).gameObject), ("Slot", heart.transform));
        EngineHost.MakePrefab(heart);
        Mk<HealthPointsHUD>("HUD", null, ("heardContainer", heart));

        var go = new GameObject("Player") { tag = "Player" };
        go.transform.position = at;
        go.AddComponent<Rigidbody2D>().gravityScale = 0;
        go.AddComponent<CapsuleCollider2D>().size = new Vector2(0.5f, 1);
        var sr = go.AddComponent<SpriteRenderer>();
        On<PlayerAnimationHandler>(go, ("PlayerAnimator", go.AddComponent<Animator>()), ("Renderer", sr));
        var settings = ScriptableObject.CreateInstance<PlayerControlSettings>();
        var pb = On<PlayerBehaviour>(go, ("Input", go.AddComponent<PlayerInput>()), ("ControlSettings", settings));
        pb.enabled = false;
        pb.SetPlayerStats(new PlayerStats { MaxHealth = new IntType(hp), CurrentHealth = new IntType(hp), Dodge = new IntType(0) });
        On<PlayerHealth>(go, ("shader", sr), ("ps", Mk<ParticleSystem>("Death", pb)), ("_heartbeatEmitter", go.AddComponent<StudioEventEmitter>()));
        EngineHost.Frame();
        return pb;
    }

    /// <summary>A ball of the run (b_basic, damage 2) kicked along velocity; it hurts what it enters while fast.</summary>
    protected Ball Ball(Vector2 at, Vector2 velocity)
    {
        var go = new GameObject("Ball") { tag = "Ball" };
        go.transform.position = at;
        var rb = go.AddComponent<Rigidbody2D>();
        rb.gravityScale = 0;
        rb.velocity = velocity;
        go.AddComponent<CircleCollider2D>().radius = 0.25f;
        var ball = On<Ball>(go, ("ballAnimator", go.AddComponent<Animator>()), ("particleTrace", go.AddComponent<ParticleSystem>()), ("_soundController", Sound<FMODBallSoundController>()));
        ball.Stats = new BallStats(Initial, "b_basic");
        On<NormalBallDmg>(go, ("ball", ball));
        var forward = On<LANRIRIA_CollisionForward2D>(go, ("Tags", new[] { "Enemy" }));
        Wire(Get<TriggerEvent2D>(forward, "EnterTriggerEvent"), ball.EnterEnemyTrigger);
        return ball;
    }

    /// <summary>An "Enemy"-tagged enemy: body, trigger hit box, sprite and MonsterHealth as the prefab has them, plus its script.</summary>
    protected T Enemy<T>(Vector2 at, int hp = 10, params (string field, object value)[] fields) where T : Component => Enemy<T, MonsterHealth>(at, hp, fields);

    protected T Enemy<T, THealth>(Vector2 at, int hp = 10, params (string field, object value)[] fields) where T : Component where THealth : MonsterHealth
    {
        var go = Body(at, typeof(T).Name);
        var health = On<THealth>(go, ("spriteRenderers", new[] { go.GetComponent<SpriteRenderer>() }), ("FadeTimeMultiplier", 5f));
        health.maxHP = hp;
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
    protected static void Wire(UnityEvent e, UnityAction call) => UnityEventTools.AddPersistentListener(e, call);
    protected static void Wire<T>(UnityEvent<T> e, UnityAction<T> call) => UnityEventTools.AddPersistentListener(e, call);

    protected static int Hp(Health h) => Get<int>(h, "_currentHP");
}

/// <summary>Issue 11, job 28: enemy health, stun, rage and contact damage.</summary>
public class EnemyTests : EnemyTest
{
    [Fact]
    public void BallHitLowersHealthByDamageTimesMultiplier()
    {
        var health = Enemy<MonsterHealth>(new Vector2(2, 0));
        health.dmgMultiply = 1.5f;
        float? percent = null;
        Get<UnityEvent<float>>(health, "hpPercentChange").AddListener(p => percent = p);
        Ball(Vector2.zero, new Vector2(12, 0));

        EngineHost.Run(0.5f);

        Assert.Equal(7, Hp(health)); // 10 - 2 * 1.5
        Assert.Equal(0.7f, percent.Value, 3);
        Assert.Contains(All<DmgTextDrop>(), t => t.GetComponent<TextMeshPro>().text == "3");
    }

    [Theory]
    [InlineData(false, 1)]
    [InlineData(true, 0)]
    public void DeathDropsLootRaisesOnDeathAndRemovesTheEnemy(bool lootDisabled, int coins)
    {
        Difficulty(10, 0, 0, 3);
        var health = Enemy<MonsterEventHealth, MonsterEventHealth>(Vector2.zero);
        int deaths = 0, events = 0;
        Wire(Get<UnityEvent>(health, "deathEvent"), () => events += health != null ? 1 : 0);
        health.OnDeath += () => deaths++;
        Transform died = null;
        Action<Transform> seen = t => died = t;
        EnemyEvents.OnDeath += seen;
        try
        {
            EngineHost.Frame();
            if (lootDisabled) health.DisableLoot();
            health.DecreaseHealth(18, false, true); // 10 HP + 10% x level 3 squared = 19
            Assert.True(health.IsAlive);
            health.DecreaseHealth(5, false, true);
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
        var walker = Enemy<Walker>(Vector2.zero, 10, ("_walkDirection", new Vector2(2, 0)));
        var anim = Anim(walker);
        Set(walker, ("anim", anim));
        EngineHost.Frames(2);
        Assert.Equal(2, walker.GetComponent<Rigidbody2D>().velocity.x);

        walker.StunMe(1f);
        EngineHost.Run(0.5f);
        Assert.Equal((0f, 0f), (walker.GetComponent<Rigidbody2D>().velocity.x, anim.speed));
        walker.StunMe(1f); // 1 x 0.8 added, 0.5 already served: 1.3 s from now
        EngineHost.Run(1.2f);
        Assert.Equal(0, walker.GetComponent<Rigidbody2D>().velocity.x);
        EngineHost.Run(0.15f);
        Assert.Equal((2f, 1f), (walker.GetComponent<Rigidbody2D>().velocity.x, anim.speed));
    }

    [Fact]
    public void RageStartsAfterTheDifficultyScaledTimer()
    {
        Difficulty(0, 5, 0, 2); // 30 s - 5% x level 2 = 27 s
        var veins = new GameObject("Veins");
        veins.SetActive(false);
        var walker = Enemy<Walker>(Vector2.zero, 10, ("_useRageMode", true), ("_stressVeignObject", veins));
        Set(walker, ("anim", Anim(walker)));
        int raged = 0;
        Wire(Get<UnityEvent>(walker, "ragemodeStart"), () => raged++);

        EngineHost.Run(26.9f);
        Assert.Equal(0, raged);
        EngineHost.Run(0.2f);
        Assert.Equal(1, raged);
        Assert.True(veins.activeSelf);
        Assert.Equal(0.3f, walker.GetComponent<SpriteRenderer>().material.GetFloat("_ColorRampBlend"));
    }

    [Fact]
    public void PlayerInsideContactDamageLosesHealthAndIsKnockedBack()
    {
        var player = Player(new Vector2(0.5f, 0));
        var spikes = Mk<DMGByContact>("Spikes", null, ("dmg", 2), ("hitVelocity", 10f));
        spikes.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;

        EngineHost.Run(0.45f); // the contact timer starts at 0, so the first hit comes at 0.5 s
        Assert.Equal(5, player.Health.CurrentHP.Value);
        EngineHost.Run(0.1f);

        Assert.Equal(3, player.Health.CurrentHP.Value);
        Assert.Equal(new Vector2(10, 0), player.Body.velocity);
        Assert.True(player.PlayerKnockback);
        Assert.False(player.Health.Violable);
    }

    [Fact]
    public void SpawnInvincibleAndSporeHealthsIgnoreHits()
    {
        var fresh = Enemy<MonsterEventHealthInvincible, MonsterEventHealthInvincible>(Vector2.zero);
        var spores = Enemy<SporesHealth, SporesHealth>(new Vector2(5, 0));
        int hits = 0;
        Wire(Get<UnityEvent>(spores, "hitEvent"), () => hits++);
        EngineHost.Frame();

        fresh.DecreaseHealth(3, false, true);
        spores.DecreaseHealth(3, false, true);
        Assert.Equal((10, 10, 1), (Hp(fresh), Hp(spores), hits));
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
        var bomb = Mk<ExplosionDamage>("Bomb", null, ("radius", 2f), ("targetMask", (LayerMask)~0), ("startDelay", 0.3f));
        bomb.damage = 4;
        EngineHost.Frame();

        bomb.Explode();
        EngineHost.Run(0.2f);
        Assert.Equal(10, Hp(near));
        EngineHost.Run(0.2f);
        Assert.Equal((6, 10, 5), (Hp(near), Hp(far), player.Health.CurrentHP.Value));
    }

    [Fact]
    public void SlowingContactHalvesPlayerSpeedUntilItLeaves()
    {
        var player = Player(Vector2.zero);
        var goo = Mk<SpeedByContact>("Goo");
        goo.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
        EngineHost.Frames(3);
        Assert.Equal(player.ControlSettings.MaxSpeed / 2, player.MaxSpeed);
        Assert.Equal(player.ControlSettings.JumpPower / 2, player.JumpPower);
        Assert.True(Get<GameObject>(Effector.Instance, "slowEffect").activeSelf);

        player.transform.position = new Vector3(5, 0);
        EngineHost.Frames(2);
        Assert.Equal(player.ControlSettings.MaxSpeed, player.MaxSpeed);
        Assert.False(Get<GameObject>(Effector.Instance, "slowEffect").activeSelf);
    }
}
