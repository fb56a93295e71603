/*
 * Prepares three Databox stores at startup by checking each save file against a default store:
 * settings first, then the game save, then the run save. A missing settings or game-save file is
 * built from the defaults. A file that fails to parse is reloaded with encryption off and written
 * back encrypted. A failed run-save load clears that store. When the version stored in settings
 * differs from Application.version, CompareGameSaveFiles migrates the game save in place: it
 * reconciles locked and unlocked lists, resyncs achievements, fills in missing progression entries
 * and clears the run save. Settings must be handled before the game save because the migration
 * reads the version from settings.
 */
using UnityEngine;
using Databox;
using System.IO;
using System.Collections.Generic;
using System;

public class DataBaseIniter : MonoBehaviour
{
    [SerializeField] DataboxObject gameSave, runSave, settingsSave, initial, defaultTables;

    void Awake()
    {
        // The defaults load first because every setup and compare step below copies entries out of
        // defaultTables.
        defaultTables.LoadDatabase();
        #region SETTINGS SETUP
        // With no settings file, a full default set is written and no repair pass is needed.
        if (!File.Exists(settingsSave.savePath))
        {
            SetupSettings();
        }
        else
        {
            try
            {
                settingsSave.LoadDatabase();
                // A store that loads may still lack entries, so it is repaired right after
                // loading.
                CompareSettingsFiles();
            }
            catch (Exception e)
            {
                // Only a parse failure gets a retry. A caught exception with any other message
                // leads to no repair.
                if (e.Message.Contains("unable to parse"))
                {
                    Debug.Log("CATCHED:" + e.Message);
                    // The retry reads the file with encryption off, then turns encryption back on
                    // and saves, so the file is rewritten encrypted before the repair pass runs.
                    settingsSave.encryption = false;
                    settingsSave.LoadDatabase();
                    settingsSave.encryption = true;
                    settingsSave.SaveDatabase();
                    CompareSettingsFiles();
                }
            }
        }
        #endregion

        #region GAMESAVE SETUP
        // With the demo flag set, the game save is rebuilt from defaults on every start, whatever
        // the file holds.
        if (!File.Exists(gameSave.savePath) || StaticSettings.IS_SHOW_DEMO)
        {
            SetupGameSave();
        }
        else
        {
            try
            {
                gameSave.LoadDatabase();
                // A load that throws nothing but leaves databaseLoaded false is treated like a
                // missing file and rebuilt.
                if (!gameSave.databaseLoaded)
                {
                    SetupGameSave();
                }
                else
                {
                    // This reaches the migration only when the saved version differs from the
                    // application version.
                    CompareGameSaveFiles();
                }
            }
            catch (Exception e)
            {
                Debug.Log("CATCHED:" + e.Message);
                // This is the same plaintext-reload-then-encrypt retry used for settings. Other
                // exceptions leave the game save without setup or comparison.
                if (e.Message.Contains("unable to parse"))
                {
                    gameSave.encryption = false;
                    gameSave.LoadDatabase();
                    gameSave.encryption = true;
                    gameSave.SaveDatabase();
                    CompareGameSaveFiles();
                }
            }
        }
        #endregion

        #region RUNSAVE SETUP
        // The run save has no default template. Saving the in-memory store just creates the file.
        if (!File.Exists(runSave.savePath))
        {
            runSave.SaveDatabase();
        }
        else
        {
            try
            {
                runSave.LoadDatabase();
            }
            catch (Exception e)
            {
                // Any load failure throws away the run data: the store is cleared and the empty
                // store is saved over the file.
                Debug.Log("CATCHED:" + e.Message);
                runSave.ClearDatabase();
                runSave.SaveDatabase();
            }
        }
        #endregion
    }

