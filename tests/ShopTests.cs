/*
 * Builds the shop stage in code and checks its vending machines, the reroll lever, buying, leaving
 * and pausing against the run save. OpenShop must run first in each test: it fills the shared
 * fields `machines`, `reRoll` and `stage` that the tests then drive. The machines' private offer
 * fields are read by name through small helpers, so those helpers can serve as LINQ selectors.
 * Whatever a purchase or the stage's leave step writes is checked both in memory and in the saved
 * run.
 */
using System.Linq;
using Databox;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// The shop stage.
/// </summary>
public class ShopTests : InventorySceneTest
{
    /// <summary>
    /// The three machines OpenShop builds; `reRoll` refills these same machines.
    /// </summary>
    VendingMachine[] machines;
    ReRollMachine reRoll;
    StageController stage;

    /// <summary>
    /// The shop stage and its inventory canvas. Stage controller and player stand as StageController.Awake leaves them
    /// (instance, saved coins, the player's stats); the train and spawning are the stage tests'.
    /// </summary>
    void OpenShop(int money, int clearedBiotopes = 0)
    {
        NewRun();
        // The list holds 0..n-1, so its length is the number of cleared biotopes; with 5 the
        // offered rarity must lie between 3 and 4.
        RunSave.GetData<IntListType>("Game", "GameRunState", "ClearedBiotopes").Value.AddRange(Enumerable.Range(0, clearedBiotopes));
        BuildInventory();
        // The object is inactive, so the added components do not run Awake; the fields Awake would
        // set are assigned by hand below.
        var asleep = new GameObject("Stage");
        asleep.SetActive(false);
        AbstractStageController.Instance = stage = Set(asleep.AddComponent<StageController>(), ("runSave", RunSave), ("coinsUI", Text()));
        stage.AddCoins(money);
        PlayerBehaviour.Instance = asleep.AddComponent<PlayerBehaviour>();
        PlayerBehaviour.Instance.SetPlayerStats(new PlayerStats(RunSave));

        var colors = Colors();
        Add<ShopHandler>(("runSave", RunSave), ("initial", Initial), ("gameSave", GameSave));
        Add<ShopInfoPopUp>(("itemNameText", Text()), ("itemRarityText", Text()), ("itemDescriptionText", Text()), ("itemCostText", Text()), ("rarityColors", colors));
        SpriteRenderer Sprite() => new GameObject("Sprite").AddComponent<SpriteRenderer>();
        // Each machine gets its own sprite and two chip backs, whose active state shows which kind
        // of item is offered.
        machines = Enumerable.Range(0, 3).Select(i => Add<VendingMachine>(("spriteRenderer", Sprite()), ("chipBack", Sprite()), ("ballChipBack", Sprite()), ("rarityColors", colors))).ToArray();
        reRoll = Add<ReRollMachine>(("vendingMachines", machines), ("reRollCost", 10), ("addAmount", 5), ("costText", Text()), ("anim", new GameObject("Lever").AddComponent<Animator>()));
        // Half a second of play lets the machines start up and take their first offers before any
        // test reads them.
        EngineHost.Run(0.5f);
    }

    /// <summary>
    /// Reads a machine's private field by name; Id, Kind and Cost wrap it for the three offer
    /// fields.
    /// </summary>
    static T Offer<T>(VendingMachine machine, string field) => EngineHost.GetField<T>(machine, field);
    static string Id(VendingMachine machine) => Offer<string>(machine, "_itemId");
    static ItemEnum Kind(VendingMachine machine) => Offer<ItemEnum>(machine, "_itemEnum");
    static int Cost(VendingMachine machine) => Offer<int>(machine, "_itemCost");

    [Fact]
    public void VendingMachinesOfferItemsFromTheTablesAtTheRarityOfTheRun()
    {
        const int low = 3, high = 4;
        OpenShop(0, 5);

        Assert.Equal(3, machines.Select(Id).Distinct().Count());
        Assert.All(machines, machine =>
        {
            int rarity = Offer<int>(machine, "_itemRarity");
            string table = TableOf(Kind(machine)), name = RunSave.GetData<StringType>(table, Id(machine), "Name").Value;
            Assert.InRange(rarity, low, high);
            Assert.Equal(rarity, Rarity(Id(machine), Kind(machine)));
            // The price is the base cost from the initial tables times rarity plus one, e.g. base
            // 4 at rarity 3 costs 16.
            Assert.Equal(Initial.GetData<IntType>(table, name, "Cost").Value * (rarity + 1), Cost(machine));
            Assert.Equal(Leveled(Id(machine), Kind(machine), rarity), Stat(Id(machine), Kind(machine)));
            // Only a ball chip shows the ball-chip back and only a character chip shows the chip
            // back; every other kind shows neither.
            Assert.Equal((Kind(machine) == ItemEnum.BallChip, Kind(machine) == ItemEnum.CharacterChip),
                (Offer<SpriteRenderer>(machine, "ballChipBack").gameObject.activeSelf, Offer<SpriteRenderer>(machine, "chipBack").gameObject.activeSelf));
        });
        // Offering an item puts nothing into the new items; only buying does.
        Assert.Empty(InventoryList("NewItems"));
    }

