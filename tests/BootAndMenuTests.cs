/*
 * Tests for what happens at startup with the saves, and for the main menu. Each test boots the
 * settings, game and run databases with BootSaves, changes and saves them, then calls Restart to
 * act like a fresh launch. After the restart, the data comes only from what reached the files. The
 * version tests call SetVersion before the restart to choose a migration path. The menu tests
 * build a MainMenu through BuildMenu and then step time with EngineHost to see which scene loads.
 */
using System.IO;
using System.Linq;
using Databox;
using UnityEngine;
using Xunit;

/// <summary>
/// The main screen: save bootstrap and migration (DataBaseIniter), and the main menu.
/// </summary>
public class BootAndMenuTests : GameTest
{
    /// <summary>
    /// Acts like a relaunch. The engine host is reset and every database is cleared in memory
    /// before booting again, so later assertions see only what was written with SaveDatabase. Any
    /// change that was not saved is lost here.
    /// </summary>
    private void Restart()
    {
        EngineHost.Reset();
        foreach (var db in new[] { SettingsSave, GameSave, RunSave })
        {
            db.ClearDatabase();
        }
        BootSaves();
    }

    /// <summary>
    /// Stores the given string as the saved game version and writes the settings file, so that the
    /// next boot's migration reads it. The tests show two outcomes: "0.9" leads to a full rebuild,
    /// and "xxx" leads to a merge.
    /// </summary>
    private void SetVersion(string version)
    {
        SettingsSave.GetData<StringType>("Settings", "Version", "Version").Value = version;
        SettingsSave.SaveDatabase();
    }

    [Fact]
    public void FirstStartCreatesSavesAndSecondStartKeepsThem()
    {
        BootSaves();
        // The first boot has to write all three save files, not just load defaults in memory.
        Assert.True(File.Exists(SettingsSave.savePath) && File.Exists(GameSave.savePath) && File.Exists(RunSave.savePath));
        // The defaults that seed a new game save include StrikerSteve as an unlocked character.
        Assert.Contains("StrikerSteve", DataBoxTools.GetUnlockedCharacters(GameSave).Value);

        DataBoxTools.IncreaseGumCoins(GameSave, 7);
        GameSave.SaveDatabase();
        Restart();
        // The 7 coins survive because GameSave was saved before the restart and the boot found a
        // current version.
        Assert.Equal(7, DataBoxTools.GetGumCoins(GameSave).Value);
    }

    [Fact]
    public void VersionStartingWithZeroRebuildsGameSave()
    {
        BootSaves();
        DataBoxTools.IncreaseGumCoins(GameSave, 7);
        GameSave.SaveDatabase();
        // A stored version that starts with "0" takes the rebuild path.
        SetVersion("0.9");

        Restart();
        // The rebuild discards the 7 coins and starts the game save from scratch.
        Assert.Equal(0, DataBoxTools.GetGumCoins(GameSave).Value);
        // After migrating, the boot writes the running Application.version, so the next start will
        // not migrate again.
        Assert.Equal(Application.version, SettingsSave.GetData<StringType>("Settings", "Version", "Version").Value);
    }

    [Fact]
    public void OtherVersionChangeMergesListsWithDefaults()
    {
        BootSaves();
        DataBoxTools.IncreaseGumCoins(GameSave, 7);
        var locked = DataBoxTools.GetLockedCharacters(GameSave).Value;
        // Takes the first locked character, so this relies on the defaults having at least one.
        string kept = locked[0];
        DataBoxTools.AddUnlockedCharacter(GameSave, kept);
        locked.Remove(kept);
        // This name is not in the defaults, so the merge has to remove it.
        locked.Add("RemovedHero");
        DataBoxTools.GetLockedBalls(GameSave).Value.Clear();
        GameSave.SaveDatabase();
        SetVersion("xxx");

        Restart();
        Assert.Equal(7, DataBoxTools.GetGumCoins(GameSave).Value);
        Assert.Contains(kept, DataBoxTools.GetUnlockedCharacters(GameSave).Value);
        Assert.DoesNotContain(kept, DataBoxTools.GetLockedCharacters(GameSave).Value);
        Assert.DoesNotContain("RemovedHero", DataBoxTools.GetLockedCharacters(GameSave).Value);
        Assert.Equal(DataBoxTools.GetLockedBalls(DefaultTables).Value, DataBoxTools.GetLockedBalls(GameSave).Value);
    }

