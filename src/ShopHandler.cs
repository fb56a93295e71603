/*
 * Builds the items that vending machines offer during a run and removes the ones left unsold.
 * GiveMeAItem picks a ball, ball chip or chip at random and has DataBoxTools add an unlocked one
 * to the run save. It reads that item's display data, rolls a rarity for mergable items from
 * cleared biotopes and luck, levels up its stats through LevelUpItem and hands the result to the
 * machine. Each offered id is tracked in itemIds. PutItemToNewItems moves a bought item into the
 * inventory's new items and stops tracking it, and ClearItems deletes whatever is still tracked
 * when the stage is left.
 */
using System.Collections.Generic;
using Databox;
using UnityEngine;

public class ShopHandler : MonoBehaviour
{
    /// <summary>
    /// Keys passed to LocalizeString.GetUILocalization by RarityToText.
    /// </summary>
    private const string Common = "common";
    private const string Uncommon = "uncommon";
    private const string Rare = "rare";
    private const string Epic = "epic";
    private const string Legendary = "legendary";
    private const string Unique = "unique";

    [SerializeField]
    private DataboxObject runSave;
    [SerializeField]
    private DataboxObject initial;
    [SerializeField]
    private DataboxObject gameSave;
    /// <summary>
    /// Set in Awake by the first instance; any later instance destroys its own GameObject.
    /// </summary>
    public static ShopHandler instance { get; private set;}

    /// <summary>
    /// Maps id to item type for every item offered and not yet bought; ClearItems deletes these
    /// entries from runSave.
    /// </summary>
    private Dictionary<string, ItemEnum> itemIds;
    private void Awake()
    {
        // Singleton pattern to ensure only one instance of the ShopHandler exists
        if (instance != null && instance != this)
        {
            // Destroy takes effect at the end of the frame, so the rest of Awake, including the
            // database loads, still runs for this copy.
            Destroy(gameObject); // If an instance already exists and it's not this one, destroy this one
        }
        else
        {
            instance = this; // Set the instance to this one
        }
        itemIds = new Dictionary<string, ItemEnum>();
        // Each save is loaded only if it is not loaded yet; gameSave is not loaded here.
        if (!runSave.databaseLoaded)
        {
            runSave.LoadDatabase();
        }
        if (!initial.databaseLoaded)
        {
            initial.LoadDatabase();
        }
    }

    private void Start()
    {
        // ClearItems unsubscribes itself, so it runs on the first stage exit after Start.
        AbstractStageController.Instance.LeaveStageCallback += ClearItems;
    }

