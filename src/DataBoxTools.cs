/*
 * Static helpers over three Databox databases, named by the parameters: an initial template
 * database, a per-run save and a game-progression save. The Add methods load any database not yet
 * loaded, copy a template entry from initial into runSave under a new key from GenerateId, and
 * return that key. The random variants first pick a template name from a progression Unlocked list
 * in gameSave. Adding a ball also copies every ball chip it lists and swaps each listed name for
 * the new chip's key. Most other methods return the stored value object, and callers such as
 * DecreaseGumCoins change its Value directly.
 */
using Databox;
using Databox.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Library for collection of static methods that are used for Databox.
/// </summary>
public static class DataBoxTools
{
    /// <summary>
    /// Tries the exact name with Type.GetType first. Only if that fails does it scan the
    /// DataboxType-derived types for one whose full name contains the string anywhere. The loop
    /// never breaks, so with several matches the last one enumerated wins, and with none the result
    /// is null.
    /// </summary>
    public static Type GetTypeFromString(string _typeName)
    {
        Type type = Type.GetType(_typeName);
        if (type == null)
        {
            foreach (Type type2 in ReflectionHelpers.GetAllDerivedTypes(AppDomain.CurrentDomain, typeof(DataboxType)))
            {
                if (type2.FullName.Contains(_typeName))
                {
                    type = type2;
                }
            }
        }

        return type;
    }

    /// <summary>
    /// Running counter used only by GenerateId. It is static, so every call shares it, and the
    /// shown code only increments it.
    /// </summary>
    private static int idCount;

    /// <summary>
    /// Builds an entry key from the local clock and a running count, for example "date time 123 4",
    /// so keys made within the same millisecond still differ.
    /// </summary>
    public static string GenerateId()
    {
        // The date part uses the current culture's format, so the key text differs between
        // locales. idCount++ yields the value before incrementing, so the first key ends in " 0".
        return DateTime.Now.ToString() + " " + DateTime.Now.Millisecond.ToString() + " " + idCount++;
    }

    /// <summary>
    /// Loads gameSave if needed, then reads the literal "Unlocked" string list of the named entry
    /// in the GameProgression table and returns one element at random.
    /// </summary>
    public static string GetRandomIDfromTable(DataboxObject gameSave, string entryName)
    {
        if (!gameSave.databaseLoaded)
        {
            gameSave.LoadDatabase();
        }

        List<string> list = gameSave.GetData<StringListType>(DataTable_KEYS.GameProgression.TableName, entryName, "Unlocked").Value;
        // The int overload of Random.Range excludes its upper bound, so a list of 3 gives indexes
        // 0 to 2. An empty list gives Range(0, 0) = 0, and indexing it throws
        // ArgumentOutOfRangeException.
        string ret = list[UnityEngine.Random.Range(0, list.Count)];
        Debug.Log("GetRandomIDfromTable : " + ret);
        return ret;
    }

    /// <summary>
    /// Character-chip variant: it picks an unlocked chip name from gameSave and passes it to
    /// AddChipFromInitial, returning the run-save key.
    /// </summary>
    public static string AddUnlockedRandomChip(DataboxObject initial, DataboxObject runSave, DataboxObject gameSave)
    {
        return AddChipFromInitial(initial, runSave, GetRandomIDfromTable(gameSave, DataTable_KEYS.GameProgression.CharChips.EntryName));
    }

    /// <summary>
    /// Both databases are loaded on demand, so callers need not prepare them. chipName is a
    /// template key in initial's Chips table, while the returned key addresses the new copy in
    /// runSave, as CheckItemExists expects.
    /// </summary>
    public static string AddChipFromInitial(DataboxObject initial, DataboxObject runSave, string chipName)
    {
        if (!runSave.databaseLoaded)
        {
            runSave.LoadDatabase();
        }

        if (!initial.databaseLoaded)
        {
            initial.LoadDatabase();
        }

        // The key is made before registering so the same string can be handed back to the caller.
        string entryName = GenerateId();
        initial.RegisterToDatabase(runSave, DataTable_KEYS.Chips.TableName, chipName, DataTable_KEYS.Chips.TableName, entryName);

        return entryName;
    }