    /// <summary>
    /// Rebuilds the game save from scratch. It clears the store, copies every default Achievements
    /// entry under its own key, copies the listed GameProgression entries, then saves. It runs for
    /// a missing file, a load that reports not loaded, the demo flag and a version reset.
    /// </summary>
    public void SetupGameSave()
    {
        gameSave.ClearDatabase();
        gameSave.AddDatabaseTable(DataTable_KEYS.Achievements.TableName);
        // Copying every default key keeps the achievement set identical to the defaults.
        foreach (var key in defaultTables.GetEntriesFromTable(DataTable_KEYS.Achievements.TableName).Keys) {
            defaultTables.RegisterToDatabase(gameSave, DataTable_KEYS.Achievements.TableName, key, key);
        }

        // ReedemCodes is not in this list. CompareGameSaveFiles adds it when it is absent.
        defaultTables.RegisterToDatabase(gameSave, DataTable_KEYS.GameProgression.TableName, DataTable_KEYS.GameProgression.Characters.EntryName, DataTable_KEYS.GameProgression.Characters.EntryName);
        defaultTables.RegisterToDatabase(gameSave, DataTable_KEYS.GameProgression.TableName, DataTable_KEYS.GameProgression.CharChips.EntryName, DataTable_KEYS.GameProgression.CharChips.EntryName);
        defaultTables.RegisterToDatabase(gameSave, DataTable_KEYS.GameProgression.TableName, DataTable_KEYS.GameProgression.Tutorial.EntryName, DataTable_KEYS.GameProgression.Tutorial.EntryName);
        defaultTables.RegisterToDatabase(gameSave, DataTable_KEYS.GameProgression.TableName, DataTable_KEYS.GameProgression.World.EntryName, DataTable_KEYS.GameProgression.World.EntryName);
        defaultTables.RegisterToDatabase(gameSave, DataTable_KEYS.GameProgression.TableName, DataTable_KEYS.GameProgression.Balls.EntryName, DataTable_KEYS.GameProgression.Balls.EntryName);
        defaultTables.RegisterToDatabase(gameSave, DataTable_KEYS.GameProgression.TableName, DataTable_KEYS.GameProgression.BallChips.EntryName, DataTable_KEYS.GameProgression.BallChips.EntryName);
        defaultTables.RegisterToDatabase(gameSave, DataTable_KEYS.GameProgression.TableName, DataTable_KEYS.GameProgression.Consumables.EntryName, DataTable_KEYS.GameProgression.Consumables.EntryName);
        defaultTables.RegisterToDatabase(gameSave, DataTable_KEYS.GameProgression.TableName, DataTable_KEYS.GameProgression.Achievements.EntryName, DataTable_KEYS.GameProgression.Achievements.EntryName);
        defaultTables.RegisterToDatabase(gameSave, DataTable_KEYS.GameProgression.TableName, DataTable_KEYS.GameProgression.LastGame.EntryName, DataTable_KEYS.GameProgression.LastGame.EntryName);

        gameSave.SaveDatabase();
    }

    /// <summary>
    /// Clears settings and copies the five settings entries from the defaults, Version included, so
    /// a fresh store holds whatever version value the defaults carry.
    /// </summary>
    public void SetupSettings()
    {
        settingsSave.ClearDatabase();
        defaultTables.RegisterToDatabase(settingsSave, DataTable_KEYS.Settings.TableName, DataTable_KEYS.Settings.Audio.EntryName, DataTable_KEYS.Settings.Audio.EntryName);
        defaultTables.RegisterToDatabase(settingsSave, DataTable_KEYS.Settings.TableName, DataTable_KEYS.Settings.Graphics.EntryName, DataTable_KEYS.Settings.Graphics.EntryName);
        defaultTables.RegisterToDatabase(settingsSave, DataTable_KEYS.Settings.TableName, DataTable_KEYS.Settings.Langauge.EntryName, DataTable_KEYS.Settings.Langauge.EntryName);
        defaultTables.RegisterToDatabase(settingsSave, DataTable_KEYS.Settings.TableName, DataTable_KEYS.Settings.Version.EntryName, DataTable_KEYS.Settings.Version.EntryName);
        defaultTables.RegisterToDatabase(settingsSave, DataTable_KEYS.Settings.TableName, DataTable_KEYS.Settings.Streaming.EntryName, DataTable_KEYS.Settings.Streaming.EntryName);
        settingsSave.SaveDatabase();
    }