    public void GiveMeAItem(VendingMachine machine)
    {
        string desc = null;
        int damage;
        int dmg;
        // rarity stays 0 until the mergable roll below, so GetBallDamage is called with 0.
        int rarity = 0;
        Sprite image = null;
        string id = null;
        string name = null;
        int price = 99;

        // With int bounds Range excludes the maximum, so random is 1, 2 or 3, one per item table.
        int random = UnityEngine.Random.Range(1, 4);
        bool isMergable = false;
        ItemEnum type = ItemEnum.Ball;
        switch (random)
        {
            case 1:
                //Hole dir einen Ball
                id = DataBoxTools.AddUnlockedRandomBall(initial, runSave, gameSave);
                // id names the entry just placed in runSave, and every read below uses runSave
                // with that id.
                isMergable = runSave.GetData<BoolType>(
                    DataTable_KEYS.Balls.TableName,
                    id,
                    DataTable_KEYS.Balls.Ball._IsMergable
                    ).Value;
                image = runSave.GetData<SpriteType>(
                    DataTable_KEYS.Balls.TableName,
                    id,
                    DataTable_KEYS.Balls.Ball._Sprite
                    ).Load();
                name = runSave.GetData<StringType>(
                    DataTable_KEYS.Balls.TableName,
                    id,
                    DataTable_KEYS.Balls.Ball._Name
                    ).Value;
                name = LocalizeString.GetBallsLocalization(name);

                price = runSave.GetData<IntType>(
                    DataTable_KEYS.Balls.TableName,
                    id,
                    DataTable_KEYS.Balls.Ball._Cost
                    ).Value;
                desc = runSave.GetData<StringType>(
                    DataTable_KEYS.Balls.TableName,
                    id,
                    DataTable_KEYS.Balls.Ball._Description
                    ).Value;
                int value = runSave.GetData<IntType>(
                    DataTable_KEYS.Balls.TableName,
                    id,
                    DataTable_KEYS.Balls.Ball._Weight
                    ).Value;

                // With rarity still 0, this returns the stored damage stat without any level-up
                // bonus.
                dmg = GetBallDamage(runSave, id, rarity);

                damage = runSave.GetData<IntType>(
                    DataTable_KEYS.Balls.TableName,
                    id,
                    DataTable_KEYS.Balls.Ball._MaxChipCount
                    ).Value;
                desc = LocalizeString.GetBallsLocalization(desc);
                type = ItemEnum.Ball;

                break;
            case 2:
                //Hole dir einen Ball Chip
                id = DataBoxTools.AddUnlockedRandomBallChip(initial, runSave, gameSave);
                // Ball chips read the same fields as balls, but from the BallChips table, plus
                // stat names and per-level values.
                isMergable = runSave.GetData<BoolType>(
                    DataTable_KEYS.BallChips.TableName,
                    id,
                    DataTable_KEYS.BallChips.BallChip._IsMergable
                    ).Value;
                image = runSave.GetData<SpriteType>(
                    DataTable_KEYS.BallChips.TableName,
                    id,
                    DataTable_KEYS.BallChips.BallChip._Sprite
                    ).Load();
                name = runSave.GetData<StringType>(
                    DataTable_KEYS.BallChips.TableName,
                    id,
                    DataTable_KEYS.BallChips.BallChip._Name
                    ).Value;
                name = LocalizeString.GetBallChipsLocalization(name);

                price = runSave.GetData<IntType>(
                    DataTable_KEYS.BallChips.TableName,
                    id,
                    DataTable_KEYS.BallChips.BallChip._Cost
                    ).Value;
                desc = runSave.GetData<StringType>(
                    DataTable_KEYS.BallChips.TableName,
                    id,
                    DataTable_KEYS.BallChips.BallChip._Description
                    ).Value;
                // stats and levelUpBoni are declared here and reassigned in the chip case, since
                // all C# switch sections share one scope.
                List<string> stats = runSave.GetData<StringListType>(
                    DataTable_KEYS.BallChips.TableName,
                    id,
                    DataTable_KEYS.BallChips.BallChip._StatNames
                    ).Value;
                List<int> levelUpBoni = runSave.GetData<IntListType>(
                    DataTable_KEYS.BallChips.TableName,
                    id,
                    DataTable_KEYS.BallChips.BallChip._StatUpgradeValue
                    ).Value;
                desc = LocalizeString.GetBallChipsLocalization(desc);
                type = ItemEnum.BallChip;
                break;
            case 3:
                //Hole dir einen Chip
                id = DataBoxTools.AddUnlockedRandomChip(initial, runSave, gameSave);
                isMergable = runSave.GetData<BoolType>(
                    DataTable_KEYS.Chips.TableName,
                    id,
                    DataTable_KEYS.Chips.Chip._IsMergable
                    ).Value;
                image = runSave.GetData<SpriteType>(
                    DataTable_KEYS.Chips.TableName,
                    id,
                    DataTable_KEYS.Chips.Chip._Sprite
                    ).Load();
                name = runSave.GetData<StringType>(
                    DataTable_KEYS.Chips.TableName,
                    id,
                    DataTable_KEYS.Chips.Chip._Name
                    ).Value;
                // Chips use the character chip localization for both name and description.
                name = LocalizeString.GetCharacterChipLocalization(name);

                desc = runSave.GetData<StringType>(
                    DataTable_KEYS.Chips.TableName,
                    id,
                    DataTable_KEYS.Chips.Chip._Description
                    ).Value;
                price = runSave.GetData<IntType>(
                    DataTable_KEYS.Chips.TableName,
                    id,
                    DataTable_KEYS.Chips.Chip._Cost
                    ).Value;
                stats = runSave.GetData<StringListType>(
                    DataTable_KEYS.Chips.TableName,
                    id,
                    DataTable_KEYS.Chips.Chip._StatNames
                    ).Value;
                levelUpBoni = runSave.GetData<IntListType>(
                    DataTable_KEYS.Chips.TableName,
                    id,
                    DataTable_KEYS.Chips.Chip._StatUpgradeValue
                    ).Value;
                desc = LocalizeString.GetCharacterChipLocalization(desc);
                type = ItemEnum.Chip;
                break;
            default:

                break;
        }

        if (isMergable)
        {
            // The number of cleared biotopes in this run sets the rarity range.
            int progession = runSave.GetData<IntListType>(
                    DataTable_KEYS.Game.TableName,
                    DataTable_KEYS.Game.GameRunState.EntryName,
                    DataTable_KEYS.Game.GameRunState._ClearedBiotopes
                    ).Value.Count;
            // The player's luck stat, read once per offer.
            int rarityBonus = PlayerBehaviour.Instance.Stats.Luck.Value;
            // Int Range excludes the maximum. With 3 cleared biotopes this gives 1 or 2, and with
            // 1 it gives 0. With 0 the bounds are equal and Unity returns the minimum, 0.
            int randomRarity = UnityEngine.Random.Range(Mathf.Max(0, progession - 2), progession);
            // Luck acts as a percent chance to raise the rarity by one: with luck 25, the roll
            // from 0 to 99 succeeds when it is below 25.
            if (UnityEngine.Random.Range(0, 100) < rarityBonus)
            {
                randomRarity++;
            }
            // Keeps rarity within the five tiers 0 to 4 that RarityToText names, from common to
            // legendary.
            rarity = Mathf.Clamp(randomRarity, 0, 4);

            // Writes the rolled rarity into runSave and returns the description with stats scaled
            // by it.
            desc = LevelUpItem(id, type, rarity, isMergable);

            // The price scales with the tier: a base price of 10 at rarity 2 costs 30.
            price *= rarity + 1;
        }
        else
        {
            // Non-mergable items keep rarity 0, so the level-up adds nothing to their stats and
            // the price is multiplied by 1.
            desc = LevelUpItem(id, type, 0, isMergable);
            price *= rarity + 1;
        }

        // Dictionary.Add throws if the same id is offered again before it is bought or cleared.
        itemIds.Add(id, type);
        // The machine receives the leveled description and the scaled price.
        machine.SetSellingItem(name, rarity, price, image, desc, id, type, isMergable);
    }