    /// <summary>
    /// Same pattern as AddUnlockedRandomChip, drawing from the BallChips progression entry and the
    /// BallChips table.
    /// </summary>
    public static string AddUnlockedRandomBallChip(DataboxObject initial, DataboxObject runSave, DataboxObject gameSave)
    {
        return AddBallChipFromInitial(initial, runSave, GetRandomIDfromTable(gameSave, DataTable_KEYS.GameProgression.BallChips.EntryName));
    }

    /// <summary>
    /// Identical to AddChipFromInitial except that it works on the BallChips table;
    /// AddBallFromInitial calls it once per chip a ball carries.
    /// </summary>
    public static string AddBallChipFromInitial(DataboxObject initial, DataboxObject runSave, string ballChipName)
    {
        if (!runSave.databaseLoaded)
        {
            runSave.LoadDatabase();
        }

        if (!initial.databaseLoaded)
        {
            initial.LoadDatabase();
        }

        string entryName = GenerateId();
        initial.RegisterToDatabase(runSave, DataTable_KEYS.BallChips.TableName, ballChipName, DataTable_KEYS.BallChips.TableName, entryName);

        return entryName;
    }

    /// <summary>
    /// Same pattern for balls; the chips the chosen ball lists are copied too, through
    /// AddBallFromInitial.
    /// </summary>
    public static string AddUnlockedRandomBall(DataboxObject initial, DataboxObject runSave, DataboxObject gameSave)
    {
        return AddBallFromInitial(initial, runSave, GetRandomIDfromTable(gameSave, DataTable_KEYS.GameProgression.Balls.EntryName));
    }

    /// <summary>
    /// After copying the ball, it gives the new ball its own chip entries. For example, a _BallChip
    /// list of ["A", "B"] becomes two generated keys, each naming a fresh BallChips entry in
    /// runSave. Both databases are already loaded here, so the loaded checks inside
    /// AddBallChipFromInitial pass straight through.
    /// </summary>
    public static string AddBallFromInitial(DataboxObject initial, DataboxObject runSave, string ballName)
    {
        if (!runSave.databaseLoaded)
        {
            runSave.LoadDatabase();
        }

        if (!initial.databaseLoaded)
        {
            initial.LoadDatabase();
        }

        string entryName = GenerateId();
        initial.RegisterToDatabase(runSave, DataTable_KEYS.Balls.TableName, ballName, DataTable_KEYS.Balls.TableName, entryName);

        // Reads the chip list from the new entry in runSave, not from the template, so only the
        // run copy has its names replaced.
        StringListType list = runSave.GetValuesFromEntry(DataTable_KEYS.Balls.TableName, entryName)[DataTable_KEYS.Balls.Ball._BallChip][typeof(StringListType)] as StringListType;
        string id;
        // An index loop is used because elements are overwritten, and setting an element through
        // the List indexer would invalidate a foreach enumerator.
        for (int i = 0; i < list.Value.Count; i++)
        {
            id = AddBallChipFromInitial(initial, runSave, list.Value[i]);
            list.Value[i] = id;
        }

        return entryName;
    }

    /// <summary>
    /// Maps the item kind to its runSave table and checks for an entry keyed ID, that is, a key
    /// returned by the Add methods rather than a template name. Any other ItemEnum value returns
    /// false.
    /// </summary>
    public static bool CheckItemExists(DataboxObject runSave, ItemEnum type, string ID)
    {
        switch (type)
        {
            case ItemEnum.Ball:
                return runSave.GetEntriesFromTable(DataTable_KEYS.Balls.TableName).ContainsKey(ID);
            case ItemEnum.Ballchip:
                return runSave.GetEntriesFromTable(DataTable_KEYS.BallChips.TableName).ContainsKey(ID);
            case ItemEnum.Charchip:
                return runSave.GetEntriesFromTable(DataTable_KEYS.Chips.TableName).ContainsKey(ID);
            default:
                return false;
        }
    }

