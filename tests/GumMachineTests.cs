/*
 * Builds the hub's gum machine scene for tests and checks its purchase rules against the game
 * save. HubTest wires the machine to a capsule prefab, a UI popup, an inactive swirl zone and a
 * huge trigger zone whose forwarder passes capsule enter and exit events to the machine, then runs
 * one frame. Tests boot the saves first, edit the locked lists or the coin count, build the
 * machine, and call PullLever, which waits long enough for the purchase to finish. Results are
 * read from the save in memory or reloaded from its file, from the cost text and from the popup.
 */
using System.Collections.Generic;
using System.Linq;
using AlvoLio.Tools;
using Databox;
using FMODUnity;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Scene building on top of the enemy stage (stage controller, effector, damage texts, player and
/// ball builders): UI objects, and the hub's gum machine as its scene puts it together.
/// </summary>
public abstract class HubTest : EnemyTest
{
    /// <summary>
    /// Filled in by BuildGumMachine so tests can reach the machine, its popup and the machine's
    /// interactable afterwards.
    /// </summary>
    protected GumMachine Machine;
    protected GumMachinePopup Popup;
    protected GameObject MachineInteractable;

    protected HubTest()
    {
        // The scene's device manager, asleep: the train door's prompt unsubscribes from it when a scene unloads.
        DeviceManager.instance = Mk<DeviceManager>(null, Go(null, false).transform);
    }

    /// <summary>A UI component (on a RectTransform) with serializer defaults and the given fields.</summary>
    protected static T Ui<T>(params (string field, object value)[] fields) where T : Component
        => On<T>(new GameObject(typeof(T).Name, typeof(RectTransform)), fields);

    /// <summary>
    /// SetParent keeps local coordinates, so a child starts at its parent's position; the active
    /// state is applied after parenting.
    /// </summary>
    protected static GameObject Go(Component parent = null, bool active = true)
    {
        var go = new GameObject("Child");
        if (parent != null) go.transform.SetParent(parent.transform, false);
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// Returns the list held in the save's GameProgression table for the entry; the price test adds
    /// to it and the last-item test clears it before the machine is built.
    /// </summary>
    protected static List<string> Locked(DataboxObject save, string entry)
        => save.GetData<StringListType>(DataTable_KEYS.GameProgression.TableName, entry, "Locked").Value;

    protected static List<string> Unlocked(DataboxObject save, string entry)
        => save.GetData<StringListType>(DataTable_KEYS.GameProgression.TableName, entry, "Unlocked").Value;

    /// <summary>
    /// The hub's gum machine after the saves are booted: capsules drop into a trigger zone that forwards to the machine,
    /// the popup with its UI capsule, and the player's input. Coins are set in the game save first.
    /// </summary>
    protected GumMachine BuildGumMachine(int coins)
    {
        DataBoxTools.GetGumCoins(GameSave).Value = coins;
        Mk<PlayerInput>();

        // The capsule template floats with gravity scale 0 and carries the renderers and the
        // inactive child objects; the purchase test later sees its interactable switched on.
        var capsule = new GameObject("Capsule");
        capsule.AddComponent<Rigidbody2D>().gravityScale = 0;
        capsule.AddComponent<CircleCollider2D>().radius = 0.3f;
        Set(capsule.AddComponent<GumMachineCapsule>(), ("itemRenderer", Mk<SpriteRenderer>(null, capsule.transform)),
            ("bottomCapsuleRenderer", Mk<SpriteRenderer>(null, capsule.transform)), ("ballChipBackground", Go(capsule.transform, false)),
            ("chipBackground", Go(capsule.transform, false)), ("interactable", Go(capsule.transform, false)));
        EngineHost.MakePrefab(capsule);

        var ui = Ui<UIGumMachineCapsule>(("capsuleBGImage", Ui<Image>()), ("ballChipBackground", Go()), ("chipBackground", Go()),
            ("itemImage", Ui<Image>()), ("capsuleTopImage", Ui<Image>()), ("capsuleBottomImage", Ui<Image>()));
        // The UI capsule points at its own transform.
        Set(ui, ("uiCapsule", ui.transform));
        Popup = Ui<GumMachinePopup>(("container", Go()), ("itemText", Ui<TextMeshProUGUI>()), ("unlockText", Ui<TextMeshProUGUI>()),
            ("uiGMC", ui), ("itemVFX", Go()), ("itemVFX2", Go()), ("unlockBackgroundImage", Ui<Image>()));

        var swirl = Go(null, false);
        var swirlZone = swirl.AddComponent<BoxCollider2D>();
        swirlZone.isTrigger = true;
        swirlZone.size = new Vector2(20, 20);
        swirl.AddComponent<SwirlForce>();
        MachineInteractable = Go();
        Machine = Mk<GumMachine>(null, null, ("capsuleBottoms", new Sprite[1]), ("capsulePrefab", capsule.GetComponent<GumMachineCapsule>()),
            ("capsuleSpawnPoint", Go().transform), ("gumCoinsText", Mk<TextMeshPro>()), ("costText", Mk<TextMeshPro>()), ("swirlObject", swirl),
            ("konfetti", Mk<ParticleSystem>()), ("lever", Go().transform), ("pulledCapsuleSpawnPoint", Go().transform), ("gumMachinePopup", Popup),
            ("gameSave", GameSave), ("initial", Initial), ("interactable", MachineInteractable), ("stageCenter", Go().transform),
            ("e_machineNoise", Mk<StudioEventEmitter>()));
        Machine.transform.position = new Vector3(0, -1, 0);
        EngineHost.GetField<Transform>(Machine, "pulledCapsuleSpawnPoint").position = new Vector3(3, -2, 0);

        // The forwarder accepts Untagged colliders and its box is 1e5 units wide, so every
        // untagged capsule anywhere in the scene counts as entering the machine's zone.
        var zone = Mk<LANRIRIA_CollisionForward2D>(null, null, ("Tags", new[] { "Untagged" }));
        var box = zone.gameObject.AddComponent<BoxCollider2D>();
        box.isTrigger = true;
        box.size = new Vector2(1e5f, 1e5f);
        UnityEventTools.AddPersistentListener(EngineHost.GetField<TriggerEvent2D>(zone, "EnterTriggerEvent"), Machine.OnCapsuleEnter);
        UnityEventTools.AddPersistentListener(EngineHost.GetField<TriggerEvent2D>(zone, "ExitTriggerEvent"), Machine.OnCapsuleExit);
        // One frame lets the machine start and set its cost text; the price theory reads that text
        // right after this returns.
        EngineHost.Frame();
        return Machine;
    }

    /// <summary>
    /// The price shown on the machine's cost text, as a string.
    /// </summary>
    protected string Cost => EngineHost.GetField<TMP_Text>(Machine, "costText").text;

    /// <summary>The player pulls the lever (the machine's interactable fires both), then the purchase runs after the swirl.</summary>
    protected void PullLever()
    {
        // Both calls are made in this order, then 6.6 s of simulated time covers the swirl and the
        // purchase.
        Machine.ShakeCapsules();
        Machine.SwirlStart();
        EngineHost.Run(6.6f);
    }
}

/// <summary>The gum machine.</summary>
public class GumMachineTests : HubTest
{
    public GumMachineTests()
    {
        // A fixed seed makes the random choices repeatable between runs.
        UnityEngine.Random.InitState(5);
        // Every test starts from booted saves, so the locked lists hold their initial entries.
        BootSaves();
    }

    [Fact]
    public void BuyingTakesThePriceUnlocksOneLockedItemAndOpensItsCapsule()
    {
        // All locked entries across the three tables before buying, so the one that gets unlocked
        // can be found afterwards.
        var before = Locked(GameSave, "Balls").Concat(Locked(GameSave, "BallChips")).Concat(Locked(GameSave, "CharChips")).ToList();
        BuildGumMachine(coins: 5);
        EngineHost.Run(1.5f);
        // After 1.5 s three capsules are in the machine and the price reads 4, so 5 coins are
        // enough.
        Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<GumMachineCapsule>().Length);
        Assert.Equal("4", Cost);

        PullLever();

        // A fresh DataboxObject loaded from the same file shows what was written to disk: 5 minus
        // 4 leaves 1 coin, and exactly one formerly locked entry is now unlocked and gone from the
        // locked lists.
        var saved = Db(GameSave.savePath, true);
        saved.LoadDatabase();
        Assert.Equal(1, DataBoxTools.GetGumCoins(saved).Value);
        var unlocked = before.Where(e => Unlocked(saved, "Balls").Concat(Unlocked(saved, "BallChips")).Concat(Unlocked(saved, "CharChips")).Contains(e)).ToList();
        var entry = Assert.Single(unlocked);
        Assert.DoesNotContain(entry, Locked(saved, "Balls").Concat(Locked(saved, "BallChips")).Concat(Locked(saved, "CharChips")));
        Assert.False(MachineInteractable.activeSelf);

        // The capsule pops out; once its interactable is on, the player pushes it open.
        var capsules = UnityEngine.Object.FindObjectsOfType<GumMachineCapsule>();
        // Only the capsule carrying the bought entry is exempt from the upward-speed check.
        var capsule = capsules.Single(c => c.UnlockEntry == entry);
        Assert.All(capsules.Where(c => c != capsule), c => Assert.True(c.GetComponent<Rigidbody2D>().velocity.y > 20)); // the swirl lifted them
        // One second later the capsule can be used; opening it and waiting 4 s shows the popup
        // with the entry's name, plays the confetti and hides the capsule, and another 4 s closes
        // the popup and turns the machine's interactable back on.
        EngineHost.Run(1f);
        Assert.True(EngineHost.GetField<GameObject>(capsule, "interactable").activeSelf);
        capsule.OpenPopup();
        EngineHost.Run(4f);
        Assert.True(EngineHost.GetField<GameObject>(Popup, "container").activeSelf);
        Assert.Equal(entry, EngineHost.GetField<TMP_Text>(Popup, "itemText").text);
        Assert.True(EngineHost.GetField<ParticleSystem>(Machine, "konfetti").isPlaying);
        Assert.False(capsule.gameObject.activeSelf);
        EngineHost.Run(4f);
        Assert.False(EngineHost.GetField<GameObject>(Popup, "container").activeSelf);
        Assert.True(MachineInteractable.activeSelf);
    }

    [Fact]
    public void TooFewCoinsChangeNothing()
    {
        // With three locked items the price is 4, so 3 coins are refused; coins and all three
        // locked lists stay as they were, and the refusal is logged once per pull.
        BuildGumMachine(coins: 3);
        EngineHost.Run(1.5f);
        PullLever();
        PullLever(); // refused the same way, and its machine noise stops

        Assert.Equal(3, DataBoxTools.GetGumCoins(GameSave).Value);
        Assert.Equal(new[] { "b_heavy" }, Locked(GameSave, "Balls"));
        Assert.Equal(new[] { "bc_charge" }, Locked(GameSave, "BallChips"));
        Assert.Equal(new[] { "c_bonuslife" }, Locked(GameSave, "CharChips"));
        Assert.Equal(2, Debug.Messages.Count(m => m == "Log: Not enough GumCoins!"));
        Assert.False(EngineHost.GetField<StudioEventEmitter>(Machine, "e_machineNoise").IsPlaying());
    }

    [Theory]
    [InlineData(9, "4")]
    [InlineData(10, "3")]
    [InlineData(19, "3")]
    [InlineData(20, "2")]
    [InlineData(29, "2")]
    [InlineData(30, "1")]
    public void PriceFollowsTheStockLeft(int stock, string cost)
    {
        // Worked case for stock 9: Balls starts with one entry, so b_3 to b_8 are added, each with
        // a sprite entry in the initial table, giving 7 balls plus one ball chip and one char
        // chip, 9 locked items priced 4.
        var balls = Locked(GameSave, "Balls");
        for (int i = balls.Count + 2; i < stock; i++)
        {
            balls.Add("b_" + i);
            Initial.AddData("Balls", "b_" + i, "Sprite", new SpriteType { resourcePath = "" });
        }
        BuildGumMachine(coins: 0);
        Assert.Equal(cost, Cost);
    }

    [Fact]
    public void BuyingTheLastItemRaisesOnEmptyAndKeepsTheMachineOff()
    {
        // Emptying two lists leaves one locked char chip, so a single purchase empties the
        // machine.
        Locked(GameSave, "Balls").Clear();
        Locked(GameSave, "BallChips").Clear();
        BuildGumMachine(coins: 9);
        int empty = 0, unlocked = 0;
        Machine.OnEmpty += () => empty++;
        Machine.OnItemUnlocked += () => unlocked++;
        EngineHost.Run(1f);

        PullLever();
        // That purchase raises OnItemUnlocked and OnEmpty once each, appends c_bonuslife to the
        // unlocked char chips, and takes 4 of the 9 coins.
        Assert.Equal((1, 1), (empty, unlocked));
        Assert.Equal(new[] { "c_shield", "c_bonuslife" }, Unlocked(GameSave, "CharChips"));
        Assert.Equal(5, DataBoxTools.GetGumCoins(GameSave).Value);
        EngineHost.Run(5f);
        // With nothing left, the machine's interactable stays off even 5 s later.
        Assert.False(MachineInteractable.activeSelf);
    }
}