    void CompareSettingsFiles()
    {
        // Without Audio or Graphics the store is seen as unusable and rebuilt whole, which also
        // drops any other settings it held.
        if(!settingsSave.databaseLoaded ||!settingsSave.EntryExists(DataTable_KEYS.Settings.TableName, DataTable_KEYS.Settings.Audio.EntryName )||!settingsSave.EntryExists(DataTable_KEYS.Settings.TableName, DataTable_KEYS.Settings.Graphics.EntryName))
        {
            SetupSettings();
            return;
        }

        // Later entries are added only when missing, so existing values stay. The store is saved
        // once, and only if something was added.
        bool needsReSaving = false;
     
        if(!settingsSave.EntryExists(DataTable_KEYS.Settings.TableName, DataTable_KEYS.Settings.Version.EntryName))
        {
            defaultTables.RegisterToDatabase(settingsSave, DataTable_KEYS.Settings.TableName, DataTable_KEYS.Settings.Version.EntryName, DataTable_KEYS.Settings.Version.EntryName);
            // The placeholder version "xxx" does not start with '0' and differs from
            // Application.version unless that is also "xxx". CompareGameSaveFiles then takes the
            // migration path, not the reset path.
            settingsSave.GetData<StringType>(DataTable_KEYS.Settings.TableName, DataTable_KEYS.Settings.Version.EntryName, DataTable_KEYS.Settings.Version._Version).Value = "xxx";
            Debug.Log("Add Version to Settings");
            needsReSaving = true;
        }

        if (!settingsSave.EntryExists(DataTable_KEYS.Settings.TableName, DataTable_KEYS.Settings.Langauge.EntryName))
        {
            defaultTables.RegisterToDatabase(settingsSave, DataTable_KEYS.Settings.TableName, DataTable_KEYS.Settings.Langauge.EntryName, DataTable_KEYS.Settings.Langauge.EntryName);
            Debug.Log("Add Language to Settings");
            needsReSaving = true;
        }

        if (!settingsSave.EntryExists(DataTable_KEYS.Settings.TableName, DataTable_KEYS.Settings.Streaming.EntryName))
        {
            defaultTables.RegisterToDatabase(settingsSave, DataTable_KEYS.Settings.TableName, DataTable_KEYS.Settings.Streaming.EntryName, DataTable_KEYS.Settings.Streaming.EntryName);
            Debug.Log("Add Streaming to Settings");
            needsReSaving = true;
        }
        if (needsReSaving)
        {
            settingsSave.SaveDatabase();
        }
    }
    /// <summary>
    /// Chooses one of three outcomes from the saved version string: a full game-save rebuild, an
    /// in-place migration, or nothing when the versions match.
    /// </summary>
    void CompareGameSaveFiles()
    {
        Debug.Log("Application Version: " + Application.version);
        // This reads settingsSave, which Awake has already loaded and repaired before the game
        // save is touched.
        string _SaveVersion = settingsSave.GetData<StringType>(DataTable_KEYS.Settings.TableName, DataTable_KEYS.Settings.Version.EntryName, DataTable_KEYS.Settings.Version._Version).Value;
        Debug.Log("SaveFile Version: " + _SaveVersion);
        // Any saved version starting with '0', such as "0.9.2", forces a rebuild whatever the
        // application version. The new version is saved to settings before the game save is
        // rebuilt.
        if (_SaveVersion.StartsWith('0'))
        {
            Debug.Log("RESET GAMESAVE");
            settingsSave.GetData<StringType>(DataTable_KEYS.Settings.TableName, DataTable_KEYS.Settings.Version.EntryName, DataTable_KEYS.Settings.Version._Version).Value = Application.version;
            Debug.Log("Version Updated to " + Application.version);
            settingsSave.SaveDatabase();
            SetupGameSave();
        }
        else if (_SaveVersion != Application.version)
        {
            // For a different non-zero version, such as "1.2.0" against "1.3.0", the version
            // changes here in memory and is saved with the final SaveDatabase calls. An equal
            // version skips this whole block.
            settingsSave.GetData<StringType>(DataTable_KEYS.Settings.TableName, DataTable_KEYS.Settings.Version.EntryName, DataTable_KEYS.Settings.Version._Version).Value = Application.version;
            Debug.Log("Version Updated to " + Application.version);

            // The Balls entry must exist before its lists are read below, so it is copied from the
            // defaults when absent.
            if (!gameSave.EntryExists(DataTable_KEYS.GameProgression.TableName, DataTable_KEYS.GameProgression.Balls.EntryName))
            {
                defaultTables.RegisterToDatabase(gameSave, DataTable_KEYS.GameProgression.TableName, DataTable_KEYS.GameProgression.Balls.EntryName, DataTable_KEYS.GameProgression.Balls.EntryName);
            }

            // The lists are copies. The callbacks edit the live lists in gameSave, and the copies
            // keep CompareLocksAndUnlocks from enumerating a list that changes underneath it.
            List<string> defaultLocked = new List<string>(DataBoxTools.GetLockedBalls(defaultTables).Value);
            List<string> defaultUnlocked = new List<string>(DataBoxTools.GetUnLockedBalls(defaultTables).Value);
            List<string> gsLocked = new List<string>(DataBoxTools.GetLockedBalls(gameSave).Value);
            List<string> gsUnlocked = new List<string>(DataBoxTools.GetUnLockedBalls(gameSave).Value);

            // The callbacks bind the comparison to the live ball lists in gameSave.
            CompareLocksAndUnlocks(defaultLocked, defaultUnlocked, gsLocked, gsUnlocked,
                AddLocked: (string entry) =>
                {
                    DataBoxTools.GetLockedBalls(gameSave).Value.Add(entry);
                },
                RemoveLocked: (string entry) =>
                {
                    DataBoxTools.GetLockedBalls(gameSave).Value.Remove(entry);
                },
                RemoveUnlocked: (string entry) =>
                {
                    DataBoxTools.GetUnLockedBalls(gameSave).Value.Remove(entry);
                },
                AddUnlocked: (string entry) =>
                {
                    DataBoxTools.GetUnLockedBalls(gameSave).Value.Add(entry);
                });

            // Character chips follow the same pattern as balls: make sure the entry exists, copy
            // the lists, then reconcile.
            if (!gameSave.EntryExists(DataTable_KEYS.GameProgression.TableName, DataTable_KEYS.GameProgression.CharChips.EntryName))
            {
                defaultTables.RegisterToDatabase(gameSave, DataTable_KEYS.GameProgression.TableName, DataTable_KEYS.GameProgression.CharChips.EntryName, DataTable_KEYS.GameProgression.CharChips.EntryName);
            }

            defaultLocked = new List<string>(DataBoxTools.GetLockedCharChips(defaultTables).Value);
            defaultUnlocked = new List<string>(DataBoxTools.GetUnLockedCharChips(defaultTables).Value);
            gsLocked = new List<string>(DataBoxTools.GetLockedCharChips(gameSave).Value);
            gsUnlocked = new List<string>(DataBoxTools.GetUnLockedCharChips(gameSave).Value);

            CompareLocksAndUnlocks(defaultLocked, defaultUnlocked, gsLocked, gsUnlocked,
                AddLocked: (string entry) =>
                {
                    DataBoxTools.GetLockedCharChips(gameSave).Value.Add(entry);
                },
                RemoveLocked: (string entry) =>
                {
                    DataBoxTools.GetLockedCharChips(gameSave).Value.Remove(entry);
                },
                RemoveUnlocked: (string entry) =>
                {
                    DataBoxTools.GetUnLockedCharChips(gameSave).Value.Remove(entry);
                },
                AddUnlocked: (string entry) =>
                {
                    DataBoxTools.GetUnLockedCharChips(gameSave).Value.Add(entry);
                });

            // Ball chips follow the same pattern.
            if (!gameSave.EntryExists(DataTable_KEYS.GameProgression.TableName, DataTable_KEYS.GameProgression.BallChips.EntryName))
            {
                defaultTables.RegisterToDatabase(gameSave, DataTable_KEYS.GameProgression.TableName, DataTable_KEYS.GameProgression.BallChips.EntryName, DataTable_KEYS.GameProgression.BallChips.EntryName);
            }

            defaultLocked = new List<string>(DataBoxTools.GetLockedBallChips(defaultTables).Value);
            defaultUnlocked = new List<string>(DataBoxTools.GetUnLockedBallChips(defaultTables).Value);
            gsLocked = new List<string>(DataBoxTools.GetLockedBallChips(gameSave).Value);
            gsUnlocked = new List<string>(DataBoxTools.GetUnLockedBallChips(gameSave).Value);

            
            CompareLocksAndUnlocks(defaultLocked, defaultUnlocked, gsLocked, gsUnlocked,
                AddLocked: (string entry) =>
                {
                    DataBoxTools.GetLockedBallChips(gameSave).Value.Add(entry);
                },
                RemoveLocked: (string entry) =>
                {
                    DataBoxTools.GetLockedBallChips(gameSave).Value.Remove(entry);
                },
                RemoveUnlocked: (string entry) =>
                {
                    DataBoxTools.GetUnLockedBallChips(gameSave).Value.Remove(entry);
                },
                AddUnlocked: (string entry) =>
                {
                    DataBoxTools.GetUnLockedBallChips(gameSave).Value.Add(entry);
                });
            
            // Characters are reconciled before the achievement pass, which may move a character
            // from Locked to Unlocked.
            if(!gameSave.EntryExists(DataTable_KEYS.GameProgression.TableName, DataTable_KEYS.GameProgression.Characters.EntryName))
            {
                defaultTables.RegisterToDatabase(gameSave, DataTable_KEYS.GameProgression.TableName, DataTable_KEYS.GameProgression.Characters.EntryName, DataTable_KEYS.GameProgression.Characters.EntryName);
            }

            defaultLocked = new List<string>(DataBoxTools.GetLockedCharacters(defaultTables).Value);
            defaultUnlocked = new List<string>(DataBoxTools.GetUnlockedCharacters(defaultTables).Value);
            gsLocked = new List<string>(DataBoxTools.GetLockedCharacters(gameSave).Value);
            gsUnlocked = new List<string>(DataBoxTools.GetUnlockedCharacters(gameSave).Value);

            CompareLocksAndUnlocks(defaultLocked, defaultUnlocked, gsLocked, gsUnlocked, 
                AddLocked:(string entry) => 
                {
                    DataBoxTools.GetLockedCharacters(gameSave).Value.Add(entry);
                },
                RemoveLocked: (string entry) =>
                {
                    DataBoxTools.GetLockedCharacters(gameSave).Value.Remove(entry);
                },
                RemoveUnlocked:(string entry) => 
                {
                    DataBoxTools.GetUnlockedCharacters(gameSave).Value.Remove(entry);
                },
                AddUnlocked:(string entry) => 
                {
                    DataBoxTools.GetUnlockedCharacters(gameSave).Value.Add(entry);
                });

            
            // A save with no Achievements table gets the whole default table, plus the progression
            // Achievements entry from the defaults.
            if(gameSave.GetEntriesFromTable(DataTable_KEYS.Achievements.TableName) == null)
            {
                gameSave.AddDatabaseTable(DataTable_KEYS.Achievements.TableName);
                foreach (var key in defaultTables.GetEntriesFromTable(DataTable_KEYS.Achievements.TableName).Keys)
                {
                    defaultTables.RegisterToDatabase(gameSave, DataTable_KEYS.Achievements.TableName, key, key);
                }
                defaultTables.RegisterToDatabase(gameSave, DataTable_KEYS.GameProgression.TableName, DataTable_KEYS.GameProgression.Achievements.EntryName, DataTable_KEYS.GameProgression.Achievements.EntryName);
                Debug.Log("Achievements Updated");
            }
            else
            {
                // When the table exists, it is reconciled key by key.
                var defaultAchievements = defaultTables.GetEntriesFromTable(DataTable_KEYS.Achievements.TableName);
                var gsAchievements = gameSave.GetEntriesFromTable(DataTable_KEYS.Achievements.TableName);
                var gsProgressions = gameSave.GetEntriesFromTable(DataTable_KEYS.GameProgression.TableName);

                // Stale keys are gathered here and removed after the loop. Removing them from
                // gsAchievements while it is being enumerated would break the enumeration.
                Dictionary<string, DataboxObject.DatabaseEntry> menuEntriesForRemoving = new Dictionary<string, DataboxObject.DatabaseEntry>();
                foreach (var gsAch in gsAchievements)
                {
                    Debug.Log("AchievementCheck: " + gsAch.Key + " Contains in Default: " + defaultAchievements.ContainsKey(gsAch.Key));
                    if (!defaultAchievements.ContainsKey(gsAch.Key))
                    {
                        menuEntriesForRemoving.Add(gsAch.Key, gsAch.Value);
                    }
                    else
                    {
                        // Four fields, itemType, itemKey, gumCoins and goalProgress, take the
                        // default values when they differ. Any other data in the saved entry keeps
                        // its value.
                        if (!object.Equals(gsAch.Value.data["itemType"], defaultAchievements[gsAch.Key].data["itemType"]))
                        {
                            gsAch.Value.data["itemType"] = defaultAchievements[gsAch.Key].data["itemType"];
                        }
                        if (!object.Equals(gsAch.Value.data["itemKey"], defaultAchievements[gsAch.Key].data["itemKey"]))
                        {
                            gsAch.Value.data["itemKey"] = defaultAchievements[gsAch.Key].data["itemKey"];
                        }
                        if (!object.Equals(gsAch.Value.data["gumCoins"], defaultAchievements[gsAch.Key].data["gumCoins"]))
                        {
                            gsAch.Value.data["gumCoins"] = defaultAchievements[gsAch.Key].data["gumCoins"];
                        }
                        if (!object.Equals(gsAch.Value.data["goalProgress"], defaultAchievements[gsAch.Key].data["goalProgress"]))
                        {
                            gsAch.Value.data["goalProgress"] = defaultAchievements[gsAch.Key].data["goalProgress"];
                        }

                        // Unlocked achievement keys come from the progression Achievements entry.
                        // A null cast result skips the reward check.
                        StringListType gsAchievementsUnlocked = gsProgressions[DataTable_KEYS.GameProgression.Achievements.EntryName].data["Unlocked"][typeof(StringListType)] as StringListType;
                        if (gsAchievementsUnlocked != null && gsAchievementsUnlocked.Value.Contains(gsAch.Key))
                        {
                            // For an unlocked achievement that rewards a character, the character
                            // named by itemKey must end up unlocked. For example, unlocked
                            // achievement "A" with itemKey "C", while "C" is still in Locked,
                            // moves "C" to Unlocked.
                            if (((ItemEnumType)gsAch.Value.data["itemType"][typeof(ItemEnumType)]).Value == ItemEnum.Character)
                            {
                                StringListType gsCharactersUnlocked = gsProgressions[DataTable_KEYS.GameProgression.Characters.EntryName].data["Unlocked"][typeof(StringListType)] as StringListType;
                                var itemKey = ((StringType)gsAch.Value.data["itemKey"][typeof(StringType)]).Value;
                                if (gsCharactersUnlocked != null && !gsCharactersUnlocked.Value.Contains(itemKey))
                                {
                                    // Adding to Unlocked and removing from Locked together keeps
                                    // the character from sitting in both lists.
                                    gsCharactersUnlocked.Value.Add(itemKey);
                                    (gsProgressions[DataTable_KEYS.GameProgression.Characters.EntryName].data["Locked"][typeof(StringListType)] as StringListType).Value.Remove(itemKey);
                                }
                            }
                        }
                    }
                }

                foreach (var key in menuEntriesForRemoving)
                {
                    gsAchievements.Remove(key.Key);
                    Debug.Log("Removed Achievements: " + key.Key);
                }

                // New default achievements are added with their default data. Keys already in the
                // save are left as they are.
                foreach (var key in defaultAchievements)
                {
                    if(!gsAchievements.ContainsKey(key.Key))
                    {
                        Debug.Log("Added Achievements: " + key.Key);
                        gsAchievements.Add(key.Key, key.Value);
                    }
                }
            }


            // Consumables, ReedemCodes and LastGame are added only when missing. Existing entries
            // keep their values.
            if(!gameSave.EntryExists(DataTable_KEYS.GameProgression.TableName, DataTable_KEYS.GameProgression.Consumables.EntryName))
            {
                defaultTables.RegisterToDatabase(gameSave, DataTable_KEYS.GameProgression.TableName, DataTable_KEYS.GameProgression.Consumables.EntryName, DataTable_KEYS.GameProgression.Consumables.EntryName);
                Debug.Log("Consumables Updated");
            }

            if (!gameSave.EntryExists(DataTable_KEYS.GameProgression.TableName, DataTable_KEYS.GameProgression.ReedemCodes.EntryName))
            {
                defaultTables.RegisterToDatabase(gameSave, DataTable_KEYS.GameProgression.TableName, DataTable_KEYS.GameProgression.ReedemCodes.EntryName, DataTable_KEYS.GameProgression.ReedemCodes.EntryName);
                Debug.Log("ReedemCodes Updated");
            }

            if (!gameSave.EntryExists(DataTable_KEYS.GameProgression.TableName, DataTable_KEYS.GameProgression.LastGame.EntryName))
            {
                defaultTables.RegisterToDatabase(gameSave, DataTable_KEYS.GameProgression.TableName, DataTable_KEYS.GameProgression.LastGame.EntryName, DataTable_KEYS.GameProgression.LastGame.EntryName);
                Debug.Log("Last Game Updated");
            }

            // The last-used character is checked against the reconciled Unlocked list. When it is
            // not there, it falls back to "StrikerSteve".
            var referencedCharacter = gameSave.GetData<StringType>(DataTable_KEYS.GameProgression.TableName, DataTable_KEYS.GameProgression.LastGame.EntryName, DataTable_KEYS.GameProgression.LastGame._LastCharacterID).Value;
            if (!DataBoxTools.GetUnlockedCharacters(gameSave).Value.Contains(referencedCharacter))
            {
                gameSave.GetData<StringType>(DataTable_KEYS.GameProgression.TableName, DataTable_KEYS.GameProgression.LastGame.EntryName, DataTable_KEYS.GameProgression.LastGame._LastCharacterID).Value = "StrikerSteve";
            }

            //reset rundata aswell
            runSave.ClearDatabase();
            // Every version change clears the run save, so any run in progress is dropped.
            runSave.SaveDatabase();

            // Both stores are saved here. The settings save also stores the version set at the
            // start of this branch.
            gameSave.SaveDatabase();
            settingsSave.SaveDatabase();
       }
    }