    /// <summary>
    /// Returns the IntType object rather than an int, so the increase and decrease helpers can
    /// change its Value.
    /// </summary>
    public static IntType GetGumCoins(DataboxObject gameSave)
    {
        return gameSave.GetData<IntType>(DataTable_KEYS.GameProgression.TableName,
            DataTable_KEYS.GameProgression.Consumables.EntryName,
            DataTable_KEYS.GameProgression.Consumables._GumCoins
        );
    }

    /// <summary>
    /// There is no floor: a balance of 10 decreased by 15 becomes -5, and a negative amount raises
    /// the balance.
    /// </summary>
    public static void DecreaseGumCoins(DataboxObject gameSave, int amount)
    {
        GetGumCoins(gameSave).Value -= amount;
    }

    public static void IncreaseGumCoins(DataboxObject gameSave, int amount)
    {
        GetGumCoins(gameSave).Value += amount;
    }

    /// <summary>
    /// entry is a template key in initial, not a run-save key. Item kinds without a case get the
    /// literal "Error".
    /// </summary>
    public static string GetItemName(DataboxObject initial, string entry, ItemEnum type)
    {
        switch (type)
        {
            case ItemEnum.Ball:
                return initial.GetData<StringType>(DataTable_KEYS.Balls.TableName, entry, DataTable_KEYS.Balls.Ball._Name).Value;
            case ItemEnum.Ballchip:
                return initial.GetData<StringType>(DataTable_KEYS.BallChips.TableName, entry, DataTable_KEYS.BallChips.BallChip._Name).Value;
            case ItemEnum.Charchip:
                return initial.GetData<StringType>(DataTable_KEYS.Chips.TableName, entry, DataTable_KEYS.Chips.Chip._Name).Value;
            default:
                return "Error";
        }
    }

    /// <summary>
    /// Reads the same raw _Name as GetItemName and passes it to the LocalizeString method for that
    /// kind. The "Error" fallback is not localized.
    /// </summary>
    public static string GetLocalizedItemName(DataboxObject initial, string entry, ItemEnum type)
    {
        switch (type)
        {
            case ItemEnum.Ball:
                return LocalizeString.GetBallsLocalization(initial.GetData<StringType>(DataTable_KEYS.Balls.TableName, entry, 
                    DataTable_KEYS.Balls.Ball._Name).Value);
            case ItemEnum.Ballchip:
                return LocalizeString.GetBallChipsLocalization(initial.GetData<StringType>(DataTable_KEYS.BallChips.TableName, entry, 
                    DataTable_KEYS.BallChips.BallChip._Name).Value);
            case ItemEnum.Charchip:
                return LocalizeString.GetCharacterChipLocalization(initial.GetData<StringType>(DataTable_KEYS.Chips.TableName, entry, 
                    DataTable_KEYS.Chips.Chip._Name).Value);
            default:
                return "Error";
        }
    }

    /// <summary>
    /// Reads the SpriteType field of a template Chips entry and calls Load on it to get the Sprite;
    /// the next two methods do the same for ball chips and balls.
    /// </summary>
    public static Sprite GetCharChipSprite(DataboxObject initial, string entry)
    {
        return (initial.GetData<SpriteType>(DataTable_KEYS.Chips.TableName, entry, DataTable_KEYS.Chips.Chip._Sprite)).Load();
    }

    public static Sprite GetBallChipSprite(DataboxObject initial, string entry)
    {
        return (initial.GetData<SpriteType>(DataTable_KEYS.BallChips.TableName, entry, DataTable_KEYS.BallChips.BallChip._Sprite)).Load();
    }

    public static Sprite GetBallSprite(DataboxObject initial, string entry)
    {
        return (initial.GetData<SpriteType>(DataTable_KEYS.Balls.TableName, entry, DataTable_KEYS.Balls.Ball._Sprite)).Load();
    }

