/*
 * Builds inventory item objects for each character from a Databox database, then places one
 * character's items into a shared slot container for preview. LoadItems must run before
 * SetSelectedCharacter, because it fills the per-character dictionary. For each character ID it
 * reads the character's ball and chip ID lists, instantiates an inactive, unmovable item per ID
 * with a localized name and generated description, and stores the list. Selecting a character
 * activates its items and deposits them into slots in list order. HideItems detaches and hides
 * whatever the slots hold.
 */
using Databox;
using System.Collections.Generic;
using UnityEngine;

public class CharacterSelectionItems : MonoBehaviour
{
    [SerializeField] InventoryContainer itemContainer;

    [SerializeField] DataboxObject initial;


    [SerializeField] InventoryAbstractItem inventoryBallPrefab;
    [SerializeField] InventoryAbstractItem inventoryChipPrefab;

    /// <summary>
    /// Maps a character ID to its preloaded items, with balls first and chips after them.
    /// </summary>
    private Dictionary<string, List<InventoryAbstractItem>> characterItems;


    private void Awake()
    {
        characterItems = new Dictionary<string, List<InventoryAbstractItem>>();

        // The container is initialized in Awake, before any item is deposited into its slots.
        itemContainer.Init(4);
    }
    public void LoadItems(List<string> characterList)
    {

        for (int i = 0; i < characterList.Count; i++)
        {          
            Databox.DataboxObject.DatabaseEntry DbEntryCharacter = initial.GetEntryFromTable(DataTable_KEYS.GameProgression.Characters.EntryName, characterList[i]);
            

            // The name is read and then discarded.
            _ = (DbEntryCharacter.data[DataTable_KEYS.Character._Name][typeof(StringType)] as StringType).Value;
            List<string> LoadIDs_Balls = (DbEntryCharacter.data[DataTable_KEYS.Character._Balls][typeof(StringListType)] as StringListType).Value;
            List<string> LoadIDs_Chips = (DbEntryCharacter.data[DataTable_KEYS.Character._Chips][typeof(StringListType)] as StringListType).Value;

            List<InventoryAbstractItem> Items = new List<InventoryAbstractItem>();

            for (int j = 0; j < LoadIDs_Balls.Count; j++)
            {
                // Balls go in before chips, so a character with 1 ball and 2 chips fills slot 0
                // with the ball and slots 1 and 2 with the chips.
                Items.Add(LoadBall(LoadIDs_Balls[j]));
            }

                for (int j = 0; j < LoadIDs_Chips.Count; j++)
            {
                Items.Add(LoadChip(LoadIDs_Chips[j]));
            }
            //Add Items 
            characterItems.Add(characterList[i],Items);
        }

    }

    public void SetSelectedCharacter(string charID)
    {
        // The "locked" ID skips the preview entirely.
        if(charID == "locked")
        {
            return;
        }

        // The character must have been loaded, or the dictionary lookup throws. Its item count
        // also must not exceed the number of slots, since slot i is indexed directly.
        for(int i = 0; i < characterItems[charID].Count; i++)
        {
            // Clears each slot's previous reference before the new item is deposited into it.
            itemContainer.Slots[i].SetDepositItem(null);

            characterItems[charID][i].gameObject.SetActive(true);
            characterItems[charID][i].Deposit(itemContainer.Slots[i].transform, itemContainer.Slots[i]);
        }
    }