    [Fact]
    public void UnlockedAchievementRewardingACharacterRegrantsItOnMigration()
    {
        BootSaves();
        // Finds the first achievement whose reward type is Character. First throws if the defaults
        // hold none.
        var reward = GameSave.GetEntriesFromTable("Achievements")
            .First(e => ((ItemEnumType)e.Value.data["itemType"][typeof(ItemEnumType)]).Value == ItemEnum.Character);
        string character = ((StringType)reward.Value.data["itemKey"][typeof(StringType)]).Value;
        // Only the achievement is marked unlocked. The character it rewards is left locked so the
        // test can show that the migration grants it.
        DataBoxTools.AddUnlockedAchievement(GameSave, reward.Key);
        GameSave.SaveDatabase();
        SetVersion("xxx");

        Restart();
        Assert.Contains(character, DataBoxTools.GetUnlockedCharacters(GameSave).Value);
        Assert.DoesNotContain(character, DataBoxTools.GetLockedCharacters(GameSave).Value);
    }

    [Fact]
    public void UnencryptedSaveIsReadOnceThenSavedEncrypted()
    {
        BootSaves();
        DataBoxTools.IncreaseGumCoins(GameSave, 3);
        // Writes this one save as plain text, then turns encryption back on before the restart.
        GameSave.encryption = false;
        GameSave.SaveDatabase();
        GameSave.encryption = true;

        Restart();
        // The boot can still read the plain file.
        Assert.Equal(3, DataBoxTools.GetGumCoins(GameSave).Value);
        // The boot rewrote the file encrypted, so it no longer starts with the "{" of plain JSON.
        Assert.False(File.ReadAllText(GameSave.savePath).TrimStart().StartsWith("{"));
        // A second load, now from the encrypted file, gives the same value back.
        GameSave.LoadDatabase();
        Assert.Equal(3, DataBoxTools.GetGumCoins(GameSave).Value);
    }

    [Fact]
    public void BrokenSettingsAreRebuiltFromDefaults()
    {
        BootSaves();
        // Removing one settings entry makes the whole settings save count as broken.
        SettingsSave.RemoveEntry("Settings", "Audio");
        SettingsSave.SaveDatabase();

        Restart();
        Assert.True(SettingsSave.EntryExists("Settings", "Audio"));
        // Streaming was never removed, yet it is checked as well. The settings come back from the
        // defaults as a whole.
        Assert.True(SettingsSave.EntryExists("Settings", "Streaming"));

        // An empty (unreadable) settings file is rebuilt too, and the game save still loads.
        File.WriteAllText(SettingsSave.savePath, "");
        Restart();
        Assert.True(SettingsSave.EntryExists("Settings", "Audio"));
        // A broken settings file does not stop the game save from loading.
        Assert.Contains("StrikerSteve", DataBoxTools.GetUnlockedCharacters(GameSave).Value);
    }

    [Fact]
    public void DemoFlagForcesFreshGameSave()
    {
        BootSaves();
        DataBoxTools.IncreaseGumCoins(GameSave, 5);
        GameSave.SaveDatabase();
        // With the demo flag set, the boot gives a fresh game save even though a saved one exists
        // with a current version.
        StaticSettings.IS_SHOW_DEMO = true;

        Restart();
        Assert.Equal(0, DataBoxTools.GetGumCoins(GameSave).Value);
    }

