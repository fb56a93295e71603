/*
 * An inventory test base and the between-stages inventory tests. InventorySceneTest writes a new
 * run's save by calling WorldGeneration's private SetupDataBase through reflection and adds items
 * to the run's NewItems list. It builds the inventory canvas as a registered scene and drives it
 * with simulated drags and input presses. Helpers read either the in-memory RunSave or a second
 * copy loaded from its save file, so tests can tell what was saved. NewRun must come before
 * OpenInventory, and every OpenInventory loads a fresh scene that is rebuilt from the saved run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Databox;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// A new run's save and the inventory canvas of the between-stages and shop scenes, built as the scene holds them.
/// </summary>
public abstract class InventorySceneTest : GameTest
{
    /// <summary>
    /// Read on each use, so it is the input handler of the scene most recently opened.
    /// </summary>
    protected InventoryInputHandler Handler => InventoryInputHandler.instance;
    /// <summary>
    /// BuildInventory reassigns these each time the scene is built, so they always point into the
    /// current scene.
    /// </summary>
    protected InventoryContainer NewItems, BackPack, Chips, BallsPanel;

    /// <summary>The run save as a new run writes it (WorldGeneration.SetupDataBase), without the map.</summary>
    protected void NewRun()
    {
        BootSaves();
        RunSave.LoadDatabase();
        var schema = ScriptableObject.CreateInstance<DataboxSchemes>();
        // The schema is read from Data/runSaveSchema.json beside the test assembly.
        Newtonsoft.Json.JsonConvert.PopulateObject(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "runSaveSchema.json")), schema);
        var go = new GameObject("WorldGeneration");
        // Deactivating the object before adding WorldGeneration stops Unity from running its Awake
        // and Start, so only SetupDataBase acts.
        go.SetActive(false);
        var world = Set(go.AddComponent<WorldGeneration>(), ("runSave", RunSave), ("initial", Initial), ("gameSave", GameSave), ("defaultTable", DefaultTables), ("_runSaveSchema", schema));
        // The private method is called through reflection with the character "StrikerSteve", the
        // difficulty "Normal" and 0.
        typeof(WorldGeneration).GetMethod("SetupDataBase", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(world, new object[] { "StrikerSteve", "Normal", 0 });
        UnityEngine.Object.Destroy(go);
    }

    /// <summary>An item copied from the initial tables into the run's new-item list, as the shop puts a bought one.</summary>
    protected string NewItem(ItemEnum kind, string name, int rarity = 0)
    {
        // Balls and ball chips each have their own copy function; any other kind is copied as a
        // character chip, which matches TableOf.
        string id = kind == ItemEnum.Ball ? DataBoxTools.AddBallFromInitial(Initial, RunSave, name)
            : kind == ItemEnum.BallChip ? DataBoxTools.AddBallChipFromInitial(Initial, RunSave, name) : DataBoxTools.AddChipFromInitial(Initial, RunSave, name);
        // The rarity is written after the copy, over the initial table's value.
        RunSave.GetData<IntType>(TableOf(kind), id, "Rarity").Value = rarity;
        InventoryList("NewItems").Add(new ItemIdType(id, kind));
        // Saving lets the scene, which loads the run from disk, see the new item.
        RunSave.SaveDatabase();
        return id;
    }

    /// <summary>A bonus-life chip in the new items whose CharacterStat names MaxHealth, so equipping it raises MaxHealth by its count.</summary>
    protected string MaxHealthChip()
    {
        string id = NewItem(ItemEnum.CharacterChip, "c_bonuslife");
        // Replacing CharacterStat with the single MaxHealth entry makes this chip change MaxHealth
        // when equipped.
        RunSave.GetData<StringListType>("Chips", id, "CharacterStat").Value = new List<string> { "MaxHealth" };
        RunSave.SaveDatabase();
        return id;
    }

    protected DataboxObject SavedRun()
    {
        // Reading a second object loaded from RunSave's savePath shows what reached disk, unlike
        // the RunSave helpers below.
        var run = Db(RunSave.savePath, true);
        run.LoadDatabase();
        return run;
    }

    protected int SavedHealth() => SavedRun().GetData<IntType>("Game", "Character", "MaxHealth").Value;
    protected List<string> SavedNewItems() => SavedRun().GetData<ItemListType>("Game", "Inventory", "NewItems").Value.Select(i => i.Id).ToList();
    /// <summary>
    /// Single throws if no item or more than one item has the id.
    /// </summary>
    protected static InventoryAbstractItem Item(string id) => UnityEngine.Object.FindObjectsOfType<InventoryAbstractItem>().Single(i => i.ID == id);
    protected int Stat(string id, ItemEnum kind) => RunSave.GetData<IntListType>(TableOf(kind), id, "StatUpgradeValue").Value[0];
    protected int Rarity(string id, ItemEnum kind) => RunSave.GetData<IntType>(TableOf(kind), id, "Rarity").Value;

    /// <summary>The first stat of the item's initial entry raised by the given rarity steps.</summary>
    protected int Leveled(string id, ItemEnum kind, int rarity)
    {
        string table = TableOf(kind), name = RunSave.GetData<StringType>(table, id, "Name").Value;
        // For example, a base of 3 with a per-rarity gain of 2 at rarity 1 gives 5.
        return Initial.GetData<IntListType>(table, name, "StatUpgradeValue").Value[0] + rarity * Initial.GetData<IntListType>(table, name, "UpgradeValueByLevelUpRarity").Value[0];
    }

    protected List<string> BallChips(string ball) => RunSave.GetData<StringListType>("Balls", ball, "BallChip").Value;
    protected IntType CharacterStat(string key) => RunSave.GetData<IntType>("Game", "Character", key);
    protected List<string> CharacterList(string key) => RunSave.GetData<StringListType>("Game", "Character", key).Value;
    protected List<ItemIdType> InventoryList(string key) => RunSave.GetData<ItemListType>("Game", "Inventory", key).Value;
    /// <summary>
    /// Every kind other than Ball and BallChip maps to the Chips table.
    /// </summary>
    protected static string TableOf(ItemEnum kind) => kind == ItemEnum.Ball ? "Balls" : kind == ItemEnum.BallChip ? "BallChips" : "Chips";

    protected static TMP_Text Text() => new GameObject("Text").AddComponent<TextMeshProUGUI>();

    protected static RarityColors Colors()
    {
        var colors = ScriptableObject.CreateInstance<RarityColors>();
        // Six colours, one per rarity, with red rising from 0 to 1 in steps of 0.2.
        colors.colors = Enumerable.Range(0, 6).Select(i => new Color(i / 5f, 0, 0, 1)).ToArray();
        return colors;
    }

    static GameObject Ui(string name, Transform parent = null)
    {
        var go = new GameObject(name);
        go.AddComponent<RectTransform>();
        // Passing false keeps the child's local layout rather than its world position.
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    static T Prefab<T>(T component) where T : Component
    {
        EngineHost.MakePrefab(component.gameObject);
        return component;
    }

    static T Slot<T>(GameObject go, bool equipment, params ItemEnum[] types) where T : InventorySlot
    {
        go.AddComponent<Image>();
        go.AddComponent<Button>();
        // AcceptableTypes decides which item kinds a drop may place here, and EquipmentSlot marks
        // slots that equip what they hold.
        return Set(go.AddComponent<T>(), ("AcceptableTypes", types.ToList()), ("EquipmentSlot", equipment), ("slotTransform", go.transform));
    }

    static T Item<T>() where T : InventoryAbstractItem
    {
        var go = Ui(typeof(T).Name);
        go.AddComponent<CanvasGroup>();
        var item = Set(go.AddComponent<T>(), ("iconImage", go.AddComponent<Image>()), ("borderImage", Ui("Border", go.transform).AddComponent<Image>()),
            ("highlightImage", Ui("Highlight", go.transform).AddComponent<Image>()));
        // Ball items also get a MiniChipSlotsView with four small images.
        if (item is InventoryBall)
        {
            var mini = Ui("MiniSlots", go.transform);
            Set(item, ("miniSlotView", Set(mini.AddComponent<MiniChipSlotsView>(), ("minSlots", Enumerable.Range(0, 4).Select(i => Ui("m" + i, mini.transform).AddComponent<Image>()).ToArray()))));
        }
        return Prefab(item);
    }

    static T Container<T>(Transform parent, InventorySlot slotPrefab) where T : InventoryContainer =>
        Set(Ui(typeof(T).Name, parent).AddComponent<T>(), ("slotPrefab", slotPrefab));

    /// <summary>The inventory canvas: controller, input handler, info boxes, hints, insert window and the slot and item prefabs.</summary>
    protected void BuildInventory()
    {
        var canvas = Ui("Canvas");
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<CanvasScaler>();
        new GameObject("EventSystem").AddComponent<EventSystem>();
        Add<DeviceManager>(("playerInput", new GameObject("PlayerInput").AddComponent<UnityEngine.InputSystem.PlayerInput>()));
        Add<ItemDescriptionCreator>(("positiveColor", Color.green), ("negativeColor", Color.red));
        InfoBox Box(string name) => Set(Ui(name, canvas.transform).AddComponent<InfoBox>(), ("itemNameText", Text()), ("itemRarityText", Text()), ("itemDescriptionText", Text()));
        Add<InfoHandler>(("rarityColors", Colors()), ("canvasRect", canvas.transform), ("infoBox", Box("InfoBox")), ("compareInfoBox", Box("CompareBox")));
        var hints = new[] { "remove", "accept", "cancel", "move", "insert", "quickmerge", "quickequip", "extrude" };
        // Each hint name becomes the field name for a new ControlTipp, which is how a test later
        // reads the quickmerge tip.
        Add<ButtonSuggestionHandler>(hints.Select(h => (h, (object)new GameObject(h).AddComponent<ControlTipp>())).ToArray());
        Add<InventoryInputHandler>(("menuTapController", new GameObject("Tap").AddComponent<MenuTapController>()));

        // This ball-chip slot prefab is shared by the ball stats prefab and the insert window's
        // container.
        var ballChipSlot = Prefab(Slot<InventoryBallChipSlot>(Ui("BallChipSlot"), true, ItemEnum.BallChip));
        var stats = Ui("BallStats");
        var ballSlot = Slot<InventorySlot>(Ui("BallSlot", stats.transform), true, ItemEnum.Ball);
        var ballStats = Prefab(Set(stats.AddComponent<InventoryBallStats>(), ("ballSlot", ballSlot), ("chipSlotPrefab", ballChipSlot), ("chipSlotParent", Ui("Chips", stats.transform).transform)));

        NewItems = Container<NewItemContainer>(canvas.transform, Prefab(Slot<NewItemSlot>(Ui("NewItemSlot"), false, ItemEnum.Ball, ItemEnum.BallChip, ItemEnum.CharacterChip)));
        BackPack = Container<InventoryBackPackContainer>(canvas.transform, Prefab(Slot<InventorySlot>(Ui("BackPackSlot"), false, ItemEnum.Ball, ItemEnum.BallChip, ItemEnum.CharacterChip)));
        Chips = Container<InventoryContainer>(canvas.transform, Prefab(Slot<InventorySlot>(Ui("ChipSlot"), true, ItemEnum.CharacterChip)));
        // BallsPanel gets no slot prefab; BallSlot finds its ball slots among the InventorySlot
        // children under it.
        BallsPanel = Container<InventoryContainer>(canvas.transform, null);
        var panel = Ui("InsertPanel", canvas.transform);
        Add<InsertWindow>(("icon", Ui("Icon", panel.transform).AddComponent<Image>()), ("nameText", Text()), ("panel", panel),
            ("ballChipContainer", Container<InventoryContainer>(panel.transform, ballChipSlot)));
        // The controller is added last, after every container, prefab and handler it is given.
        Add<InventoryController>(("runSave", RunSave), ("initial", Initial), ("gameSave", GameSave), ("inventoryBallPrefab", Item<InventoryBall>()),
            ("inventoryBallChipPrefab", Item<InventoryBallChip>()), ("inventoryChipPrefab", Item<InventoryChip>()), ("inventoryBallInventoryPrefab", ballStats),
            ("chipsContainer", Chips), ("ballsContainer", BallsPanel), ("newItemContainer", NewItems), ("backPackContainer", BackPack),
            ("characterIcon", new GameObject("CharacterIcon").AddComponent<Image>()), ("coinCount", Text()),
            ("canvas", canvas.transform), ("btnMoveOn", new GameObject("MoveOn")));
    }

    /// <summary>Opens the between-stages inventory (a fresh scene each time).</summary>
    protected void OpenInventory()
    {
        // The scene is registered with its builder, loaded, and given two frames to build and
        // start.
        EngineHost.RegisterScene("BetweenStages", BuildInventory);
        SceneManager.LoadScene("BetweenStages");
        EngineHost.Frames(2);
    }

    protected static List<InventoryAbstractItem> ItemsIn(InventoryContainer container) =>
        container.Slots.Where(s => s != null && s.DepositItem != null).Select(s => s.DepositItem).ToList();

    /// <summary>
    /// Only slots of type BALL are counted, in child order, so i = 0 is the first ball slot.
    /// </summary>
    protected InventorySlot BallSlot(int i) => BallsPanel.GetComponentsInChildren<InventorySlot>().Where(s => s.SlotType == InventorySlotType.BALL).ElementAt(i);

    /// <summary>A mouse drag of the item onto the slot, in the order the event system sends it.</summary>
    protected static void Drag(InventoryAbstractItem item, InventorySlot slot)
    {
        // pointerDrag names the item, and the slot's position is the drop point.
        var data = new PointerEventData(EventSystem.current) { pointerDrag = item.gameObject, position = slot.transform.position };
        item.OnBeginDrag(data);
        item.OnDrag(data);
        slot.OnDrop(data);
        item.OnEndDrag(data);
    }

    /// <summary>
    /// The handler is called directly with a Performed context that has no action.
    /// </summary>
    protected static void Press(Action<InputAction.CallbackContext> handler) => handler(new InputAction.CallbackContext(null, InputActionPhase.Performed));

    protected void Press(InventorySlot slot, Action<InputAction.CallbackContext> handler)
    {
        // The slot is selected first, so the handler acts on that slot.
        slot.Select();
        Press(handler);
    }

    /// <summary>Carries an item with the move button from one slot onto another.</summary>
    protected void Move(InventorySlot from, InventorySlot to)
    {
        // The first press picks the item up; the second press puts it down on the target.
        Press(from, Handler.MoveButton);
        Press(to, Handler.MoveButton);
    }
}


/// <summary>
/// The inventory between stages.
/// </summary>
public class InventoryTests : InventorySceneTest
{
    [Fact]
    public void NewItemsOfTheRunAreRolledByLuckIntoTheNewItemSlotsAndKept()
    {
        NewRun();
        RunSave.GetData<IntType>("Game", "Inventory", "NewItemsCount").Value = 3;
        // Luck 100 and seed 5 fix the roll of the three new items.
        CharacterStat("Luck").Value = 100;
        RunSave.SaveDatabase();
        UnityEngine.Random.InitState(5);

        OpenInventory();

        var items = ItemsIn(NewItems);
        // With this seed the three rolls come out as a ball chip, a character chip and a ball, in
        // that order.
        Assert.Equal(new[] { ItemEnum.BallChip, ItemEnum.CharacterChip, ItemEnum.Ball }, items.Select(i => i.ItemType));
        Assert.Equal(items.Select(i => i.ID), SavedNewItems());
        // The count is reset to 0, so opening again rolls no further items.
        Assert.Equal(0, RunSave.GetData<IntType>("Game", "Inventory", "NewItemsCount").Value);
        // Each item is expected at rarity 1, both on screen and in the save, with its stat raised
        // by one rarity step.
        Assert.All(items, i => Assert.Equal(new[] { 1, 1, Leveled(i.ID, i.ItemType, 1) }, new[] { i.Rarity, Rarity(i.ID, i.ItemType), Stat(i.ID, i.ItemType) }));

        OpenInventory();
        // Reopening shows the same items, read back from the save.
        Assert.Equal(items.Select(i => i.ID), ItemsIn(NewItems).Select(i => i.ID));
    }

    [Fact]
    public void ItemsDroppedIntoFittingSlotsAreEquippedOthersRefusedAndMovingOutUnequips()
    {
        NewRun();
        RunSave.GetData<StringType>("Balls", CharacterList("Balls")[0], "Name").Value = "b_Wrapper"; // a wrapper alone does not let the run move on
        string chip = MaxHealthChip(), ball = NewItem(ItemEnum.Ball, "b_heavy"), ballChip = NewItem(ItemEnum.BallChip, "bc_charge");
        OpenInventory();
        var moveOn = EngineHost.GetField<GameObject>(InventoryController.instance, "btnMoveOn");
        string equipped = CharacterList("Chips")[0];
        int health = CharacterStat("MaxHealth").Value;

        // Both drops break the slot rules: a ball chip onto a character-chip slot, and an equipped
        // chip onto a ball's slot.
        Drag(Item(ballChip), Chips.Slots[1]);
        Drag(Item(equipped), Item(ball).InventorySlot);
        // The refused drops leave NewItems unchanged and the equipped chip in the first chip slot.
        Assert.Equal(new[] { chip, ball, ballChip }, InventoryList("NewItems").Select(i => i.Id));
        Assert.Same(Chips.Slots[0], Item(equipped).InventorySlot);

        Drag(Item(chip), Chips.Slots[1]);
        Drag(Item(ball), BallSlot(1));
        // The target is the chip slot that belongs to the newly equipped ball.
        Drag(Item(ballChip), BallsPanel.GetComponentsInChildren<InventoryBallChipSlot>().First(s => s.Ball.ID == ball));

        Assert.All(new[] { chip, ball, ballChip }, id => Assert.True(Item(id).IsEquipped));
        Assert.Empty(ItemsIn(NewItems));
        var run = SavedRun();
        Assert.Empty(SavedNewItems());
        Assert.Contains(chip, run.GetData<StringListType>("Game", "Character", "Chips").Value);
        Assert.Contains(ball, run.GetData<StringListType>("Game", "Character", "Balls").Value);
        Assert.Equal(new[] { ballChip }, run.GetData<StringListType>("Balls", ball, "BallChip").Value);
        // Equipping the MaxHealth chip saves MaxHealth one higher.
        Assert.Equal(health + 1, SavedHealth());
        // With a real ball equipped, the move-on button is shown.
        Assert.True(moveOn.activeSelf);

        Drag(Item(chip), BackPack.Slots[0]);
        Drag(Item(ball), BackPack.Slots[1]);

        Assert.False(Item(chip).IsEquipped || Item(ball).IsEquipped || moveOn.activeSelf);
        Assert.Equal(health, SavedHealth());
        // Dragging into the backpack unequips the items and lists them under Storage in that
        // order.
        Assert.Equal(new[] { chip, ball }, InventoryList("Storage").Select(i => i.Id));
        Assert.DoesNotContain(chip, CharacterList("Chips"));
        Assert.DoesNotContain(ball, CharacterList("Balls"));
        // An unequipped ball keeps its own chip, but its chip slots leave the panel.
        Assert.Equal(new[] { ballChip }, BallChips(ball));
        Assert.DoesNotContain(BallsPanel.GetComponentsInChildren<InventoryBallChipSlot>(), s => s.Ball.ID == ball);
    }

    [Fact]
    public void EqualItemsMergeIntoTheNextRarityAndAnEquippedOneGivesTheCharacterItsNewStats()
    {
        NewRun();
        string equipped = CharacterList("Chips")[0];
        string a = MaxHealthChip(), b = MaxHealthChip(), c = MaxHealthChip(), d = MaxHealthChip();
        OpenInventory();
        int health = CharacterStat("MaxHealth").Value;

        // a merges into b; d is equipped first, and then c merges into it.
        Move(Item(a).InventorySlot, Item(b).InventorySlot);
        Drag(Item(d), Chips.Slots[1]);
        Move(Item(c).InventorySlot, Item(d).InventorySlot);
        // Thirty frames give the merges time to finish.
        EngineHost.Frames(30);

        Assert.All(new[] { b, d }, id => Assert.Equal(new[] { 1, 1, Leveled(id, ItemEnum.CharacterChip, 1) },
            new[] { Item(id).Rarity, Rarity(id, ItemEnum.CharacterChip), Stat(id, ItemEnum.CharacterChip) }));
        // The equipped chip's first stat and its merge together save MaxHealth two above the
        // starting value.
        Assert.Equal(health + 2, SavedHealth());
        // Only the starting chip and the two merge results remain in the Chips table.
        Assert.Equal(new[] { equipped, b, d }, RunSave.GetEntriesFromTable("Chips").Keys);
        Assert.Equal(new[] { b }, InventoryList("NewItems").Select(i => i.Id));
        Assert.Equal(new[] { b }, ItemsIn(NewItems).Select(i => i.ID));
    }

    [Theory]
    [InlineData(4, true)]
    [InlineData(1, false)]
    public void ItemsAtTheTopRarityOrNotMergeableDoNotMerge(int rarity, bool mergeable)
    {
        NewRun();
        string a = NewItem(ItemEnum.BallChip, "bc_charge", rarity), b = NewItem(ItemEnum.BallChip, "bc_charge", rarity);
        foreach (var id in new[] { a, b }) RunSave.GetData<BoolType>("BallChips", id, "IsMergable").Value = mergeable;
        RunSave.SaveDatabase();
        OpenInventory();

        Move(Item(a).InventorySlot, Item(b).InventorySlot);
        Press(Item(a).InventorySlot, Handler.QuickMergeButton);
        EngineHost.Frames(30);

        // The move that cannot merge swaps the two items, and the quick merge changes nothing.
        Assert.Equal(new[] { b, a }, ItemsIn(NewItems).Select(i => i.ID));
        Assert.All(new[] { a, b }, id => Assert.Equal(rarity, Rarity(id, ItemEnum.BallChip)));
    }

    [Fact]
    public void MergingBallsGivesThePartnersChipsToTheNewItems()
    {
        NewRun();
        // The new b_basic ball comes with exactly one chip of its own.
        string kept = CharacterList("Balls")[0], other = NewItem(ItemEnum.Ball, "b_basic"), chip = BallChips(other).Single();
        OpenInventory();

        Move(Item(other).InventorySlot, Item(kept).InventorySlot);
        EngineHost.Frames(30);

        // The kept ball rises to rarity 1 with its stat raised one step, and the other ball's
        // entry is deleted.
        Assert.Equal(new[] { 1, Leveled(kept, ItemEnum.Ball, 1) }, new[] { Item(kept).Rarity, Stat(kept, ItemEnum.Ball) });
        Assert.False(RunSave.EntryExists("Balls", other));
        // The partner's chip goes to the new items, both on screen and in the save.
        Assert.Equal(new[] { chip }, ItemsIn(NewItems).Select(i => i.ID));
        Assert.Equal(new[] { chip }, SavedNewItems());
    }

    [Fact]
    public void TheInputHandlerMovesQuickMergesQuickEquipsAndRemoves()
    {
        NewRun();
        string a = NewItem(ItemEnum.BallChip, "bc_charge"), b = NewItem(ItemEnum.BallChip, "bc_charge"), chip = MaxHealthChip();
        // The chip is marked as not mergeable, for the quick merge near the end.
        RunSave.GetData<BoolType>("Chips", chip, "IsMergable").Value = false;
        RunSave.SaveDatabase();
        OpenInventory();
        string ball = CharacterList("Balls")[0], ballChip = BallChips(ball)[0];
        int health = CharacterStat("MaxHealth").Value;

        Move(Item(chip).InventorySlot, BackPack.Slots[2]);
        Assert.Equal(new[] { chip }, InventoryList("Storage").Select(i => i.Id));
        // Quick merge joins a into b, deleting a and leaving b at rarity 1.
        Press(Item(a).InventorySlot, Handler.QuickMergeButton);
        // Quick equip adds b to the first ball, after that ball's own chip.
        Press(Item(b).InventorySlot, Handler.QuickEquipButton);
        // Quick equip takes the chip out of Storage and into the second chip slot, raising
        // MaxHealth by 1.
        Press(Item(chip).InventorySlot, Handler.QuickEquipButton);
        EngineHost.Frames(30);

        Assert.False(RunSave.EntryExists("BallChips", a));
        Assert.Equal(1, Item(b).Rarity);
        Assert.Equal(new[] { ballChip, b }, BallChips(ball));
        Assert.Same(Chips.Slots[1], Item(chip).InventorySlot);
        Assert.Empty(InventoryList("Storage"));
        Assert.Equal(health + 1, CharacterStat("MaxHealth").Value);
        Press(Item(chip).InventorySlot, Handler.QuickMergeButton); // it cannot merge: it stays equipped
        EngineHost.Frames(30);
        Assert.Equal((Chips.Slots[1], health + 1), (Item(chip).InventorySlot, CharacterStat("MaxHealth").Value));
        Assert.False(EngineHost.GetField<ControlTipp>(ButtonSuggestionHandler.instance, "quickmerge").gameObject.activeSelf); // nor is it offered

        // Remove deletes the chip's entry, drops it from the character and saves MaxHealth back at
        // its start.
        Press(Item(chip).InventorySlot, Handler.RemoveButton);
        EngineHost.Frames(30);
        Assert.False(RunSave.EntryExists("Chips", chip));
        Assert.DoesNotContain(chip, CharacterList("Chips"));
        Assert.Equal(health, SavedHealth());
    }

    [Fact]
    public void ACarriedBallOverAnEmptySlotOpensNoInsertWindowAndDeselectingPutsItBack()
    {
        NewRun();
        string spare = NewItem(ItemEnum.Ball, "b_heavy");
        OpenInventory();
        var slot = Item(spare).InventorySlot;

        Press(slot, Handler.MoveButton);
        // Pressing insert over an empty backpack slot while carrying a ball leaves the insert
        // window closed.
        Press(BackPack.Slots[2], Handler.InsertButton); // the insert hint is shown for the carried ball
        Assert.False(InsertWindow.instance.GetOpen());
        Handler.DeselectAll();
        Press(Handler.QuickMergeButton);
        // After deselecting, a quick merge with nothing selected clears the carried state and the
        // ball is back in its slot.
        Assert.False(Handler.itemOnMove);
        Assert.Same(slot, Item(spare).InventorySlot);
    }

    [Fact]
    public void RemovingABallDeletesItAndItsChipsButNeverTheLastBall()
    {
        NewRun();
        string spare = NewItem(ItemEnum.Ball, "b_heavy");
        OpenInventory();
        string ball = CharacterList("Balls")[0], chip = BallChips(ball)[0];

        // The first ball can be removed because the spare still exists; the spare, now the last
        // ball, is refused.
        Press(BallSlot(0), Handler.RemoveButton);
        Press(Item(spare).InventorySlot, Handler.RemoveButton);
        EngineHost.Frames(30);

        var run = SavedRun();
        Assert.False(run.EntryExists("Balls", ball) || run.EntryExists("BallChips", chip));
        // The removed ball and its chip leave the saved run, and the character's ball list is
        // empty.
        Assert.Empty(run.GetData<StringListType>("Game", "Character", "Balls").Value);
        Assert.True(run.EntryExists("Balls", spare));

        // A new b_Wrapper ball is added to test whether a wrapper counts as another ball.
        RunSave.GetData<StringType>("Balls", DataBoxTools.AddBallFromInitial(Initial, RunSave, "b_basic"), "Name").Value = "b_Wrapper";
        Press(Item(spare).InventorySlot, Handler.RemoveButton); // a wrapper left alone is no real ball either
        Assert.True(RunSave.EntryExists("Balls", spare));
    }
}