    /// <summary>
    /// Each of balls, ball chips, character chips and characters has one GameProgression entry
    /// holding a Locked and an Unlocked string list. The getters below return the list object, and
    /// the Add and Remove helpers edit its Value in place.
    /// </summary>
    public static StringListType GetLockedBalls(DataboxObject gameSave)
    {
        return gameSave.GetData<StringListType>(DataTable_KEYS.GameProgression.TableName,
            DataTable_KEYS.GameProgression.Balls.EntryName,
            DataTable_KEYS.GameProgression.Balls._Locked
        );
    }

    public static StringListType GetUnLockedBalls(DataboxObject gameSave)
    {
        return gameSave.GetData<StringListType>(DataTable_KEYS.GameProgression.TableName,
            DataTable_KEYS.GameProgression.Balls.EntryName,
            DataTable_KEYS.GameProgression.Balls._Unlocked
        );
    }

    /// <summary>
    /// List.Add does not check for duplicates, so adding a name twice stores it twice and doubles
    /// its chance in GetRandomIDfromTable. The Locked list is left alone; RemoveLockedBall handles
    /// that separately.
    /// </summary>
    public static void AddUnlockedBall(DataboxObject gameSave, string entry)
    {
        gameSave.GetData<StringListType>(DataTable_KEYS.GameProgression.TableName,
            DataTable_KEYS.GameProgression.Balls.EntryName,
            DataTable_KEYS.GameProgression.Balls._Unlocked
        ).Value.Add(entry);
    }

    /// <summary>
    /// List.Remove drops only the first matching name and does nothing if the name is absent.
    /// </summary>
    public static void RemoveLockedBall(DataboxObject gameSave, string entry)
    {
        gameSave.GetData<StringListType>(DataTable_KEYS.GameProgression.TableName,
            DataTable_KEYS.GameProgression.Balls.EntryName,
            DataTable_KEYS.GameProgression.Balls._Locked
        ).Value.Remove(entry);
    }

    public static StringListType GetLockedBallChips(DataboxObject gameSave)
    {
        return gameSave.GetData<StringListType>(DataTable_KEYS.GameProgression.TableName,
            DataTable_KEYS.GameProgression.BallChips.EntryName,
            DataTable_KEYS.GameProgression.BallChips._Locked
        );
    }

    public static StringListType GetUnLockedBallChips(DataboxObject gameSave)
    {
        return gameSave.GetData<StringListType>(DataTable_KEYS.GameProgression.TableName,
            DataTable_KEYS.GameProgression.BallChips.EntryName,
            DataTable_KEYS.GameProgression.BallChips._Unlocked
        );
    }

    public static void AddUnlockedBallChip(DataboxObject gameSave, string entry)
    {
        gameSave.GetData<StringListType>(DataTable_KEYS.GameProgression.TableName,
            DataTable_KEYS.GameProgression.BallChips.EntryName,
            DataTable_KEYS.GameProgression.BallChips._Unlocked
        ).Value.Add(entry);
    }

    public static void RemoveLockedBallChip(DataboxObject gameSave, string entry)
    {
        gameSave.GetData<StringListType>(DataTable_KEYS.GameProgression.TableName,
            DataTable_KEYS.GameProgression.BallChips.EntryName,
            DataTable_KEYS.GameProgression.BallChips._Locked
        ).Value.Remove(entry);
    }

    public static StringListType GetLockedCharChips(DataboxObject gameSave)
    {
        return gameSave.GetData<StringListType>(DataTable_KEYS.GameProgression.TableName,
            DataTable_KEYS.GameProgression.CharChips.EntryName,
            DataTable_KEYS.GameProgression.CharChips._Locked
        );
    }

    public static StringListType GetUnLockedCharChips(DataboxObject gameSave)
    {
        return gameSave.GetData<StringListType>(DataTable_KEYS.GameProgression.TableName,
            DataTable_KEYS.GameProgression.CharChips.EntryName,
            DataTable_KEYS.GameProgression.CharChips._Unlocked
        );
    }