    /// <summary>
    /// Returns the "damage" stat scaled by rarity: a base of 4 and a per-tier value of 2 at rarity
    /// 3 give 2 * 3 + 4 = 10. If no stat is named "damage", IndexOf gives -1 and the list access
    /// throws.
    /// </summary>
    private int GetBallDamage(DataboxObject runSave, string id, int rarity)
    {
        List<string> statNames = runSave.GetData<StringListType>(
        DataTable_KEYS.Balls.TableName,
        id,
        DataTable_KEYS.Balls.Ball._StatNames
        ).Value;
        List<int> basicUpgradeValues = runSave.GetData<IntListType>(
            DataTable_KEYS.Balls.TableName,
            id,
            DataTable_KEYS.Balls.Ball._StatUpgradeValue
            ).Value;
        List<int> levelUpUpgradeValues = runSave.GetData<IntListType>(
            DataTable_KEYS.Balls.TableName,
            id,
            DataTable_KEYS.Balls.Ball._UpgradeValueByLevelUpRarity
            ).Value;


        int index = statNames.IndexOf("damage");

        int damage = basicUpgradeValues[index];
        damage = levelUpUpgradeValues[index] * rarity + damage;
        return damage;
    }

    /// <summary>
    /// All three branches follow the same steps for different tables. Each stores the rarity, then
    /// adds the per-tier bonus times rarity to each stat value in the list returned by GetData. It
    /// then builds a description from the localized text, stat names and new values. Example: a
    /// stored 5 with bonus 2 at rarity 3 becomes 11. The loop walks the stat values and needs the
    /// bonus list to be at least as long. An unknown type returns an empty string without writing
    /// to runSave.
    /// </summary>
    internal string LevelUpItem(string id, ItemEnum itemType,int rarity, bool isMergable)
    {
        switch (itemType)
        {
            case ItemEnum.Ball:
                //Level up the rarity
                runSave.SetData<IntType>(
                DataTable_KEYS.Balls.TableName,
                id,
                DataTable_KEYS.Balls.Ball._Rarity,
                new IntType(rarity)
                );

                //Get the Datatypes
                StringListType statListBall = runSave.GetData<StringListType>(
                    DataTable_KEYS.Balls.TableName,
                    id,
                    DataTable_KEYS.Balls.Ball._StatNames
                    );
                IntListType leveledUpgradeValuesBall = runSave.GetData<IntListType>(
                    DataTable_KEYS.Balls.TableName,
                    id,
                    DataTable_KEYS.Balls.Ball._StatUpgradeValue
                    );
                IntListType levelUpUpgradeBall = runSave.GetData<IntListType>(
                    DataTable_KEYS.Balls.TableName,
                    id,
                    DataTable_KEYS.Balls.Ball._UpgradeValueByLevelUpRarity
                    );
                StringType descriptionBall = runSave.GetData<StringType>(
                    DataTable_KEYS.Balls.TableName,
                    id,
                    DataTable_KEYS.Balls.Ball._Description
                );

                for (int i = 0; i < leveledUpgradeValuesBall.Value.Count; i++)
                {
                    leveledUpgradeValuesBall.Value[i] = leveledUpgradeValuesBall.Value[i] + levelUpUpgradeBall.Value[i] * rarity;
                }
                // The description pairs stat names with the raised values by list position.
                return ItemDescriptionCreator.instance.GetItemDescription(LocalizeString.GetBallsLocalization(descriptionBall.Value), statListBall.Value, leveledUpgradeValuesBall.Value);
            case ItemEnum.BallChip:
                //Level up the rarity
                runSave.SetData<IntType>(
                    DataTable_KEYS.BallChips.TableName,
                    id,
                    DataTable_KEYS.BallChips.BallChip._Rarity,
                    new IntType(rarity)
                    );

                //Get the Datatypes
                StringListType statListBallChip = runSave.GetData<StringListType>(
                    DataTable_KEYS.BallChips.TableName,
                    id,
                    DataTable_KEYS.BallChips.BallChip._StatNames
                    );
                IntListType leveledUpgradeValuesBallChip = runSave.GetData<IntListType>(
                    DataTable_KEYS.BallChips.TableName,
                    id,
                    DataTable_KEYS.BallChips.BallChip._StatUpgradeValue
                    );
                IntListType levelUpUpgradeBallChip = runSave.GetData<IntListType>(
                    DataTable_KEYS.BallChips.TableName,
                    id,
                    DataTable_KEYS.BallChips.BallChip._UpgradeValueByLevelUpRarity
                    );
                StringType descriptionBallChip = runSave.GetData<StringType>(
                    DataTable_KEYS.BallChips.TableName,
                    id,
                    DataTable_KEYS.BallChips.BallChip._Description
                );


                for (int i = 0; i < leveledUpgradeValuesBallChip.Value.Count; i++)
                {
                    leveledUpgradeValuesBallChip.Value[i] = leveledUpgradeValuesBallChip.Value[i] + levelUpUpgradeBallChip.Value[i] * rarity;
                }
                return ItemDescriptionCreator.instance.GetItemDescription(LocalizeString.GetBallChipsLocalization(descriptionBallChip.Value), statListBallChip.Value, leveledUpgradeValuesBallChip.Value);
            case ItemEnum.Chip:
                //Level up the rarity
                runSave.SetData<IntType>(
                    DataTable_KEYS.Chips.TableName,
                    id,
                    DataTable_KEYS.Chips.Chip._Rarity,
                    new IntType(rarity)
                    );

                //Get the Datatypes
                StringListType statListChip = runSave.GetData<StringListType>(
                    DataTable_KEYS.Chips.TableName,
                    id,
                    DataTable_KEYS.Chips.Chip._StatNames
                    );
                IntListType leveledUpgradeValuesChip = runSave.GetData<IntListType>(
                    DataTable_KEYS.Chips.TableName,
                    id,
                    DataTable_KEYS.Chips.Chip._StatUpgradeValue
                    );
                IntListType levelUpUpgradeChip = runSave.GetData<IntListType>(
                    DataTable_KEYS.Chips.TableName,
                    id,
                    DataTable_KEYS.Chips.Chip._UpgradeValueByLevelUpRarity
                    );
                StringType descriptionChip = runSave.GetData<StringType>(
                    DataTable_KEYS.Chips.TableName,
                    id,
                    DataTable_KEYS.Chips.Chip._Description
                 );


                for (int i = 0; i < leveledUpgradeValuesChip.Value.Count; i++)
                {
                    leveledUpgradeValuesChip.Value[i] = leveledUpgradeValuesChip.Value[i] + levelUpUpgradeChip.Value[i] * rarity;
                }
                return ItemDescriptionCreator.instance.GetItemDescription(LocalizeString.GetCharacterChipLocalization(descriptionChip.Value), statListChip.Value, leveledUpgradeValuesChip.Value);

            default:
                return "";
        }
    }

