/*
 * Builds an inventory screen from the run save database and keeps that database in step with what
 * the player does on the screen. Start reads the character entry, then fills the new-item area,
 * the backpack, the equipped chips, the coin label, the character icon and the equipped ball
 * panels. The new-item area is either rebuilt from a stored list or rolled fresh at random. Later
 * moves go through SwitchItemLocation, which takes an item's id out of the list behind its old
 * slot, adds it to the list behind the new one and saves. Removal, level-ups, stat changes, merge
 * highlighting and quick-equip lookups all share the one runSave object; Remove, ApplyStats and
 * LevelUpItem do nothing when the inventory is flagged non-interactable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Databox;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scene component reached through the static instance. It owns the mapping between slot kinds and
/// the lists stored in runSave, and it creates every item object shown in the inventory.
/// </summary>
public class InventoryController : MonoBehaviour
{
    /// <summary>
    /// When true the screen is display-only. Equipped balls stop blocking raycasts, nothing is
    /// selected on start, and SetSelectedItem, Remove, ApplyStats and LevelUpItem return at once.
    /// </summary>
    public bool nonInteractableInventory;

    /// <summary>
    /// Exposes the area holding freshly rolled or carried-over new items; ClearTempContainer
    /// empties it into the backpack.
    /// </summary>
    public InventoryContainer NewItemContainer { get => newItemContainer; }

    /// <summary>
    /// Database for the current run. Every table read and write in this class goes through it, and
    /// its SaveDatabase call is what persists changes.
    /// </summary>
    [SerializeField] DataboxObject runSave;
    /// <summary>
    /// initial and gameSave are only handed on to the DataBoxTools random-unlock helpers. Awake
    /// loads initial but does not load gameSave.
    /// </summary>
    [SerializeField] DataboxObject initial;
    [SerializeField] DataboxObject gameSave;

    /// <summary>
    /// Prefabs cloned by InitItem and Start. The prefab passed must match the ItemEnum given,
    /// because LoadChips and InitBallChipsForBall cast the result to the concrete item type.
    /// </summary>
    [SerializeField] private InventoryBall inventoryBallPrefab;
    [SerializeField] private InventoryBallChip inventoryBallChipPrefab;
    [SerializeField] private InventoryChip inventoryChipPrefab;
    [SerializeField] private InventoryBallStats inventoryBallInventoryPrefab;
    /// <summary>
    /// chipsContainer holds equipped character chips. ballsContainer holds one stats panel per ball
    /// slot, and FindQuickEquipSlot searches it for ball and ball chip slots. newItemContainer
    /// holds new items, and backPackContainer holds stored items.
    /// </summary>
    [SerializeField] private InventoryContainer chipsContainer;
    [SerializeField] private InventoryContainer ballsContainer;
    [SerializeField] private InventoryContainer newItemContainer;
    [SerializeField] private Image characterIcon;
    [SerializeField] private InventoryBackPackContainer backPackContainer;
    [SerializeField] private TMP_Text coinCount;

    /// <summary>
    /// Handed to every item through its Init call.
    /// </summary>
    [SerializeField] private Transform canvas;

    /// <summary>
    /// Active only while at least one equipped ball has a stored name without "wrapper";
    /// CheckEquipped toggles it.
    /// </summary>
    [SerializeField] private GameObject btnMoveOn;

    /// <summary>
    /// Character row of the game table, fetched at the top of Start. ApplyStats and RemoveStats
    /// change its stat values directly, so they rely on Start having run first.
    /// </summary>
    DataboxObject.DatabaseEntry characterEntry;

    /// <summary>
    /// Set by the first controller to wake; a later controller leaves it pointing at the first one.
    /// </summary>
    public static InventoryController instance;

    /// <summary>
    /// Item arrays refilled by FindObjectsOfType in FindMergable and TurnHighlightOff. They hold
    /// only the result of the last search, not a running registry.
    /// </summary>
    InventoryBallChip[] ballchipEntries;
    InventoryChip[] chipEntries;
    InventoryBall[] ballEntries;

    /// <summary>
    /// Loads both databases before any Start runs, so Start and other components can read them. The
    /// databaseLoaded checks skip the load when a database is already in memory.
    /// </summary>
    private void Awake()
    {
        if (instance == null )
        {
            instance = this;
        }
        if (!runSave.databaseLoaded)
            runSave.LoadDatabase();
        if (!initial.databaseLoaded)
            initial.LoadDatabase();
    }

    /// <summary>
    /// characterEntry is read first because later stat changes use it. The new-item and backpack
    /// areas are filled before the selection step at the end looks at their slots.
    /// </summary>
    private void Start()
    {
            // Fetched before the loaders run.
            characterEntry = runSave.GetEntryFromTable(DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName);
            // LoadNewItems may roll and save new items before the backpack is built.
            LoadNewItems();
            LoadBackPack();
            LoadChips();
            // The coin label is optional; Unity's object-to-bool conversion skips the update when
            // no label is assigned.
            if (!!coinCount)
            {
                coinCount.text = runSave.GetData<IntType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Game.Inventory.EntryName, DataTable_KEYS.Game.Inventory._Money).Value.ToString();
            }
        characterIcon.sprite = runSave.GetData<SpriteType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName, DataTable_KEYS.Character._Sprite).Load();

        List<string> ballIds = runSave.GetData<StringListType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName, DataTable_KEYS.Character._Balls).Value;

        // One stats panel is made for every ball slot the character has, and only the first
        // ballIds.Count panels get a ball. For example, maxBallCount 4 with two equipped ids gives
        // four panels, two filled and two empty. Ids beyond maxBallCount get no panel.
        int maxBallCount = runSave.GetData<IntType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName, DataTable_KEYS.Character._MaxBallCount).Value;
            for (int i = 0; i < maxBallCount; i++)
            {
                InventoryBallStats inventoryBallStats = Instantiate(inventoryBallInventoryPrefab, Vector3.zero, Quaternion.identity, ballsContainer.transform);
                inventoryBallStats.Init();
                if (i < ballIds.Count)
                {
                    // The ball is created without a parent and handed to its panel through SetBall
                    // rather than Deposit.
                    InventoryBall ball = Instantiate(inventoryBallPrefab, Vector3.zero, Quaternion.identity);
                    Sprite ballSprite = runSave.GetData<SpriteType>(DataTable_KEYS.Balls.TableName, ballIds[i], DataTable_KEYS.Balls.Ball._Sprite).Load();
                    string ballTitle = runSave.GetData<StringType>(DataTable_KEYS.Balls.TableName, ballIds[i], DataTable_KEYS.Balls.Ball._Name).Value;
                    ballTitle = LocalizeString.GetBallsLocalization(ballTitle);
                    int rarity = runSave.GetData<IntType>(DataTable_KEYS.Balls.TableName, ballIds[i], DataTable_KEYS.Balls.Ball._Rarity).Value;
                    string ballDescription = runSave.GetData<StringType>(DataTable_KEYS.Balls.TableName, ballIds[i], DataTable_KEYS.Balls.Ball._Description).Value;
                    int weight = runSave.GetData<IntType>(DataTable_KEYS.Balls.TableName, ballIds[i], DataTable_KEYS.Balls.Ball._Weight).Value;
                    int maxChipCount = runSave.GetData<IntType>(DataTable_KEYS.Balls.TableName, ballIds[i], DataTable_KEYS.Balls.Ball._MaxChipCount).Value;
                    List<string> statNames = runSave.GetData<StringListType>(DataTable_KEYS.Balls.TableName, ballIds[i], DataTable_KEYS.Balls.Ball._StatNames).Value;
                    List<int> statUpVal = runSave.GetData<IntListType>(DataTable_KEYS.Balls.TableName, ballIds[i], DataTable_KEYS.Balls.Ball._StatUpgradeValue).Value;
                    ballDescription = LocalizeString.GetBallsLocalization(ballDescription);
                    // Same fields and description building as the Ball case of InitItem: localized
                    // text expanded with stat names, upgrade values, weight and chip capacity.
                    ballDescription = ItemDescriptionCreator.instance.GetBallDescription(ballDescription, statNames, statUpVal, weight, maxChipCount);
                    bool isMergable = runSave.GetData<BoolType>(DataTable_KEYS.Balls.TableName, ballIds[i], DataTable_KEYS.Balls.Ball._IsMergable).Value;
                    ball.Init(ballTitle, rarity, ballSprite, ItemEnum.Ball, ballIds[i], ballDescription, canvas, isMergable);
                    inventoryBallStats.SetBall(ball);

                   // With blocksRaycasts off, pointer events pass through the ball.
                   if (nonInteractableInventory) ball.GetComponent<CanvasGroup>().blocksRaycasts=false;
                }
            }
        // Picks the first new-item slot when any exist, otherwise the first backpack slot. The
        // backpack therefore needs at least one slot when no new items exist. Info boxes are set
        // up 0.2 seconds later.
        if (!nonInteractableInventory)
        {
            if (newItemContainer.Slots!=null && newItemContainer.Slots.Count > 0)
            {
                newItemContainer.Slots[0].Select();
            }
            else
            {
                backPackContainer.Slots[0].Select();
            }
            InfoHandler.instance.InitInfoboxesAfterSeconds(0.2f);
        }   
    }
    /// <summary>
    /// Sets the EventSystem selection to the first new-item slot, else to the first backpack slot,
    /// else leaves it unchanged. Unlike Start, this checks the backpack count before indexing.
    /// </summary>
    public void SetSelectedItem()
    {
        if (nonInteractableInventory)
            return;
        if (newItemContainer.Slots.Count>0)
            {
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(newItemContainer.Slots[0].gameObject);
            }
            else if (backPackContainer.Slots.Count>0)
            {
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(backPackContainer.Slots[0].gameObject);
            }
    }

    /// <summary>
    /// Invoke finds the method by its name string, so renaming SetSelectedItem breaks this call
    /// without a compile error. The selection happens 0.3 seconds later.
    /// </summary>
    public void DelayedSetSelected()
    {
        Invoke("SetSelectedItem", 0.3f);
    }

    /// <summary>
    /// Works in two modes. When the stored new-item list is non-empty, those exact items are
    /// rebuilt in order with no new rolls and no save. Otherwise _NewItemsCount items are rolled,
    /// recorded in that list and saved.
    /// </summary>
    public void LoadNewItems()
    {
        List<ItemIdType> newItems = runSave.GetData<ItemListType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Game.Inventory.EntryName, DataTable_KEYS.Game.Inventory._NewItems).Value;

        if (newItems.Count > 0)
        {
            Debug.Log("LoadNewItems existing items");
            // The container is sized to the stored list, so slot i receives list entry i.
            newItemContainer.Init(newItems.Count);
            InventoryAbstractItem item = null;
            for (int i = 0; i < newItems.Count; i++)
            {
                // Each stored entry carries its kind, which picks both the prefab and the table
                // InitItem reads.
                switch (newItems[i].itemEnum)
                {
                    case ItemEnum.Ball:
                        item = InitItem(ItemEnum.Ball, inventoryBallPrefab, newItemContainer.Slots[i].transform, newItems[i].Id);
                        break;
                    case ItemEnum.BallChip:
                        item = InitItem(ItemEnum.BallChip, inventoryBallChipPrefab, newItemContainer.Slots[i].transform, newItems[i].Id);
                        break;
                    case ItemEnum.CharacterChip:
                        item = InitItem(ItemEnum.CharacterChip, inventoryChipPrefab, newItemContainer.Slots[i].transform, newItems[i].Id);
                        break;
                    default:
                        Debug.LogError($"{newItems[i].itemEnum} not implemented!");
                        break;
                }
                item.Deposit(newItemContainer.Slots[i].transform, newItemContainer.Slots[i]);
            }
        }
        else
        {
            Debug.Log("LoadNewItems new Items");
            // Example: a stored count of 3 gives a three-slot container and three rolls.
            int newItemsCount = runSave.GetData<IntType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Game.Inventory.EntryName, DataTable_KEYS.Game.Inventory._NewItemsCount).Value;
            newItemContainer.Init(newItemsCount);
            // The number of cleared biotopes and the character's luck set how far a mergeable roll
            // may be levelled.
            int biotopesCount = runSave.GetData<IntListType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Game.GameRunState.EntryName, DataTable_KEYS.Game.GameRunState._ClearedBiotopes).Value.Count;
            int luck = runSave.GetData<IntType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName, DataTable_KEYS.Character._Luck).Value;

            InventoryAbstractItem item = null;
            for (int i = 0; i < newItemsCount; i++)
            {
                // The roll splits 0 to 0.2 into a ball, 0.2 to 0.6 into a ball chip and the rest
                // into a character chip, giving 20, 40 and 40 percent.
                float randomUnlockType = UnityEngine.Random.Range(0f, 1f);
                if (randomUnlockType < 0.2f)
                {
                    // The unlock helper supplies the id, and InitItem looks that id up in runSave.
                    item = InitItem(ItemEnum.Ball, inventoryBallPrefab, newItemContainer.Slots[i].transform, DataBoxTools.AddUnlockedRandomBall);
                }
                else if (randomUnlockType < 0.6f)
                {
                    item = InitItem(ItemEnum.BallChip, inventoryBallChipPrefab, newItemContainer.Slots[i].transform, DataBoxTools.AddUnlockedRandomBallChip);

                }
                else if (randomUnlockType < 1f)
                {
                    item = InitItem(ItemEnum.CharacterChip, inventoryChipPrefab, newItemContainer.Slots[i].transform, DataBoxTools.AddUnlockedRandomChip);
                }

                // Only mergeable items are levelled. The integer Random.Range excludes its upper
                // bound, so with 3 cleared biotopes the base is 0, 1 or 2, and a 0 to 99 roll
                // below luck adds one. For example, base 2 with a roll of 10 and luck 25 gives 3,
                // which the clamp to 0 to 4 keeps.
                if (item.IsMergable)
                {
                    int levelUp = UnityEngine.Random.Range(0, biotopesCount);
                    if (UnityEngine.Random.Range(0, 100) < luck) levelUp++;
                    int level = Mathf.Clamp(levelUp, 0, 4);
                    item.LevelUp(level);
                }

                item.Deposit(newItemContainer.Slots[i].transform, newItemContainer.Slots[i]);
                // Writing to the NEW list is what lets a later load rebuild these items instead of
                // rolling again.
                AddItemToDataContainer(item, newItemContainer.Slots[i]);
            }
            // Resetting the count and saving makes the next call take the stored-list branch, so
            // the rolled items survive a scene reload.
            runSave.GetData<IntType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Game.Inventory.EntryName, DataTable_KEYS.Game.Inventory._NewItemsCount).Value = 0;
            runSave.SaveDatabase();
        }
    }

    /// <summary>
    /// Rolls count items with the same odds and levelling as LoadNewItems. The new-item container
    /// is not pre-sized: each item is created unparented and AddSlot returns the slot it lands in,
    /// which is then recorded in runSave. Even with count 0 the stored counter is reset and saved.
    /// </summary>
    public void AddSomeItems(int count)
    {
        InventoryAbstractItem item = null;
        int biotopesCount = runSave.GetData<IntListType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Game.GameRunState.EntryName, DataTable_KEYS.Game.GameRunState._ClearedBiotopes).Value.Count;
        int luck = runSave.GetData<IntType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName, DataTable_KEYS.Character._Luck).Value;
        for (int i = 0; i < count; i++)
        {
            float randomUnlockType = UnityEngine.Random.Range(0f, 1f);
            if (randomUnlockType < 0.2f)
            {
                item = InitItem(ItemEnum.Ball, inventoryBallPrefab, null, DataBoxTools.AddUnlockedRandomBall);
            }
            else if (randomUnlockType < 0.6f)
            {
                item = InitItem(ItemEnum.BallChip, inventoryBallChipPrefab, null, DataBoxTools.AddUnlockedRandomBallChip);
            }
            else if (randomUnlockType < 1f)
            {
                item = InitItem(ItemEnum.CharacterChip, inventoryChipPrefab, null, DataBoxTools.AddUnlockedRandomChip);
            }

            if (item.IsMergable)
            {
                int levelUp = UnityEngine.Random.Range(0, biotopesCount);
                if (UnityEngine.Random.Range(0, 100) < luck) levelUp++;
                int level = Mathf.Clamp(levelUp, 0, 4);
                item.LevelUp(level);
            }

            InventorySlot slot = newItemContainer.AddSlot(item);
            AddItemToDataContainer(item, slot);
        }
        runSave.GetData<IntType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Game.Inventory.EntryName, DataTable_KEYS.Game.Inventory._NewItemsCount).Value = 0;
        runSave.SaveDatabase();
    }

    /// <summary>
    /// Signature shared by the DataBoxTools random-unlock methods, which are passed as method
    /// groups.
    /// </summary>
    delegate string UnlockAction(DataboxObject initial, DataboxObject runSave, DataboxObject gameSave);



    /// <summary>
    /// Runs the unlock helper to obtain an id, then builds the item for it.
    /// </summary>
    private InventoryAbstractItem InitItem(ItemEnum type, InventoryAbstractItem prefab, Transform parent, UnlockAction unlockAction)
    {
        var id = unlockAction(initial, runSave,gameSave);
        return InitItem(type, prefab, parent, id);
    }

    /// <summary>
    /// Clones the prefab under parent (null leaves it at the scene root) and fills it from the row
    /// with this ID in the table for its kind. The ID must exist in that runSave table. Title and
    /// description go through that kind's localization, and the description is then expanded with
    /// the stat names and upgrade values. Balls also add weight and chip capacity.
    /// </summary>
    public InventoryAbstractItem InitItem(ItemEnum type, InventoryAbstractItem prefab, Transform parent, string ID)
    {
        InventoryAbstractItem item = Instantiate(prefab, parent);
        Sprite itemSprite = null;
        List<string> statNames = null;
        List<int> statUpVal = null;
        string itemTitle = null;
        string itemDescription = null;
        int itemRarity = 0;
        bool isMergable = false;
        switch (type)
        {
            case ItemEnum.Ball:
                itemSprite = runSave.GetData<SpriteType>(DataTable_KEYS.Balls.TableName, ID, DataTable_KEYS.Balls.Ball._Sprite).Load();
                itemTitle = runSave.GetData<StringType>(DataTable_KEYS.Balls.TableName, ID, DataTable_KEYS.Balls.Ball._Name).Value;
                itemTitle = LocalizeString.GetBallsLocalization(itemTitle);
                itemRarity = runSave.GetData<IntType>(DataTable_KEYS.Balls.TableName, ID, DataTable_KEYS.Balls.Ball._Rarity).Value;
                isMergable = runSave.GetData<BoolType>(DataTable_KEYS.Balls.TableName, ID, DataTable_KEYS.Balls.Ball._IsMergable).Value;
                int weight = runSave.GetData<IntType>(DataTable_KEYS.Balls.TableName, ID, DataTable_KEYS.Balls.Ball._Weight).Value;
                int maxChipCount = runSave.GetData<IntType>(DataTable_KEYS.Balls.TableName, ID, DataTable_KEYS.Balls.Ball._MaxChipCount).Value;
                statNames = runSave.GetData<StringListType>(DataTable_KEYS.Balls.TableName, ID, DataTable_KEYS.Balls.Ball._StatNames).Value;
                statUpVal = runSave.GetData<IntListType>(DataTable_KEYS.Balls.TableName, ID, DataTable_KEYS.Balls.Ball._StatUpgradeValue).Value;
                itemDescription = runSave.GetData<StringType>(DataTable_KEYS.Balls.TableName, ID, DataTable_KEYS.Balls.Ball._Description).Value;
                itemDescription = LocalizeString.GetBallsLocalization(itemDescription);
                itemDescription = ItemDescriptionCreator.instance.GetBallDescription(itemDescription, statNames, statUpVal, weight, maxChipCount);
                break;
            case ItemEnum.BallChip:
                itemSprite = runSave.GetData<SpriteType>(DataTable_KEYS.BallChips.TableName, ID, DataTable_KEYS.BallChips.BallChip._Sprite).Load();
                itemTitle = runSave.GetData<StringType>(DataTable_KEYS.BallChips.TableName, ID, DataTable_KEYS.BallChips.BallChip._Name).Value;
                itemTitle = LocalizeString.GetBallChipsLocalization(itemTitle);
                itemRarity = runSave.GetData<IntType>(DataTable_KEYS.BallChips.TableName, ID, DataTable_KEYS.BallChips.BallChip._Rarity).Value;
                isMergable = runSave.GetData<BoolType>(DataTable_KEYS.BallChips.TableName, ID, DataTable_KEYS.BallChips.BallChip._IsMergable).Value;
                statNames = runSave.GetData<StringListType>(DataTable_KEYS.BallChips.TableName, ID, DataTable_KEYS.BallChips.BallChip._StatNames).Value;
                statUpVal = runSave.GetData<IntListType>(DataTable_KEYS.BallChips.TableName, ID, DataTable_KEYS.BallChips.BallChip._StatUpgradeValue).Value;
                itemDescription = runSave.GetData<StringType>(DataTable_KEYS.BallChips.TableName, ID, DataTable_KEYS.BallChips.BallChip._Description).Value;
                itemDescription = LocalizeString.GetBallChipsLocalization(itemDescription);
                itemDescription = ItemDescriptionCreator.instance.GetItemDescription(itemDescription, statNames, statUpVal);
                break;
            case ItemEnum.CharacterChip:
                itemSprite = runSave.GetData<SpriteType>(DataTable_KEYS.Chips.TableName, ID, DataTable_KEYS.Chips.Chip._Sprite).Load();
                itemTitle = runSave.GetData<StringType>(DataTable_KEYS.Chips.TableName, ID, DataTable_KEYS.Chips.Chip._Name).Value;
                itemTitle = LocalizeString.GetCharacterChipLocalization(itemTitle); 
                itemRarity = runSave.GetData<IntType>(DataTable_KEYS.Chips.TableName, ID, DataTable_KEYS.Chips.Chip._Rarity).Value;
                isMergable = runSave.GetData<BoolType>(DataTable_KEYS.Chips.TableName, ID, DataTable_KEYS.Chips.Chip._IsMergable).Value;
                statNames = runSave.GetData<StringListType>(DataTable_KEYS.Chips.TableName, ID, DataTable_KEYS.Chips.Chip._StatNames).Value;
                statUpVal = runSave.GetData<IntListType>(DataTable_KEYS.Chips.TableName, ID, DataTable_KEYS.Chips.Chip._StatUpgradeValue).Value;
                itemDescription = runSave.GetData<StringType>(DataTable_KEYS.Chips.TableName, ID, DataTable_KEYS.Chips.Chip._Description).Value;
                itemDescription = LocalizeString.GetCharacterChipLocalization(itemDescription);
                itemDescription = ItemDescriptionCreator.instance.GetItemDescription(itemDescription, statNames, statUpVal);
                break;
            default:
                Debug.LogError($"{type} not implemented!");
                break;
        }
        // For a kind without a case, the error is logged and Init still runs with the defaults
        // above.
        item.Init(itemTitle, itemRarity, itemSprite,type, ID, itemDescription, canvas, isMergable);
        return item;
    }

    /// <summary>
    /// Sizes the chip area to the character's chip capacity and fills slot i with chip id i. The
    /// stored list must therefore not be longer than the slots the container creates. Each chip is
    /// marked equipped.
    /// </summary>
    private void LoadChips()
    {
        int maxChipCount = runSave.GetData<IntType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName, DataTable_KEYS.Character._MaxChipCount).Value;
        chipsContainer.Init(maxChipCount);
        List<string> chipIds = runSave.GetData<StringListType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName, DataTable_KEYS.Character._Chips).Value;
        for (int i = 0; i < chipIds.Count; i++)
        {
            InventoryChip chip = (InventoryChip)InitItem(ItemEnum.CharacterChip, inventoryChipPrefab, chipsContainer.Slots[i].transform, chipIds[i]);
            chip.Deposit(chipsContainer.Slots[i].transform, chipsContainer.Slots[i]);
            chip.IsEquipped = true;
        }
    }

    /// <summary>
    /// Sizes the backpack to the capacity and the stored item count, then builds each item into the
    /// slot with the same index. An id missing from its table is logged and replaced by a random
    /// item of the same kind.
    /// </summary>
    private void LoadBackPack()
    {
        int maxItemCount = runSave.GetData<IntType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName, DataTable_KEYS.Character._MaxInventoryCount).Value;
        List<ItemIdType> backPackItems = runSave.GetData<ItemListType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Game.Inventory.EntryName, DataTable_KEYS.Game.Inventory._Storage).Value;
        backPackContainer.Init(maxItemCount, backPackItems.Count);
        InventoryAbstractItem item = null;
        for (int i = 0; i < backPackItems.Count; i++)
        {
            switch (backPackItems[i].itemEnum)
            {
                case ItemEnum.Ball:
                    if (!DataBoxTools.CheckItemExists(runSave,  backPackItems[i].itemEnum, backPackItems[i].Id))
                    {
                        Debug.LogError($"Could Not Find: " + backPackItems[i].Id);
                        // The new id is written into the stored list entry itself, so the save
                        // below persists the substitution.
                        backPackItems[i].Id = DataBoxTools.AddUnlockedRandomBall(initial, runSave, gameSave);
                    }
                    item = InitItem(backPackItems[i].itemEnum, inventoryBallPrefab, backPackContainer.Slots[i].transform, backPackItems[i].Id);
                    break;
                case ItemEnum.BallChip:
                    if (!DataBoxTools.CheckItemExists(runSave,  backPackItems[i].itemEnum, backPackItems[i].Id))
                    {
                        Debug.LogError($"Could Not Find: " + backPackItems[i].Id);
                        backPackItems[i].Id = DataBoxTools.AddUnlockedRandomBallChip(initial, runSave, gameSave);
                    }
                    item = InitItem(backPackItems[i].itemEnum, inventoryBallChipPrefab, backPackContainer.Slots[i].transform, backPackItems[i].Id);
                    break;
                case ItemEnum.CharacterChip:
                    if (!DataBoxTools.CheckItemExists(runSave, backPackItems[i].itemEnum, backPackItems[i].Id))
                    {
                        Debug.LogError($"Could Not Find: " + backPackItems[i].Id);
                        backPackItems[i].Id = DataBoxTools.AddUnlockedRandomChip(initial, runSave, gameSave);
                    }
                    item = InitItem(backPackItems[i].itemEnum, inventoryChipPrefab, backPackContainer.Slots[i].transform, backPackItems[i].Id);
                    break;
                default:
                    Debug.LogError($"{backPackItems[i].itemEnum} not implemented!");
                    break;
            }
            // Saving inside the loop persists each substitution right away.
            runSave.SaveDatabase();
            item.Deposit(backPackContainer.Slots[i].transform, backPackContainer.Slots[i]);
        }
    }

    /// <summary>
    /// Chip capacity of the ball with this id.
    /// </summary>
    public int GetMaxBallChipCount(string ballId)
    {
        return runSave.GetData<IntType>(DataTable_KEYS.Balls.TableName, ballId, DataTable_KEYS.Balls.Ball._MaxChipCount).Value;
    }

    /// <summary>
    /// Number of chips on a ball, taken as the length of its stored chip-id list. With
    /// GetMaxBallChipCount a caller can test for a full ball; for example, capacity 3 with 3 ids
    /// leaves no room.
    /// </summary>
    public int GetCurrentPlacedBallChipCount(string ballId)
    {
        return runSave.GetData<StringListType>(DataTable_KEYS.Balls.TableName, ballId, DataTable_KEYS.Balls.Ball._BallChip).Value.Count;
    }

    public List<string> GetBallChipIds(string ballId)
    {
        return runSave.GetData<StringListType>(DataTable_KEYS.Balls.TableName, ballId, DataTable_KEYS.Balls.Ball._BallChip).Value;
    }

    /// <summary>
    /// Loaded from the ball's stored sprite.
    /// </summary>
    public Sprite GetBallIcon(string ballId)
    {
        return runSave.GetData<SpriteType>(DataTable_KEYS.Balls.TableName, ballId, DataTable_KEYS.Balls.Ball._Sprite).Load();
    }

    /// <summary>
    /// Builds an unparented chip object for every id in the ball's stored chip list, in list order.
    /// Placing them is left to the caller.
    /// </summary>
    public List<InventoryBallChip> InitBallChipsForBall(string itemId)
    {
        List<InventoryBallChip> ballchips = new List<InventoryBallChip>();
        InventoryBallChip ballChip;
        List<string> ballChipIds = runSave.GetData<StringListType>(DataTable_KEYS.Balls.TableName, itemId, DataTable_KEYS.Balls.Ball._BallChip).Value;
        for (int i = 0; i < ballChipIds.Count; i++)
        {
            ballChip = (InventoryBallChip)InitItem(ItemEnum.BallChip, inventoryBallChipPrefab, null, ballChipIds[i]);
            ballchips.Add(ballChip);
        }
        return ballchips;
    }

    /// <summary>
    /// Deletes an item from the screen and from runSave. For balls deleteNestedItems also deletes
    /// the chips on the ball, and animated picks the destroy animation. Null input and
    /// non-interactable screens return at once.
    /// </summary>
    internal void Remove(InventoryAbstractItem item, bool deleteNestedItems = true, bool animated = true)
    {
        if (nonInteractableInventory)
            return;

        if (item == null)
        {
            return;
        }
        string runTableName;
        switch (item.ItemType)
        {
            case ItemEnum.Ball:
                runTableName = DataTable_KEYS.Balls.TableName;
                // A ball is refused, with the denied sound, when it is the only ball entry left in
                // the table.
                var ballEntries = runSave.GetEntriesFromTable(DataTable_KEYS.Balls.TableName);
                //náze se musí obsahovat "Wrapper", kvůli dohrádi
                if (ballEntries.Count == 1)
                {
                    RuntimeManager.PlayOneShot(_deleteBallDeniedSound);
                    return;
                }
                else if (!item.ItemName.Contains("Wrapper"))
                {
                    // A ball whose name lacks the case-sensitive "Wrapper" is deletable only if
                    // some other ball entry has a stored name without "wrapper" in any case. If no
                    // such ball exists, deletion is refused with the denied sound.
                    bool areWrappers = false;
                    foreach (var entry in ballEntries)
                    {
                        if ((((StringType)entry.Value.data[DataTable_KEYS.Balls.Ball._Name][typeof(StringType)]).Value.IndexOf("wrapper", StringComparison.OrdinalIgnoreCase) < 0) && item.ID != entry.Key)
                        {
                            areWrappers = true;
                            break;
                        }
                    }
                    if (!areWrappers)
                    {
                        RuntimeManager.PlayOneShot(_deleteBallDeniedSound);
                        return;
                    }
                }
                if (deleteNestedItems)
                {
                    // The chip entries listed on the ball are removed from the ball chip table
                    // before the ball itself goes.
                    List<string> chipIdsOnball = runSave.GetData<StringListType>(DataTable_KEYS.Balls.TableName, item.ID, DataTable_KEYS.Balls.Ball._BallChip).Value;
                    for (var i = 0; i < chipIdsOnball.Count; i++)
                    {
                        runSave.RemoveEntry(DataTable_KEYS.BallChips.TableName, chipIdsOnball[i]);
                    }
                }
                break;
            case ItemEnum.BallChip:
                runTableName = DataTable_KEYS.BallChips.TableName;
                break;
            case ItemEnum.CharacterChip:
                runTableName = DataTable_KEYS.Chips.TableName;
                // An equipped character chip is unequipped before its data is removed.
                if (item.IsEquipped)
                {
                    item.UnEquip();
                }
                break;
            default:
                runTableName = string.Empty;
                break;
        }
        // The id first leaves the list behind its slot so that CheckEquipped sees the updated ball
        // list. The table entry is then removed and the change saved before the object is
        // destroyed.
        RemoveItemDataFromSlot(item, item.InventorySlot);
        if (item.ItemType == ItemEnum.Ball)
        {
            CheckEquipped();
        }
        runSave.RemoveEntry(runTableName, item.ID);
        runSave.SaveDatabase();
        item.DestroyWithAnimation(animated) ;

    }

    /// <summary>
    /// Reverses a character chip's effect. Stat name i in the chip's character-stat list loses
    /// upgrade value i, and names absent from the character entry are skipped. For example, a stat
    /// at 20 with an upgrade of 5 drops to 15. Ball and ball chip kinds change nothing. Nothing is
    /// saved here.
    /// </summary>
    internal void RemoveStats(string ID, ItemEnum itemType)
    {
        switch (itemType)
        {
            case ItemEnum.BallChip:
                break;
            case ItemEnum.CharacterChip:
                List<string> statNames = runSave.GetData<StringListType>(DataTable_KEYS.Chips.TableName, ID, DataTable_KEYS.Chips.Chip._StatNames).Value;
                List<int> statUpVal = runSave.GetData<IntListType>(DataTable_KEYS.Chips.TableName, ID, DataTable_KEYS.Chips.Chip._StatUpgradeValue).Value;
                List<string> characterStats = runSave.GetData<StringListType>(DataTable_KEYS.Chips.TableName, ID, DataTable_KEYS.Chips.Chip._CharacterStat).Value;
                for (int i = 0; i < characterStats.Count; i++)
                {
                    if (characterEntry.data.ContainsKey(characterStats[i]))
                        ((IntType)characterEntry.data[characterStats[i]][typeof(IntType)]).Value -= statUpVal[i];
                }
                break;
            case ItemEnum.Ball:
                break;
        }
    }
    /// <summary>
    /// Adds each of a character chip's upgrade values to the matching character stat, the mirror of
    /// RemoveStats. The chip is applied only when its character-stat and stat-name lists have equal
    /// length.
    /// </summary>
    internal void ApplyStats(string ID, ItemEnum itemType)
    {
        if (nonInteractableInventory)
            return;

        switch (itemType)
        {
            case ItemEnum.CharacterChip:
                List<string> statNames = runSave.GetData<StringListType>(DataTable_KEYS.Chips.TableName, ID, DataTable_KEYS.Chips.Chip._StatNames).Value;
                List<int> statUpVal = runSave.GetData<IntListType>(DataTable_KEYS.Chips.TableName, ID, DataTable_KEYS.Chips.Chip._StatUpgradeValue).Value;
                List<string> characterStats = runSave.GetData<StringListType>(DataTable_KEYS.Chips.TableName, ID, DataTable_KEYS.Chips.Chip._CharacterStat).Value;
                if (characterStats.Count == statNames.Count)
                {
                    for (int i = 0; i < statNames.Count; i++)
                    {
                        if (characterEntry.data.ContainsKey(characterStats[i]))
                            ((IntType)characterEntry.data[characterStats[i]][typeof(IntType)]).Value += statUpVal[i];
                    }
                }
                break;
            case ItemEnum.Ball:
                break;
            case ItemEnum.BallChip:
                break;
            default:
                break;
        }
        // The save runs for every kind, including those that change nothing.
        SaveDataBase();
    }

    /// <summary>
    /// Raises an item one rarity step in its table row. Each stat value is increased by the
    /// per-level increment at the same index, and the item's description is rebuilt from the new
    /// values. The item's own Rarity property is not changed here, and nothing is saved.
    /// </summary>
    internal void LevelUpItem(InventoryAbstractItem item)
    {
        if(nonInteractableInventory)
            return;

        switch (item.ItemType)
        {
            case ItemEnum.Ball:
                // The stored rarity becomes item.Rarity + 1, so calling this twice on an unchanged
                // item writes the same value twice.
                runSave.SetData<IntType>(DataTable_KEYS.Balls.TableName, item.ID, DataTable_KEYS.Balls.Ball._Rarity, new IntType(item.Rarity + 1));
                StringListType statNames = runSave.GetData<StringListType>(DataTable_KEYS.Balls.TableName, item.ID, DataTable_KEYS.Balls.Ball._StatNames);
                IntListType statUpValues = runSave.GetData<IntListType>(DataTable_KEYS.Balls.TableName, item.ID, DataTable_KEYS.Balls.Ball._StatUpgradeValue);
                IntListType statUpValuesRarityUp = runSave.GetData<IntListType>(DataTable_KEYS.Balls.TableName, item.ID, DataTable_KEYS.Balls.Ball._UpgradeValueByLevelUpRarity);
                StringType description = runSave.GetData<StringType>(DataTable_KEYS.Balls.TableName, item.ID, DataTable_KEYS.Balls.Ball._Description);
                int weight = runSave.GetData<IntType>(DataTable_KEYS.Balls.TableName, item.ID, DataTable_KEYS.Balls.Ball._Weight).Value;
                int maxChipCount = runSave.GetData<IntType>(DataTable_KEYS.Balls.TableName, item.ID, DataTable_KEYS.Balls.Ball._MaxChipCount).Value;

                // Adds increments element-wise; stat values [10, 4] with increments [2, 1] become
                // [12, 5]. The increment list must be at least as long as the stat list.
                for (int i = 0; i < statUpValues.Value.Count; i++)
                {
                    statUpValues.Value[i] += statUpValuesRarityUp.Value[i];
                }
                item.Description = ItemDescriptionCreator.instance.GetBallDescription(LocalizeString.GetBallsLocalization(description.Value), statNames.Value, statUpValues.Value, weight, maxChipCount);
                break;
            case ItemEnum.BallChip:
                runSave.SetData<IntType>(DataTable_KEYS.BallChips.TableName, item.ID, DataTable_KEYS.BallChips.BallChip._Rarity, new IntType(item.Rarity + 1));
                StringListType statNames_Chip = runSave.GetData<StringListType>(DataTable_KEYS.BallChips.TableName, item.ID, DataTable_KEYS.BallChips.BallChip._StatNames);
                IntListType statUpValues_Chip = runSave.GetData<IntListType>(DataTable_KEYS.BallChips.TableName, item.ID, DataTable_KEYS.BallChips.BallChip._StatUpgradeValue);
                IntListType statUpValuesRarityUp_Chip = runSave.GetData<IntListType>(DataTable_KEYS.BallChips.TableName, item.ID, DataTable_KEYS.BallChips.BallChip._UpgradeValueByLevelUpRarity);
                StringType description_Chip = runSave.GetData<StringType>(DataTable_KEYS.BallChips.TableName, item.ID, DataTable_KEYS.BallChips.BallChip._Description);

                for (int i = 0; i < statUpValues_Chip.Value.Count; i++)
                {
                    statUpValues_Chip.Value[i] += statUpValuesRarityUp_Chip.Value[i];
                }
                item.Description = ItemDescriptionCreator.instance.GetItemDescription(LocalizeString.GetBallChipsLocalization(description_Chip.Value), statNames_Chip.Value, statUpValues_Chip.Value);
                break;
            case ItemEnum.CharacterChip:
                runSave.SetData<IntType>(DataTable_KEYS.Chips.TableName, item.ID, DataTable_KEYS.Chips.Chip._Rarity, new IntType(item.Rarity + 1));
                StringListType statNames_Char = runSave.GetData<StringListType>(DataTable_KEYS.Chips.TableName, item.ID, DataTable_KEYS.Chips.Chip._StatNames);
                IntListType statUpValues_Char = runSave.GetData<IntListType>(DataTable_KEYS.Chips.TableName, item.ID, DataTable_KEYS.Chips.Chip._StatUpgradeValue);
                IntListType statUpValuesRarityUp_Char = runSave.GetData<IntListType>(DataTable_KEYS.Chips.TableName, item.ID, DataTable_KEYS.Chips.Chip._UpgradeValueByLevelUpRarity);
                StringType description_Char = runSave.GetData<StringType>(DataTable_KEYS.Chips.TableName, item.ID, DataTable_KEYS.Chips.Chip._Description);
                for (int i = 0; i < statUpValues_Char.Value.Count; i++)
                {
                    statUpValues_Char.Value[i] += statUpValuesRarityUp_Char.Value[i];
                }
                item.Description = ItemDescriptionCreator.instance.GetItemDescription(LocalizeString.GetCharacterChipLocalization(description_Char.Value), statNames_Char.Value, statUpValues_Char.Value);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Takes the item's id out of the runSave list behind the slot's kind: equipped balls, a ball's
    /// chips, equipped chips, backpack or new items. It does not save; callers do.
    /// </summary>
    public void RemoveItemDataFromSlot(InventoryAbstractItem item, InventorySlot fromLocation)
    {
        switch (fromLocation.SlotType)
        {
            case InventorySlotType.BALL:
                List<string> ballIds = runSave.GetData<StringListType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName, DataTable_KEYS.Character._Balls).Value;
                ballIds.Remove(item.ID);
                break;
            case InventorySlotType.BALL_CHIP:
                // A ball chip slot belongs to one ball, whose chip-id list is the one changed.
                string ballID = ((InventoryBallChipSlot)fromLocation).Ball.ID;
                List<string> ballChipIds = runSave.GetData<StringListType>(DataTable_KEYS.Balls.TableName, ballID, DataTable_KEYS.Balls.Ball._BallChip).Value;
                ballChipIds.Remove(item.ID);
                break;
            case InventorySlotType.CHIP:
                List<string> chipIds = runSave.GetData<StringListType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName, DataTable_KEYS.Character._Chips).Value;
                chipIds.Remove(item.ID);
                break;
            case InventorySlotType.BACKPACK:
                ItemListType backPackItems = runSave.GetData<ItemListType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Game.Inventory.EntryName, DataTable_KEYS.Game.Inventory._Storage);
                // Only the first entry with a matching id is removed.
                backPackItems.Value.Remove(backPackItems.Value.Find(x => x.Id == item.ID));
                break;
            case InventorySlotType.NEW:
                ItemListType unlockedItems = runSave.GetData<ItemListType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Game.Inventory.EntryName, DataTable_KEYS.Game.Inventory._NewItems);
                unlockedItems.Value.Remove(unlockedItems.Value.Find(x => x.Id == item.ID));
                break;
            default:
                break;
        }
    }








    /// <summary>
    /// Mirror of RemoveItemDataFromSlot: appends the item's id to the runSave list behind the
    /// target slot's kind, without saving.
    /// </summary>
    public void AddItemToDataContainer(InventoryAbstractItem item, InventorySlot toLocation)
    {
        switch (toLocation.SlotType)
        {
            case InventorySlotType.BALL:
                List<string> ballIds = runSave.GetData<StringListType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName, DataTable_KEYS.Character._Balls).Value;
                ballIds.Add(item.ID);
                break;
            case InventorySlotType.BALL_CHIP:
                string ballID = ((InventoryBallChipSlot)toLocation).Ball.ID;
                List<string> ballChipIds = runSave.GetData<StringListType>(DataTable_KEYS.Balls.TableName, ballID, DataTable_KEYS.Balls.Ball._BallChip).Value;
                ballChipIds.Add(item.ID);
                break;
            case InventorySlotType.CHIP:
                List<string> chipIds = runSave.GetData<StringListType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName, DataTable_KEYS.Character._Chips).Value;
                chipIds.Add(item.ID);
                break;
            case InventorySlotType.BACKPACK:
                ItemListType backPackItems = runSave.GetData<ItemListType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Game.Inventory.EntryName, DataTable_KEYS.Game.Inventory._Storage);
                // Backpack and new-item entries keep the kind beside the id, because LoadBackPack
                // and LoadNewItems need it to choose a prefab.
                backPackItems.Value.Add(new ItemIdType(item.ID, item.ItemType));
                break;
            case InventorySlotType.NEW:
                ItemListType unlockedItems = runSave.GetData<ItemListType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Game.Inventory.EntryName, DataTable_KEYS.Game.Inventory._NewItems);
                unlockedItems.Value.Add(new ItemIdType(item.ID, item.ItemType));
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Hides the move-on button, then shows it again if any equipped ball's stored name lacks
    /// "wrapper" in any case. For example, equipped names "Wrapper A" and "Fire" show the button,
    /// and "Wrapper A" alone leaves it hidden.
    /// </summary>
    private void CheckEquipped()
    {
        List<string> ballIds = runSave.GetData<StringListType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName, DataTable_KEYS.Character._Balls).Value;
        List<string> ballIds2 = runSave.GetData<StringListType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName, DataTable_KEYS.Character._Balls).Value;
        btnMoveOn.SetActive(false);
        if (ballIds2 != null)
        {
            for (int i = 0; i < ballIds.Count; i++)
            {
                if (runSave.GetData<StringType>(DataTable_KEYS.Balls.TableName, ballIds[i], DataTable_KEYS.Balls.Ball._Name).Value.IndexOf("wrapper", StringComparison.OrdinalIgnoreCase) < 0)
                {
                    btnMoveOn.SetActive(true);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Order matters: the old list loses the id before the new list gains it, and the save comes
    /// before the button check.
    /// </summary>
    internal void SwitchItemLocation(InventoryAbstractItem item, InventorySlot fromLocation, InventorySlot toLocation)
    {
        RemoveItemDataFromSlot(item, fromLocation);
        AddItemToDataContainer(item, toLocation);
        SaveDataBase();
        CheckEquipped();
    }

    /// <summary>
    /// The ContextMenu attribute also makes this callable from the component's Inspector menu.
    /// </summary>
    [ContextMenu("Save")]
    public void SaveDataBase()
    {
        runSave.SaveDatabase();
    }

    /// <summary>
    /// Moves the new items into empty backpack slots, highest rarity first, and deletes whatever
    /// does not fit. Those items are removed without animation, together with any chips on them.
    /// </summary>
    internal void ClearTempContainer()
    {
        List<InventoryAbstractItem> left = new List<InventoryAbstractItem>();
        foreach (InventorySlot slot in newItemContainer.Slots)
        {
            left.Add(slot.DepositItem);
        }
        // The ascending sort puts empty slots first and the rarest items last.
        left.Sort((a, b) => CompareInventoryAbstractItemRarity(a, b));
        foreach (InventorySlot slot in backPackContainer.Slots)
        {
            if (slot.DepositItem == null)
            {
                // Scanning from the end takes the rarest remaining item for each empty backpack
                // slot.
                for (int i = left.Count - 1; i >= 0; i--)
                {
                    if (left[i] != null)
                    {
                        slot.DepositItemOnSlot(left[i]);
                        left.RemoveAt(i);
                        break;
                    }
                }

            }

        }
        // Remove returns early on a non-interactable screen, so leftovers then stay in place.
        foreach (var i in left)
        {
            Remove(i, true, false);
        }
    }
    /// <summary>
    /// Ascending by rarity with null lowest: nulls compare equal to each other and below any item.
    /// </summary>
    private int CompareInventoryAbstractItemRarity(InventoryAbstractItem a, InventoryAbstractItem b)
    {
        if (a == null && b == null) return 0;
        else if (a == null) return -1;
        else if (b == null) return 1;
        else if (a.Rarity == b.Rarity) return 0;
        else if (a.Rarity > b.Rarity) return 1;
        else return -1;
    }
    /// <summary>
    /// Reports whether any table holds two entries with the same stored name and rarity, returning
    /// at the first repeat. Each table is checked on its own, so matches across chips, ball chips
    /// and balls do not count. For example, two chip rows with the same name and rarity 1 give
    /// true. The dictionaries are used only as sets.
    /// </summary>
    public bool AreThereMergableItems()
    {
        var chipEntries = runSave.GetEntriesFromTable(DataTable_KEYS.Chips.TableName);
        Dictionary<(string, int), int> counts = new Dictionary<(string, int), int>();
        if (chipEntries != null)
        {
            foreach (var entry in chipEntries)
            {
                var name = ((StringType)entry.Value.data[DataTable_KEYS.Chips.Chip._Name][typeof(StringType)]).Value;

                int rarity = ((IntType)entry.Value.data[DataTable_KEYS.Chips.Chip._Rarity][typeof(IntType)]).Value;
                if (!counts.ContainsKey((name, rarity)))
                    counts.Add((name, rarity), 0);
                else
                {
                    return true;
                }
            }
        }
        //ball chips
        var ballChipEntries = runSave.GetEntriesFromTable(DataTable_KEYS.BallChips.TableName);
        Dictionary<(string, int), int> counts2 = new Dictionary<(string, int), int>();
        if (ballChipEntries != null)
        {
            foreach (var entry in ballChipEntries)
            {
                var name = ((StringType)entry.Value.data[DataTable_KEYS.BallChips.BallChip._Name][typeof(StringType)]).Value;
                int rarity = ((IntType)entry.Value.data[DataTable_KEYS.BallChips.BallChip._Rarity][typeof(IntType)]).Value;
                if (!counts2.ContainsKey((name, rarity)))
                    counts2.Add((name, rarity), 0);
                else
                {
                    return true;
                }
            }
        }
        //balls
        var ballEntries = runSave.GetEntriesFromTable(DataTable_KEYS.Balls.TableName);
        Dictionary<(string, int), int> counts3 = new Dictionary<(string, int), int>();
        if (ballEntries != null)
        {
            foreach (var entry in ballEntries)
            {
                var name = ((StringType)entry.Value.data[DataTable_KEYS.Balls.Ball._Name][typeof(StringType)]).Value;
                int rarity = ((IntType)entry.Value.data[DataTable_KEYS.Balls.Ball._Rarity][typeof(IntType)]).Value;
                if (!counts3.ContainsKey((name, rarity)))
                    counts3.Add((name, rarity), 0);
                else
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// True when the id is in the character's equipped ball list.
    /// </summary>
    public bool IsBallEquiped(string ballId)
    {
        return runSave.GetData<StringListType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName, DataTable_KEYS.Character._Balls).Value.Contains(ballId);
    }

    /// <summary>
    /// Clears all highlights, then looks in the scene for a merge partner of the same kind. It
    /// returns null when the item is at rarity 4 or not mergeable, the partner when one is found,
    /// and the item itself when none is found. The rarity 4 cap matches the clamp on rolled levels.
    /// </summary>
    public InventoryAbstractItem FindMergable(InventoryAbstractItem item)
    {
        TurnHighlightOff();
        if (item.Rarity == 4 || !item.IsMergable) return null;
        InventoryAbstractItem itemOut;
        switch (item.ItemType)
        {
            case ItemEnum.CharacterChip:
                chipEntries = FindObjectsOfType<InventoryChip>();
                FindMergablePairItem(chipEntries, item, out itemOut);
                if (itemOut != null) return itemOut;

                break;
            case ItemEnum.BallChip:
                ballchipEntries = FindObjectsOfType<InventoryBallChip>();
                FindMergablePairItem(ballchipEntries, item, out itemOut);
                if (itemOut != null) return itemOut;
                break;
            case ItemEnum.Ball:
                ballEntries = FindObjectsOfType<InventoryBall>();
                FindMergablePairItem(ballEntries, item, out itemOut);
                if (itemOut != null) return itemOut;
                break;
            default:
                Debug.LogError("ItemEnum not found!");
                return item;
        }
        return item;
    }
    /// <summary>
    /// Takes the first other mergeable entry with the same name and rarity, highlights both at the
    /// next rarity and stops. outItem stays null when nothing matches.
    /// </summary>
    private void FindMergablePairItem(InventoryAbstractItem[] entries, InventoryAbstractItem item, out InventoryAbstractItem outItem)
    {
        outItem = null;
        for (int i = 0; i < entries.Length; i++)
        {
            if (entries[i] != item && entries[i].ItemName == item.ItemName && entries[i].Rarity == item.Rarity && entries[i].IsMergable)
            {
                item.SetHighlightColor(item.Rarity + 1);
                entries[i].SetHighlightColor(item.Rarity + 1);
                outItem = entries[i];
                return;
            }
        }
    }
    /// <summary>
    /// Refreshes all three cached arrays from the scene and resets every item's highlight to 0.
    /// </summary>
    public void TurnHighlightOff()
    {
        chipEntries = FindObjectsOfType<InventoryChip>();
        ballchipEntries = FindObjectsOfType<InventoryBallChip>();
        ballEntries = FindObjectsOfType<InventoryBall>();
        TurnOffEntries(chipEntries);
        TurnOffEntries(ballchipEntries);
        TurnOffEntries(ballEntries);

    }
    private void TurnOffEntries(InventoryAbstractItem[] entries)
    {
        foreach (InventoryAbstractItem entry in entries)
        {
            entry.SetHighlightColor(0);
        }
    }




    /// <summary>
    /// Finds the slot an item would go to when quick-equipped: ball slots under the ball panels,
    /// ball chip slots under them, or chip slots in the chip area. Unknown kinds log an error and
    /// return null.
    /// </summary>
    public InventorySlot FindQuickEquipSlot(InventoryAbstractItem item)
    {
        switch (item.ItemType)
        {
            case ItemEnum.Ball:
                // Only slots whose first acceptable type is Ball are kept, which leaves out the
                // ball chip slots under the same panels.
                InventorySlot[] slot = ballsContainer.GetComponentsInChildren<InventorySlot>().Where(s => s.AcceptableTypes[0] == ItemEnum.Ball).ToArray();
                return FindQuickEquipSlotsByArray(slot, InventorySlotType.BALL);
            case ItemEnum.BallChip:
                InventoryBallChipSlot[] slot1 = ballsContainer.GetComponentsInChildren<InventoryBallChipSlot>();
                return FindQuickEquipSlotsByArray(slot1, InventorySlotType.BALL_CHIP);
            case ItemEnum.CharacterChip:
                InventorySlot[] slot2 = chipsContainer.GetComponentsInChildren<InventorySlot>();
                return FindQuickEquipSlotsByArray(slot2, InventorySlotType.CHIP);
            default:
                Debug.LogError("ItemType not implemented!");
                return null;
        }
    }

    /// <summary>
    /// Returns the first empty slot of the requested kind, else the first occupied slot of that
    /// kind, else null. For example, with slots [full, empty] the second one is returned, and with
    /// [full, full] the first one is.
    /// </summary>
    private InventorySlot FindQuickEquipSlotsByArray(InventorySlot[] slots, InventorySlotType slotType)
    {
        InventorySlot defaultSlot = null;
        foreach (var slot in slots)
        {
            if (slot.SlotType == slotType)
            {
                if (defaultSlot == null)
                {
                    defaultSlot = slot;
                }
                if (slot.DepositItem == null)
                    return slot;
            }
        }
        return defaultSlot;
    }

    /// <summary>
    /// FMOD event played when a ball deletion is refused in Remove.
    /// </summary>
    [SerializeField]
    private EventReference _deleteBallDeniedSound;
}