    public static void AddUnlockedCharChip(DataboxObject gameSave, string entry)
    {
        gameSave.GetData<StringListType>(DataTable_KEYS.GameProgression.TableName,
            DataTable_KEYS.GameProgression.CharChips.EntryName,
            DataTable_KEYS.GameProgression.CharChips._Unlocked
        ).Value.Add(entry);
    }

    public static void RemoveLockedCharChip(DataboxObject gameSave, string entry)
    {
        gameSave.GetData<StringListType>(DataTable_KEYS.GameProgression.TableName,
            DataTable_KEYS.GameProgression.CharChips.EntryName,
            DataTable_KEYS.GameProgression.CharChips._Locked
        ).Value.Remove(entry);
    }

    public static StringListType GetLockedCharacters(DataboxObject gameSave)
    {
        return gameSave.GetData<StringListType>(DataTable_KEYS.GameProgression.TableName,
            DataTable_KEYS.GameProgression.Characters.EntryName,
            DataTable_KEYS.GameProgression.Characters._Locked
        );
    }

    /// <summary>
    /// Characters alone have helpers to add to the Locked list and to remove from the Unlocked
    /// list, so they can be moved in either direction.
    /// </summary>
    public static void AddLockedCharacter(DataboxObject gameSave, string entry)
    {
        gameSave.GetData<StringListType>(DataTable_KEYS.GameProgression.TableName,
            DataTable_KEYS.GameProgression.Characters.EntryName,
            DataTable_KEYS.GameProgression.Characters._Locked
        ).Value.Add(entry);
    }

    public static void RemoveLockedCharacter(DataboxObject gameSave, string entry)
    {
        gameSave.GetData<StringListType>(DataTable_KEYS.GameProgression.TableName,
            DataTable_KEYS.GameProgression.Characters.EntryName,
            DataTable_KEYS.GameProgression.Characters._Locked
        ).Value.Remove(entry);
    }

    public static StringListType GetUnlockedCharacters(DataboxObject gameSave)
    {
        return gameSave.GetData<StringListType>(DataTable_KEYS.GameProgression.TableName,
            DataTable_KEYS.GameProgression.Characters.EntryName,
            DataTable_KEYS.GameProgression.Characters._Unlocked
        );
    }

    public static void AddUnlockedCharacter(DataboxObject gameSave, string entry)
    {
        gameSave.GetData<StringListType>(DataTable_KEYS.GameProgression.TableName,
            DataTable_KEYS.GameProgression.Characters.EntryName,
            DataTable_KEYS.GameProgression.Characters._Unlocked
        ).Value.Add(entry);
    }

    public static void RemoveUnlockedCharacter(DataboxObject gameSave, string entry)
    {
        gameSave.GetData<StringListType>(DataTable_KEYS.GameProgression.TableName,
            DataTable_KEYS.GameProgression.Characters.EntryName,
            DataTable_KEYS.GameProgression.Characters._Unlocked
        ).Value.Remove(entry);
    }

    /// <summary>
    /// Uses the progression Characters entry name as a table name in initial, so that table and the
    /// progression entry must share the name. The field value is found through the entry's data
    /// dictionary, keyed first by field and then by value type; the as cast yields null if the
    /// stored type differs.
    /// </summary>
    public static Sprite GetCharacterSprite(DataboxObject initial, string entry)
    {
        return ((initial.GetEntryFromTable(DataTable_KEYS.GameProgression.Characters.EntryName, entry).data[DataTable_KEYS.Character._Sprite][typeof(SpriteType)]) as SpriteType).Load();
    }

    /// <summary>
    /// Reads from the same characters table of initial as GetCharacterSprite.
    /// </summary>
    public static string GetCharacterName(DataboxObject initial, string entry)
    {
        return initial.GetData<StringType>(DataTable_KEYS.GameProgression.Characters.EntryName, entry, DataTable_KEYS.Character._Name).Value;
    }