    [Fact]
    public void BuyingTakesTheCostAndPutsTheItemIntoTheNewItemsButNotWithTooFewCoins()
    {
        OpenShop(12);
        // The cheapest offer is taken so the 12 coins cover it.
        var machine = machines.OrderBy(Cost).First();
        int cost = Cost(machine);
        string bought = Id(machine);

        machine.BuyItem();

        var run = SavedRun();
        // Both the live coin count and the saved Money drop by the cost, e.g. a cost of 8 leaves 4
        // in each.
        Assert.Equal(new[] { 12 - cost, 12 - cost }, new[] { stage.Coins, run.GetData<IntType>("Game", "Inventory", "Money").Value });
        Assert.Equal(new[] { bought }, SavedNewItems());
        Assert.Equal(new[] { bought }, ItemsIn(NewItems).Select(i => i.ID));
        string offered = Id(machine);
        Assert.NotEqual(bought, offered);

        // Adding a negative amount leaves the coins one short of the new price, e.g. 4 coins and a
        // price of 10 add 5 to reach 9.
        stage.AddCoins(Cost(machine) - 1 - stage.Coins);
        machine.BuyItem();
        // The refused purchase leaves the offer in place and the new items at one entry.
        Assert.Equal(offered, Id(machine));
        Assert.Single(InventoryList("NewItems"));
    }

    [Fact]
    public void ReRollRefillsEveryMachineAndRaisesItsCost()
    {
        // 25 coins pay the first reroll at 10 and the second at 15; the third, at 20, finds 0
        // coins and changes nothing.
        OpenShop(25);
        var before = machines.Select(Id).ToArray();

        reRoll.ReRoll();
        reRoll.ReRoll();
        var offered = machines.Select(Id).ToArray();
        reRoll.ReRoll();
        EngineHost.Frame();

        Assert.Equal(0, stage.Coins);
        Assert.Equal("20", EngineHost.GetField<TMP_Text>(reRoll, "costText").text);
        Assert.Empty(before.Intersect(offered));
        Assert.Equal(offered, machines.Select(Id));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)] // then the last unsold ball stays, as the run's only ball, but the items after it go
    public void LeavingTheShopDeletesEveryUnsoldItem(bool runBallRemoved)
    {
        // A fixed seed makes the offers, and so whether the bought item is a ball, repeat from run
        // to run.
        Random.InitState(2);
        OpenShop(100);
        var first = machines.Select(Id).ToArray();
        machines[0].BuyItem();
        reRoll.ReRoll();
        // The unsold items are the two first offers not bought plus all three offers after the
        // reroll.
        var unsold = first.Skip(1).Concat(machines.Select(Id)).ToArray();
        var kept = InventoryList("NewItems").Single();
        // A bought ball also brings its ball chips into the save, so they count as kept entries.
        int keptEntries = 1 + (kept.itemEnum == ItemEnum.Ball ? BallChips(kept.Id).Count : 0);
        if (runBallRemoved) RunSave.RemoveEntry("Balls", CharacterList("Balls")[0]);

        stage.LeaveStage();

        var run = SavedRun();
        var tables = new[] { "Balls", "BallChips", "Chips" };
        var unsoldLeft = tables.SelectMany(t => run.GetEntriesFromTable(t).Keys).Intersect(unsold);
        Assert.True(run.EntryExists(TableOf(kept.itemEnum), first[0]));
        if (runBallRemoved)
            Assert.Equal(new[] { Assert.Single(run.GetEntriesFromTable("Balls").Keys) }, unsoldLeft);
        else
            Assert.Equal((0, 3 + keptEntries), (unsoldLeft.Count(), tables.Sum(t => run.GetEntriesFromTable(t).Count)));
    }

    [Fact]
    public void PausingClosesTheShopInventory()
    {
        OpenShop(0);
        var inventory = new GameObject("InventoryCanvas");
        var pause = Add<PauseManager>(("pauseMenu", new GameObject("Menu")));
        Add<ShopInventoryMachine>(("interactable", new GameObject("Machine").AddComponent<Interactable>()), ("inventoryCanvas", inventory));
        // One frame lets the new components start before pausing.
        EngineHost.Frame();

        pause.Pause();

        Assert.False(inventory.activeSelf);
        Assert.Equal(0f, Time.timeScale);
    }
}