    /// <summary>
    /// Brings one locked/unlocked pair in the save into line with the defaults while keeping the
    /// player's state for items both sides know. For example, with defaults Locked [A, B] and
    /// Unlocked [C], and save Locked [A, X] and Unlocked [B]: X is removed, B stays unlocked, A
    /// stays locked, and C is added to Unlocked.
    /// </summary>
    void CompareLocksAndUnlocks(List<string> defaultLocked, List<string> defaultUnlocked, List<string> gsLocked, List<string> gsUnlocked, Action<string> AddLocked, Action<string> RemoveLocked, Action<string> RemoveUnlocked,  Action<string> AddUnlocked)
    {
        // The first two loops drop save entries that neither default list contains. Both removers
        // run because such an entry may sit in either live list.
        foreach (var entry in gsLocked)
        {
            bool defaultContainsInLocked = defaultLocked.Contains(entry);
            bool defaultContainsInUnlocked = defaultUnlocked.Contains(entry);
            
            if (!defaultContainsInUnlocked && !defaultContainsInLocked)
            {
                RemoveLocked(entry);
                RemoveUnlocked(entry);
                Debug.Log("Remove: " + entry);
            }
        }
        foreach (var entry in gsUnlocked)
        {
            bool defaultContainsInLocked = defaultLocked.Contains(entry);
            bool defaultContainsInUnlocked = defaultUnlocked.Contains(entry);

            if (!defaultContainsInUnlocked && !defaultContainsInLocked)
            {
                RemoveLocked(entry);
                RemoveUnlocked(entry);
                Debug.Log("Remove: " + entry);
            }
        }
        // The last two loops add default entries that appear in neither save list, placing each in
        // the list the defaults use. An item the save has already moved is left where it is.
        foreach (var entry in defaultLocked)
        {
            bool gsContainsInLocked = gsLocked.Contains(entry);
            bool gsContainsInUnlocked = gsUnlocked.Contains(entry);

            if (!gsContainsInLocked && !gsContainsInUnlocked)
            {
                AddLocked(entry);
                Debug.Log("Add: " + entry);
            }
        }
        foreach (var entry in defaultUnlocked)
        {
            bool gsContainsInLocked = gsLocked.Contains(entry);
            bool gsContainsInUnlocked = gsUnlocked.Contains(entry);

            if (!gsContainsInUnlocked && !gsContainsInLocked)
            {
                AddUnlocked(entry);
                Debug.Log("Add: " + entry);
            }
        }
    }
}