    /// <summary>
    /// Builds a main menu the way the scene does: a fade with a CanvasGroup, a continue button that
    /// starts inactive, and an area bank loader that shares the run and game saves. One Frame lets
    /// the menu start up and decide whether to show the button.
    /// </summary>
    private (MainMenu menu, GameObject continueButton) BuildMenu()
    {
        var fade = Add<BlackScreenFade>();
        Set(fade, ("canvasGroup", fade.gameObject.AddComponent<CanvasGroup>()));
        var continueButton = new GameObject("Continue");
        continueButton.SetActive(false);
        var bankLoader = Add<FMODAreaBankLoader>(("_runSave", RunSave), ("_gameSave", GameSave));
        var menu = Add<MainMenu>(("runSave", RunSave), ("initial", Initial), ("gameSave", GameSave), ("defaultTable", DefaultTables),
            ("_continueButton", continueButton), ("_areaBankLoader", bankLoader));
        EngineHost.Frame();
        return (menu, continueButton);
    }

    /// <summary>
    /// Marks the stored run as ongoing or not and sets its biotop to 2, then saves, so that the
    /// menu reads these values when it starts.
    /// </summary>
    private void SetOngoing(bool ongoing)
    {
        RunSave.SetData("Game", "GameRunState", "Ongoing", new BoolType(ongoing));
        RunSave.SetData("Game", "GameRunState", "Biotop", new IntType(2));
        RunSave.SaveDatabase();
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ContinueIsShownOnlyForAnOngoingRun(bool ongoing)
    {
        BootSaves();
        SetOngoing(ongoing);
        var (_, continueButton) = BuildMenu();
        // The button starts inactive, so it ends up active only if the menu turned it on for an
        // ongoing run.
        Assert.Equal(ongoing, continueButton.activeSelf);
    }

    [Fact]
    public void NewGameSetsStaticsAndLoadsGenerateWorld()
    {
        BootSaves();
        StaticSettings.BIOTOP_ID = 3;
        var (menu, _) = BuildMenu();

        // NewGame resets BIOTOP_ID from the 3 set above to 0 and sets the new-game and tutorial
        // flags.
        menu.NewGame();
        Assert.True(StaticSettings.IS_NEW_GAME);
        Assert.Equal(0, StaticSettings.BIOTOP_ID);
        Assert.True(StaticSettings.DO_PLAY_TUTORIAL);
        // The scene change comes after a delay, so 1.2 s of time runs before checking.
        EngineHost.Run(1.2f);
        Assert.Equal("GenerateWorld", EngineHost.ActiveScene);
    }

    [Fact]
    public void ContinueLoadsAreaBankThenHomeBase()
    {
        BootSaves();
        SetOngoing(true);
        var (menu, _) = BuildMenu();

        // With biotop 2 from SetOngoing, the test expects the Area_Lava bank to be loaded right
        // away, before the scene changes.
        menu.ContinueGame();
        Assert.Contains("Area_Lava", FMODUnity.RuntimeManager.LoadedBanks);
        EngineHost.Run(1.2f);
        Assert.Equal("HomeBase", EngineHost.ActiveScene);
    }

    [Fact]
    public void SteamCloudChangeAfterResumeReloadsMainScreen()
    {
        // Makes Steam count as running and reports one changed local file, so that the cloud check
        // has something to react to.
        SteamManager.SetInitializedForTests(true);
        Steamworks.SteamRemoteStorage.LocalFileChangeCount = 1;
        try
        {
            var cloud = Add<SteamCloudLoad>();
            EngineHost.Frame();
            // Normal ticks, less than a minute apart, do not reload the main screen even though a
            // file has changed.
            EngineHost.Run(1.1f);
            Assert.DoesNotContain("MainScreen", EngineHost.LoadedScenes);

            // A tick more than a minute after the last one, as after the process was suspended.
            Set(cloud, ("timeStamp", System.DateTime.Now.AddMinutes(-2)));
            // This tick sees a gap of more than a minute since the last one, and together with the
            // file change it loads MainScreen.
            EngineHost.Run(1.1f);
            Assert.Equal("MainScreen", EngineHost.ActiveScene);
        }
        finally
        {
            // Resets the static Steam state so that later tests do not see a running Steam client.
            SteamManager.SetInitializedForTests(false);
            Steamworks.SteamRemoteStorage.LocalFileChangeCount = 0;
        }
    }
}