    public void HideItems(string charID)
    {
        if (charID == "locked")
        {
            return;
        }
        // Every slot is emptied, whatever charID was passed, apart from the "locked" case.
        foreach (InventorySlot slot in itemContainer.Slots)
        {
            if (slot.DepositItem != null)
            {
                // The item's back-reference is cleared as well, so neither side still points at
                // the other.
                slot.DepositItem.InventorySlot = null;
                slot.DepositItem.gameObject.SetActive(false);
                slot.DepositItem = null;
            }
        }
    }
    /// <summary>
    /// Creates one ball item from the Balls table. Its merge value is always 0, and its description
    /// combines the localized text with stats, weight and chip-slot count.
    /// </summary>
    private InventoryAbstractItem LoadBall(string itemId)
    {
        InventoryAbstractItem item;
        item = Instantiate(inventoryBallPrefab, Vector3.zero, Quaternion.identity);

        Sprite Item_Sprite = initial.GetData<SpriteType>(
                DataTable_KEYS.Balls.TableName,
                itemId,
                DataTable_KEYS.Balls.Ball._Sprite).Load();
        string Item_Name = initial.GetData<StringType>(
                DataTable_KEYS.Balls.TableName,
                itemId,
                DataTable_KEYS.Balls.Ball._Name).Value;
        // The stored name is a localization key that is turned into display text here.
        Item_Name = LocalizeString.GetBallsLocalization(Item_Name);

        int Item_Merge = 0;
        string Item_Description = initial.GetData<StringType>(
                DataTable_KEYS.Balls.TableName,
                itemId,
                DataTable_KEYS.Balls.Ball._Description).Value;

        int Item_Weight = initial.GetData<IntType>(
                DataTable_KEYS.Balls.TableName,
                itemId,
                DataTable_KEYS.Balls.Ball._Weight).Value;

        int Item_MaxChipSlot = initial.GetData<IntType>(
            DataTable_KEYS.Balls.TableName,
            itemId,
            DataTable_KEYS.Balls.Ball._MaxChipCount).Value;
        List<string> statNames = initial.GetData<StringListType>(
            DataTable_KEYS.Balls.TableName,
            itemId,
            DataTable_KEYS.Balls.Ball._StatNames).Value;
        List<int> statUpgradeList = initial.GetData<IntListType>(
            DataTable_KEYS.Balls.TableName,
            itemId,
            DataTable_KEYS.Balls.Ball._StatUpgradeValue).Value;
        Item_Description = LocalizeString.GetBallsLocalization(Item_Description);
        // The text is localized first, and the creator then fills it in with the stat names and
        // upgrade values.
        Item_Description = ItemDescriptionCreator.instance.GetBallDescription(
            Item_Description, statNames, statUpgradeList, Item_Weight, Item_MaxChipSlot);

        bool isMergable = initial.GetData<BoolType>(
                DataTable_KEYS.Balls.TableName,
                itemId,
                DataTable_KEYS.Balls.Ball._IsMergable).Value;

        item.Init(Item_Name, Item_Merge, Item_Sprite, ItemEnum.ball, itemId, Item_Description, this.transform, isMergable);
        // Items start hidden and fixed in place; SetSelectedCharacter activates them when shown.
        item.gameObject.SetActive(false);
        item.moveAble = false;

        return item;
    }

    /// <summary>
    /// Creates one chip item from the Chips table. Unlike balls, its merge value comes from the
    /// rarity field, and its description uses the general item description rather than the ball
    /// format.
    /// </summary>
    private InventoryAbstractItem LoadChip(string itemId)
    {
        InventoryAbstractItem item;
        item = Instantiate(inventoryChipPrefab, Vector3.zero, Quaternion.identity);
        Sprite Item_Sprite = initial.GetData<SpriteType>(
                DataTable_KEYS.Chips.TableName,
                itemId,
                DataTable_KEYS.Chips.Chip._Sprite).Load();
        string Item_Name = initial.GetData<StringType>(
                DataTable_KEYS.Chips.TableName,
                itemId,
                DataTable_KEYS.Chips.Chip._Name).Value;
        Item_Name = LocalizeString.GetCharacterChipLocalization(Item_Name);

        int Item_Merge = initial.GetData<IntType>(
            DataTable_KEYS.Chips.TableName,
            itemId,
            DataTable_KEYS.Chips.Chip._Rarity).Value;

        string Item_Description = initial.GetData<StringType>(
                DataTable_KEYS.Chips.TableName,
                itemId,
                DataTable_KEYS.Chips.Chip._Description).Value;

        List<string> statNames = initial.GetData<StringListType>(
            DataTable_KEYS.Chips.TableName,
            itemId,
            DataTable_KEYS.Chips.Chip._StatNames).Value;
        List<int> statUpgradeList = initial.GetData<IntListType>(
            DataTable_KEYS.Chips.TableName,
            itemId,
            DataTable_KEYS.Chips.Chip._StatUpgradeValue).Value;
        Item_Description = LocalizeString.GetCharacterChipLocalization(Item_Description);
        Item_Description = ItemDescriptionCreator.instance.GetItemDescription(Item_Description, statNames, statUpgradeList);

        bool isMergable = initial.GetData<BoolType>(
                DataTable_KEYS.Chips.TableName,
                itemId,
                DataTable_KEYS.Chips.Chip._IsMergable).Value;

        item.Init(Item_Name, Item_Merge, Item_Sprite, ItemEnum.chip, itemId, Item_Description, this.transform, isMergable);
        item.gameObject.SetActive(false);
        item.moveAble = false;
        return item;

    }
}