    /// <summary>
    /// Reads from runSave's Game table, so it gives the character of the current run rather than a
    /// template.
    /// </summary>
    public static string GetCurrentCharacterName(DataboxObject runSave)
    {
        return runSave.GetData<StringType>(DataTable_KEYS.Game.TableName,
            DataTable_KEYS.Character.EntryName,
            DataTable_KEYS.Character._Name
        ).Value.ToString();
    }

    /// <summary>
    /// Achievements keep only an Unlocked list in GameProgression, with add and remove helpers
    /// below.
    /// </summary>
    public static StringListType GetUnlockedAchievements(DataboxObject gameSave)
    {
        return gameSave.GetData<StringListType>(DataTable_KEYS.GameProgression.TableName,
            DataTable_KEYS.GameProgression.Achievements.EntryName,
            DataTable_KEYS.GameProgression.Achievements._Unlocked
        );
    }

    public static void AddUnlockedAchievement(DataboxObject gameSave, string entry)
    {
        gameSave.GetData<StringListType>(DataTable_KEYS.GameProgression.TableName,
            DataTable_KEYS.GameProgression.Achievements.EntryName,
            DataTable_KEYS.GameProgression.Achievements._Unlocked
        ).Value.Add(entry);
    }

    public static void RemoveUnlockedAchievement(DataboxObject gameSave, string entry)
    {
        gameSave.GetData<StringListType>(DataTable_KEYS.GameProgression.TableName,
            DataTable_KEYS.GameProgression.Achievements.EntryName,
            DataTable_KEYS.GameProgression.Achievements._Unlocked
        ).Value.Remove(entry);
    }

    /// <summary>
    /// The achievement getters read gameSave's Achievements table by achievement key. Progress
    /// values come back as IntType objects, so they can be advanced by changing Value.
    /// </summary>
    public static IntType GetAchievementCurrentProgress(DataboxObject gameSave, string entry)
    {
        return gameSave.GetData<IntType>(DataTable_KEYS.Achievements.TableName, entry, DataTable_KEYS.Achievements.Achievement._CurrentProgress);
    }

    public static IntType GetAchievementGoalProgress(DataboxObject gameSave, string entry)
    {
        return gameSave.GetData<IntType>(DataTable_KEYS.Achievements.TableName, entry, DataTable_KEYS.Achievements.Achievement._GoalProgress);
    }

    public static ItemEnumType GetAchievementItemType(DataboxObject gameSave, string entry)
    {
        return gameSave.GetData<ItemEnumType>(DataTable_KEYS.Achievements.TableName, entry, DataTable_KEYS.Achievements.Achievement._ItemType);
    }

    public static StringType GetAchievementItemKey(DataboxObject gameSave, string entry)
    {
        return gameSave.GetData<StringType>(DataTable_KEYS.Achievements.TableName, entry, DataTable_KEYS.Achievements.Achievement._ItemKey);
    }

    public static IntType GetAchievementGumCoins(DataboxObject gameSave, string entry)
    {
        return gameSave.GetData<IntType>(DataTable_KEYS.Achievements.TableName, entry, DataTable_KEYS.Achievements.Achievement._GumCoins);
    }

    /// <summary>
    /// Goes through the entry's data dictionary, the same way as GetCharacterSprite.
    /// </summary>
    public static Sprite GetAchievementIconSprite(DataboxObject gameSave, string entry)
    {
        return ((gameSave.GetEntryFromTable(DataTable_KEYS.Achievements.TableName, entry).data[DataTable_KEYS.Achievements.Achievement._IconSprite][typeof(SpriteType)]) as SpriteType).Load();
    }

    public static string GetAchievementTitleLocalized(DataboxObject gameSave, string entry)
    {
        // Title and description both go through GetAchievementLocalization, so both keys must live
        // in the achievement localization source.
        return LocalizeString.GetAchievementLocalization(gameSave.GetData<StringType>(DataTable_KEYS.Achievements.TableName, entry, DataTable_KEYS.Achievements.Achievement._Title).Value);
    }

