/*
 * Holds one character's stats as Databox IntType and StringType values, filled either from a saved
 * run or from the initial character table. Both loaders read the same fourteen fields with the
 * same column keys and differ only in table and entry. A run save reads its single Character entry
 * in the Game table, while a new run reads the row named by characterID in the Characters table.
 * PlayerHealth keeps the CurrentHealth and MaxHealth objects and writes health back into
 * CurrentHealth.
 */
using Databox;
using UnityEngine;

/// <summary>
/// This class stores all player stats
/// </summary>
public class PlayerStats
{
    //Player Stats
    public StringType Name;
    /// <summary>
    /// Upper bound for every health clamp in PlayerHealth.
    /// </summary>
    public IntType MaxHealth;
    /// <summary>
    /// Shared with PlayerHealth, which sets its Value on each heal and hit, so this field always
    /// shows live health.
    /// </summary>
    public IntType CurrentHealth;
    public IntType MaxEnergy;
    public IntType CurrentEnergy;
    public IntType MaxJumps;
    public IntType MaxChipCount;
    public IntType MaxBallCount;
    public IntType KickStrength;
    public IntType PowerLoadingSpeed;
    public IntType CritChance;
    /// <summary>
    /// Percent chance to dodge, compared against a roll of 0..99 in PlayerHealth.
    /// </summary>
    public IntType Dodge;
    public IntType Luck;
    public IntType MaxInventoryCount;

    /// <summary>
    /// Leaves every field null; at least MaxHealth, CurrentHealth and Dodge must be set before
    /// PlayerHealth reads them.
    /// </summary>
    public PlayerStats()
    {
    }

    /// <summary>
    /// Create Player Stats and load the values from the run save
    /// This constructor is used when continue a run
    /// </summary>
    public PlayerStats(DataboxObject runSave)
    {
        // Table and entry come from the DataTable_KEYS constants, so a run save stores a single
        // character entry; only the column key changes from field to field.
        Name = runSave.GetData<StringType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName, DataTable_KEYS.Character._Name);

        MaxHealth = runSave.GetData<IntType>
        (DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName, DataTable_KEYS.Character._MaxHealth);

        CurrentHealth = runSave.GetData<IntType>
        (DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName, DataTable_KEYS.Character._CurrentHealth);

        MaxEnergy = runSave.GetData<IntType>
        (DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName, DataTable_KEYS.Character._MaxEnergy);

        CurrentEnergy = runSave.GetData<IntType>
        (DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName, DataTable_KEYS.Character._CurrentEnergy);

        MaxJumps = runSave.GetData<IntType>
        (DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName, DataTable_KEYS.Character._MaxJumps);

        MaxChipCount = runSave.GetData<IntType>
        (DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName, DataTable_KEYS.Character._MaxChipCount);

        MaxBallCount = runSave.GetData<IntType>
        (DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName, DataTable_KEYS.Character._MaxBallCount);

        KickStrength = runSave.GetData<IntType>
        (DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName, DataTable_KEYS.Character._KickStrength);

        PowerLoadingSpeed = runSave.GetData<IntType>
        (DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName, DataTable_KEYS.Character._PowerLoadingSpeed);

        // Its column key is spelled _Crit_Chance, unlike the field name.
        CritChance = runSave.GetData<IntType>
        (DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName, DataTable_KEYS.Character._Crit_Chance);

        Dodge = runSave.GetData<IntType>
        (DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName, DataTable_KEYS.Character._Dodge);

        Luck = runSave.GetData<IntType>
        (DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName, DataTable_KEYS.Character._Luck);

        MaxInventoryCount = runSave.GetData<IntType>
        (DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName, DataTable_KEYS.Character._MaxInventoryCount);
    }

    /// <summary>
    /// Create Player Stats and assign its values from the initial character data
    /// This constructor is used when starting a new run
    /// </summary>
    public PlayerStats(DataboxObject initial, string characterID)
    {
        // A literal table name, not a DataTable_KEYS constant; characterID selects the row.
        var _dataTableName = "Characters";
        Name = initial.GetData<StringType>
        (_dataTableName, characterID, DataTable_KEYS.Character._Name);

        MaxHealth = initial.GetData<IntType>
        (_dataTableName, characterID, DataTable_KEYS.Character._MaxHealth);

        // Current health and energy also come from the row, so a new run starts at whatever the
        // row stores, not automatically at the maximum.
        CurrentHealth = initial.GetData<IntType>
        (_dataTableName, characterID, DataTable_KEYS.Character._CurrentHealth);

        MaxEnergy = initial.GetData<IntType>
        (_dataTableName, characterID, DataTable_KEYS.Character._MaxEnergy);

        CurrentEnergy = initial.GetData<IntType>
        (_dataTableName, characterID, DataTable_KEYS.Character._CurrentEnergy);

        MaxJumps = initial.GetData<IntType>
        (_dataTableName, characterID, DataTable_KEYS.Character._MaxJumps);

        MaxChipCount = initial.GetData<IntType>
        (_dataTableName, characterID, DataTable_KEYS.Character._MaxChipCount);

        MaxBallCount = initial.GetData<IntType>
        (_dataTableName, characterID, DataTable_KEYS.Character._MaxBallCount);

        KickStrength = initial.GetData<IntType>
        (_dataTableName, characterID, DataTable_KEYS.Character._KickStrength);

        PowerLoadingSpeed = initial.GetData<IntType>
        (_dataTableName, characterID, DataTable_KEYS.Character._PowerLoadingSpeed);

        CritChance = initial.GetData<IntType>
        (_dataTableName, characterID, DataTable_KEYS.Character._Crit_Chance);

        Dodge = initial.GetData<IntType>
        (_dataTableName, characterID, DataTable_KEYS.Character._Dodge);

        Luck = initial.GetData<IntType>
        (_dataTableName, characterID, DataTable_KEYS.Character._Luck);

        MaxInventoryCount = initial.GetData<IntType>
        (_dataTableName, characterID, DataTable_KEYS.Character._MaxInventoryCount);
    }
}