    /// <summary>
    /// Removing the id here keeps ClearItems from deleting a bought item when the stage is left.
    /// </summary>
    public void PutItemToNewItems(string id, ItemEnum itemType)
    {
        // The bought item is appended to the inventory's new items list in runSave as an id plus
        // its type.
        runSave.GetData<ItemListType>(DataTable_KEYS.Game.TableName,
            DataTable_KEYS.Game.Inventory.EntryName,
            DataTable_KEYS.Game.Inventory._NewItems).Value.Add(new ItemIdType(id, itemType));
        itemIds.Remove(id);
    }

    /// <summary>
    /// Runs on stage exit and deletes every item still tracked, meaning offered but not bought,
    /// from its runSave table.
    /// </summary>
    private void ClearItems() 
    {
        string table;
        foreach (var item in itemIds)
        {
            switch(item.Value){
                case ItemEnum.Ball:
                    table = DataTable_KEYS.Balls.TableName;
                    // Skips only this ball while it is the only one left, so the last ball is never
                    // removed.
                    if(runSave.GetEntriesFromTable(DataTable_KEYS.Balls.TableName).Count == 1)
                    {
                        // continue applies to the foreach, so this ball is neither removed nor
                        // saved.
                        continue;
                    }
                    // The chips copied onto the unsold ball go with it.
                    foreach (string chipId in runSave.GetData<StringListType>(table, item.Key, DataTable_KEYS.Balls.Ball._BallChip).Value)
                    {
                        runSave.RemoveEntry(DataTable_KEYS.BallChips.TableName, chipId);
                    }
                    break;
                case ItemEnum.BallChip :
                    table = DataTable_KEYS.BallChips.TableName;
                    break;
                case ItemEnum.Chip :
                    table = DataTable_KEYS.Chips.TableName;
                    break;
                default:
                    table = string.Empty;
                    break;
            }
            
            // The database is saved after each single removal.
            runSave.RemoveEntry(table, item.Key);
            runSave.SaveDatabase();
        }
        AbstractStageController.Instance.LeaveStageCallback -= ClearItems;
    }

    /// <summary>
    /// -1 is the unique tier; any value outside -1 to 4 yields an empty string.
    /// </summary>
    public static string RarityToText(int rarity)
    {
        switch (rarity)
        {
            case -1:
                return LocalizeString.GetUILocalization(Unique);
            case 0:
                return LocalizeString.GetUILocalization(Common);
            case 1:
                return LocalizeString.GetUILocalization(Uncommon);
            case 2:
                return LocalizeString.GetUILocalization(Rare);
            case 3:
                return LocalizeString.GetUILocalization(Epic);
            case 4:
                return LocalizeString.GetUILocalization(Legendary);
            default:
                return "";
        }
    }
}