    public static string GetAchievementDescriptionLocalized(DataboxObject gameSave, string entry)
    {
        return LocalizeString.GetAchievementLocalization(gameSave.GetData<StringType>(DataTable_KEYS.Achievements.TableName, entry, DataTable_KEYS.Achievements.Achievement._Description).Value);
    }

    public static AchievementTypeEnum GetAchievementType(DataboxObject gameSave, string entry)
    {
        return gameSave.GetData<AchievementTypeEnum>
            (DataTable_KEYS.Achievements.TableName, entry, DataTable_KEYS.Achievements.Achievement._AchievementType);
    }

    /// <summary>
    /// Loads the stored resource; the as cast gives null if it is not a GameObject.
    /// </summary>
    public static GameObject GetAchievementObserver(DataboxObject gameSave, string entry)
    {
        return gameSave.GetData<ResourceType>(DataTable_KEYS.Achievements.TableName, entry, 
            DataTable_KEYS.Achievements.Achievement._ObserverPrefab).Load() as GameObject;
    }

    /// <summary>
    /// Drops the whole Balls table from runSave, including every ball entry the Add methods created
    /// there; the next two methods do the same for ball chips and character chips.
    /// </summary>
    public static void RemoveBallsTable(DataboxObject runSave)
    {
        runSave.RemoveDatabaseTable(DataTable_KEYS.Balls.TableName);
    }

    public static void RemoveBallChipsTable(DataboxObject runSave)
    {
        runSave.RemoveDatabaseTable(DataTable_KEYS.BallChips.TableName);
    }

    public static void RemoveCharChipsTable(DataboxObject runSave)
    {
        runSave.RemoveDatabaseTable(DataTable_KEYS.Chips.TableName);
    }

    /// <summary>
    /// Reads the GameRunState entry of runSave's Game table and returns a plain value, as
    /// GetStageFinished also does.
    /// </summary>
    public static int GetCurrentStageX(DataboxObject runSave)
    {
        return runSave.GetData<IntType>(
            DataTable_KEYS.Game.TableName,
            DataTable_KEYS.Game.GameRunState.EntryName,
            DataTable_KEYS.Game.GameRunState._CurrentStageX
        ).Value;
    }

    public static bool GetStageFinished(DataboxObject runSave)
    {
        return runSave.GetData<BoolType>(
            DataTable_KEYS.Game.TableName,
            DataTable_KEYS.Game.GameRunState.EntryName,
            DataTable_KEYS.Game.GameRunState._StageFinished
        ).Value;
    }

    /// <summary>
    /// Unlike the neighbouring getters, this one is an extension method and returns the IntType
    /// object, so it can be called as runSave.GetCurrentBiotop() and its Value can be set directly.
    /// </summary>
    public static IntType GetCurrentBiotop(this DataboxObject runSave)
    {
        return runSave.GetData<IntType>(
            DataTable_KEYS.Game.TableName,
            DataTable_KEYS.Game.GameRunState.EntryName,
            DataTable_KEYS.Game.GameRunState._Biotop
        );
    }

    /// <summary>
    /// Returns the list object of cleared biotope ids held in the run state.
    /// </summary>
    public static IntListType GetCurrentClearedBiotopes(DataboxObject runSave)
    {
        return runSave.GetData<IntListType>(DataTable_KEYS.Game.TableName,
            DataTable_KEYS.Game.GameRunState.EntryName,
            DataTable_KEYS.Game.GameRunState._ClearedBiotopes);
    }

    /// <summary>
    /// Reads the Streaming channel string from a separate settings database, not from the game or
    /// run saves.
    /// </summary>
    public static StringType GetChannel(DataboxObject settingsSave)
    {
        return settingsSave.GetData<StringType>(DataTable_KEYS.Settings.TableName, 
            DataTable_KEYS.Settings.Streaming.EntryName, 
            DataTable_KEYS.Settings.Streaming._Channel);
    }
}
