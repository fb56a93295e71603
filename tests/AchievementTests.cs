/*
 * Tests the achievement system on the engine host: a test builds what an achievement watches,
 * registers an observer prefab as the resource Achievements/Observers/<entry>, starts an
 * AchievementSystem and runs a frame so the observer spawns, then fires the game event and reads
 * unlocks and progress from GameSave. Observe does the middle steps in that order. SteamUserStats
 * keeps its achievements, stats and limits in static collections, so the constructor empties them;
 * Steam starts switched off and Dispose switches it off again. Several tests also check the Steam
 * copy of progress, the stored save and the on-screen display.
 */
using System;
using System.Linq;
using System.Reflection;
using Boss;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The achievement system, its display and every observer.</summary>
public class AchievementTests : HubTest
{
    public AchievementTests()
    {
        BootSaves();
        SteamManager.SetInitializedForTests(false);
        SteamUserStats.Achievements.Clear();
        SteamUserStats.Stats.Clear();
        SteamUserStats.ProgressLimits.Clear();
        SteamUserStats.StoreCount = 0;
        // Cleared here; the attempt test installs its own BetweenController.
        BetweenController.instance = null;
        Set(Stage, ("runSave", RunSave));
    }

    public override void Dispose()
    {
        // The Steam flag is set through a static method, so a test that turned Steam on must not
        // leave it on for the next test.
        SteamManager.SetInitializedForTests(false);
        base.Dispose();
    }

    /// <summary>The scene's achievement system; its Start spawns the observers at the next frame.</summary>
    AchievementSystem System(AchievementType type = AchievementType.All)
        => Mk<AchievementSystem>(null, null, ("gameSave", GameSave), ("runSave", RunSave), ("initial", Initial), ("createType", type));

    /// <summary>Registers the entry's observer prefab (engine content), starts the system and returns the spawned observer.</summary>
    T Observe<T>(string entry, params (string field, object value)[] fields) where T : AchievementObserver
    {
        // The prefab is registered first so it exists when the system's Start runs during the
        // Frame call; Single then fails unless exactly one observer of type T was spawned,
        // inactive ones included.
        Prefab<T>(entry, fields);
        var system = System();
        EngineHost.Frame();
        return system.GetComponentsInChildren<T>(true).Single();
    }

    static void Prefab<T>(string entry, params (string field, object value)[] fields) where T : AchievementObserver
    {
        var prefab = Mk<T>(null, null, fields);
        EngineHost.MakePrefab(prefab.gameObject);
        // For example, entry Pinata gives the resource path Achievements/Observers/Pinata.
        EngineHost.RegisterResource("Achievements/Observers/" + entry, prefab.gameObject);
    }

    /// <summary>
    /// Reads the in-memory GameSave; the first test checks a copy reloaded from the save path
    /// separately.
    /// </summary>
    bool Unlocked(string entry) => DataBoxTools.GetUnlockedAchievements(GameSave).Value.Contains(entry);

    int Progress(string entry) => DataBoxTools.GetAchievementCurrentProgress(GameSave, entry).Value;

    /// <summary>Raises a field-like event as its owner would (for owners whose raising method is private).</summary>
    static void Raise(object source, string evt)
        => ((Action)source.GetType().GetField(evt, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(source))?.Invoke();

    /// <summary>
    /// Passing active false lets a test switch the boss on later, as the time test does to start
    /// its count at the spawn.
    /// </summary>
    BossMainHealth Boss(bool active = true)
    {
        var boss = Mk<BossMainHealth>();
        boss.gameObject.SetActive(active);
        return boss;
    }

    [Fact]
    public void UnlockGivesTheRewardsSetsSteamAndIsShownBeforeTheNextScene()
    {
        // Steam is on, so the unlock must also set the Steam achievement and store the stats
        // exactly once.
        SteamManager.SetInitializedForTests(true);
        var title = Ui<TextMeshProUGUI>();
        Ui<AchievementDisplay>(("background", Ui<Image>()), ("achievementIcon", Ui<Image>()), ("titleText", title), ("descriptionText", Ui<TextMeshProUGUI>()));
        var boss = Boss();
        Observe<TimeBossKillObserver>("ach_first_boss");

        boss.Die();

        // The next checks use saved, loaded from GameSave.savePath after the unlock, so they cover
        // what reached the save file and not just memory.
        var saved = Db(GameSave.savePath, true);
        saved.LoadDatabase();
        Assert.Contains("ach_first_boss", DataBoxTools.GetUnlockedAchievements(saved).Value);
        // The entry's expected rewards: GoalieGina moves from the locked to the unlocked
        // characters and 10 gum coins are added.
        Assert.Contains("GoalieGina", Unlocked(saved, "Characters"));
        Assert.DoesNotContain("GoalieGina", Locked(saved, "Characters"));
        Assert.Equal(10, DataBoxTools.GetGumCoins(saved).Value);
        Assert.True(SteamUserStats.Achievements["ach_first_boss"]);
        Assert.Equal(1, SteamUserStats.StoreCount);

        // The display waits for the stage to be left: one frame later the title shows the entry, 5
        // seconds on it shows the reward GoalieGina, and only after 3 more seconds, 8 in all, does
        // GenerateWorld load.
        Stage.LeaveBossStage();
        EngineHost.Frame();
        Assert.Equal("ach_first_boss", title.text);
        EngineHost.Run(5f);
        Assert.Equal("GoalieGina", title.text);
        Assert.Empty(EngineHost.LoadedScenes);
        EngineHost.Run(3f);
        Assert.Equal(new[] { "GenerateWorld" }, EngineHost.LoadedScenes);
    }

    [Theory]
    [InlineData(AchievementType.All, false, 14)]
    [InlineData(AchievementType.Progress, false, 3)]
    [InlineData(AchievementType.None, false, 0)]
    [InlineData(AchievementType.All, true, 15)]
    public void EachLockedAchievementOfTheSystemsTypeGetsAnObserver(AchievementType type, bool lockedOnSteam, int observers)
    {
        // One PinataObserver prefab stands for every entry of the Achievements table; each spawned
        // copy's AchievementEntry tells which entry it serves.
        var prefab = Mk<PinataObserver>();
        EngineHost.MakePrefab(prefab.gameObject);
        foreach (var entry in GameSave.GetEntriesFromTable("Achievements").Keys)
            EngineHost.RegisterResource("Achievements/Observers/" + entry, prefab.gameObject);
        // FirstAttempt is unlocked locally. With Steam off it gets no observer, so All yields 14;
        // with Steam on and SteamUserStats emptied it is still locked there and gets one, giving
        // 15. Progress yields 3 and None 0.
        DataBoxTools.AddUnlockedAchievement(GameSave, "FirstAttempt");
        SteamManager.SetInitializedForTests(lockedOnSteam);

        var system = System(type);
        EngineHost.Frame();

        var spawned = system.GetComponentsInChildren<PinataObserver>(true).Select(o => o.AchievementEntry).ToList();
        Assert.Equal(observers, spawned.Count);
        Assert.Equal(lockedOnSteam, spawned.Contains("FirstAttempt"));
    }

    [Fact]
    public void AttemptCountsTheFirstLevelOnceLocallyAndOnSteam()
    {
        SteamManager.SetInitializedForTests(true);
        SteamUserStats.ProgressLimits["FirstAttempt"] = (0, 1);
        var between = Mk<BetweenController>(null, Go(null, false).transform);
        BetweenController.instance = between;
        Observe<AttemptObserver>("FirstAttempt");

        // The first-level start is raised twice, once by a direct call and once by Invoke, yet
        // progress and the Steam stat must both stay at 1.
        between.OnFirstLevelStarted();
        between.OnFirstLevelStarted?.Invoke();

        Assert.True(Unlocked("FirstAttempt"));
        Assert.Equal(1, Progress("FirstAttempt"));
        Assert.Equal(1, SteamUserStats.Stats["stat_FirstAttempt"]);
        Assert.True(SteamUserStats.Achievements["FirstAttempt"]);
    }

    [Theory]
    [InlineData(0, 0, false, 1)]
    [InlineData(1, 3, false, 0)]
    [InlineData(2, 1, true, 0)]
    [InlineData(3, 3, false, 4)]
    public void BiotopeNoHitCountsStagesLeftUnhitAndResets(int progress, int stageX, bool hit, int expected)
    {
        // Cases traced: from 0 at stage 0 an unhit exit gives 1; from 3 at stage 3 it gives 4, the
        // second value of the limit pair, and unlocks; a hit takes 2 down to 0; and 1 at stage 3
        // also ends at 0 without a hit.
        DataBoxTools.GetAchievementCurrentProgress(GameSave, "BiotopeNoHit").Value = progress;
        SteamManager.SetInitializedForTests(true);
        (SteamUserStats.ProgressLimits["BiotopeNoHit"], SteamUserStats.Stats["stat_BiotopeNoHit"]) = ((0, 4), progress); // Steam's count follows the same rule
        RunSave.AddData(DataTable_KEYS.Game.TableName, DataTable_KEYS.Game.GameRunState.EntryName, DataTable_KEYS.Game.GameRunState._CurrentStageX, new IntType(stageX));
        // Only the hit cases get a player; its DecreaseHealth(1) below is the hit.
        var player = hit ? Player(Vector2.zero) : null;
        Observe<BiotopeNoHitObserver>("BiotopeNoHit", ("gameSave", GameSave), ("runSave", RunSave));

        if (hit) player.GetComponent<PlayerHealth>().DecreaseHealth(1);
        // Leaving the stage is when the observer counts or resets.
        Stage.LeaveStageCallback?.Invoke();

        Assert.Equal((expected, expected), (Progress("BiotopeNoHit"), SteamUserStats.Stats["stat_BiotopeNoHit"]));
        Assert.Equal(expected == 4, Unlocked("BiotopeNoHit"));
    }

    [Fact]
    public void BossKillUnlocksItsEntryAndAnObserverWithoutBossTurnsOff()
    {
        // No boss exists yet: after the system's frame this observer has switched its own object
        // off.
        var lonely = Mk<BossKillObserver>(null, null, ("achievementEntry", "U2BossKill"));
        System();
        EngineHost.Frame();
        Assert.False(lonely.gameObject.activeSelf);

        // With a boss present, a U1BossKill observer is made and given one frame before the kill;
        // U1BossKill unlocks while the switched-off U2BossKill observer's entry stays locked.
        var boss = Boss();
        Mk<BossKillObserver>(null, null, ("achievementEntry", "U1BossKill"));
        EngineHost.Frame();
        boss.Die();
        Assert.True(Unlocked("U1BossKill"));
        Assert.False(Unlocked("U2BossKill"));
    }

    [Fact]
    public void WallBossKillUnlocksOnTheWallBossDeath()
    {
        var wall = Mk<WallBossManager>(null, Go(null, false).transform);
        Mk<WallBossKillObserver>(null, null, ("achievementEntry", "W1BossKill"));
        System();
        EngineHost.Frame();
        // Raising OnDeath after the frame must be enough for the W1BossKill observer to unlock its
        // entry.
        Raise(wall, "OnDeath");
        Assert.True(Unlocked("W1BossKill"));
    }

    [Theory]
    [InlineData(8, 9, false)]
    [InlineData(9, 10, true)]
    public void AllBossKillCountsTheBossKillsAlreadyUnlocked(int killed, int progress, bool unlocked)
    {
        SteamManager.SetInitializedForTests(true);
        SteamUserStats.ProgressLimits["AllBossKill"] = (0, 10);
        // The first killed of these nine kill entries are marked unlocked; W2BossKill, the tenth,
        // is left for the boss below.
        foreach (var b in new[] { "U1", "U2", "L1", "L2", "J1", "J2", "S1", "S2", "W1" }.Take(killed))
            DataBoxTools.AddUnlockedAchievement(GameSave, b + "BossKill");
        var boss = Boss();
        Mk<BossKillObserver>(null, null, ("achievementEntry", "W2BossKill"));
        Observe<AllBossKillObserver>("AllBossKill");
        EngineHost.Frame();
        // The observer starts from the kill entries already unlocked: 8 or 9.
        Assert.Equal(killed, Progress("AllBossKill"));

        // The kill unlocks W2BossKill through its observer and adds 1: 8 becomes 9 and stays
        // locked, 9 becomes 10, the second value of the limit pair, and unlocks; the Steam stat
        // must show the same count.
        boss.Die();

        Assert.Equal(progress, Progress("AllBossKill"));
        Assert.Equal(unlocked, Unlocked("AllBossKill"));
        Assert.Equal(progress, SteamUserStats.Stats["stat_AllBossKill"]);
    }

    [Theory]
    [InlineData(3, false)]
    [InlineData(4, true)]
    public void CompleteFirstRunNeedsFourClearedBiotopes(int cleared, bool unlocked)
    {
        // ClearedBiotopes gets the list 0 to cleared - 1, so 3 entries stay locked and 4 unlock
        // when the boss dies.
        RunSave.AddData(DataTable_KEYS.Game.TableName, DataTable_KEYS.Game.GameRunState.EntryName, DataTable_KEYS.Game.GameRunState._ClearedBiotopes,
            new IntListType(Enumerable.Range(0, cleared).ToList()));
        var boss = Boss();
        Observe<CompleteFirstRunObserver>("CompleteFirstRun", ("runSave", RunSave));
        boss.Die();
        Assert.Equal(unlocked, Unlocked("CompleteFirstRun"));
    }

    [Fact]
    public void CompleteTargetChallengeUnlocksWhenTheAimingStageSucceeds()
    {
        var aiming = Mk<AimingLevelManagerScript>(null, null, ("timeUpClearStage", Mk<TimeUpClearStage>(null, Go(null, false).transform)));
        aiming.enabled = false;
        Observe<CompleteTargetChallengeObserver>("CompleteTargetChallenge");
        // The manager stays disabled, so only this direct FinishedTask call can lead to the
        // unlock.
        aiming.FinishedTask();
        Assert.True(Unlocked("CompleteTargetChallenge"));
    }

    [Theory]
    [InlineData(6.5f, false)]
    [InlineData(7.5f, true)]
    public void DamageModeTimeNeedsSevenSecondsInOneStretch(float seconds, bool unlocked)
    {
        // The ball moves at 30 on x for the given seconds, then stops while half a second more
        // runs: 6.5 s stays locked and 7.5 s unlocks, so the bar lies between them.
        var ball = Ball(Vector2.zero, new Vector2(30, 0));
        EngineHost.SetField(Stage, "ballInstances", new[] { ball });
        Observe<DamageModeTimeObserver>("DamageModeTime");
        EngineHost.Run(seconds);
        ball.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        EngineHost.Run(0.5f);
        Assert.Equal(unlocked, Unlocked("DamageModeTime"));
    }

    [Fact]
    public void DodgeThreeTimesNeedsThreeDodgesWithoutAHitBetween()
    {
        var player = Player(Vector2.zero);
        var health = player.GetComponent<PlayerHealth>();
        Observe<DodgeTreeTimesObserver>("DodgeThreeTimes");
        // In the test's terms dodge 100 makes a hit dodged and 0 lets it land: dodged, dodged,
        // landed, dodged, dodged leaves a streak of two, so nothing unlocks; the next hit, still
        // at 100, makes three in a row.
        foreach (var dodge in new[] { 100, 100, 0, 100, 100 })
        {
            player.Stats.Dodge.Value = dodge;
            health.DecreaseHealth(1);
            EngineHost.Run(3f);
        }
        Assert.False(Unlocked("DodgeThreeTimes"));
        health.DecreaseHealth(1);
        Assert.True(Unlocked("DodgeThreeTimes"));
    }

    [Theory]
    [InlineData(3, "GumMachineUnlock")]
    [InlineData(1, "GumMachineEmpty")]
    public void GumMachineObserversUnlockOnTheFirstItemAndWhenEmpty(int items, string expected)
    {
        // With the locked Balls and BallChips lists emptied, the single pull is expected to take
        // the last item, so GumMachineEmpty unlocks too; with items 3 the lists stay and only
        // GumMachineUnlock unlocks.
        if (items == 1) { Locked(GameSave, "Balls").Clear(); Locked(GameSave, "BallChips").Clear(); }
        BuildGumMachine(coins: 5);
        // Registered only, so the system started by Observe spawns this observer as well.
        Prefab<GumMachineUnlockObserver>("GumMachineUnlock");
        Observe<GumMachineEmptyObserver>("GumMachineEmpty");
        EngineHost.Run(1.5f);
        PullLever();
        Assert.True(Unlocked("GumMachineUnlock"));
        Assert.Equal(expected == "GumMachineEmpty", Unlocked("GumMachineEmpty"));
    }

    [Fact]
    public void PinataUnlocksWhenThePinataDies()
    {
        var pinata = Mk<PinataHealth>();
        Observe<PinataObserver>("Pinata");
        pinata.Die();
        Assert.True(Unlocked("Pinata"));
    }

    [Theory]
    [InlineData(true, 1, true)]
    [InlineData(false, 1, false)]
    [InlineData(true, 2, false)]
    public void SurviveRageBossNeedsRageAndOneHp(bool rage, int hp, bool unlocked)
    {
        Player(Vector2.zero, hp);
        var rageAction = Mk<BossStartRageAction>();
        var boss = Boss();
        Observe<SurviveRageBossObserver>("SurviveRageBoss");
        // Rage starts only in the rage cases; the unlock needs rage and the player at 1 HP when
        // the boss dies, so 2 HP fails even with rage.
        if (rage) rageAction.TriggerAction();
        boss.Die();
        Assert.Equal(unlocked, Unlocked("SurviveRageBoss"));
    }

    [Theory]
    [InlineData(2.5f, true)]
    [InlineData(3.5f, false)]
    public void TimeBossKillCountsWholeSecondsFromTheSpawn(float seconds, bool unlocked)
    {
        // The boss is switched on only after its observer exists, so the time counts from this
        // activation.
        var boss = Boss(active: false);
        Observe<TimeBossKillObserver>("TimeBossKill", ("minKillSeconds", 2));
        boss.gameObject.SetActive(true);
        // With minKillSeconds 2, 2.5 s counts as 2 whole seconds and unlocks, while 3.5 s counts
        // as 3 and stays locked.
        EngineHost.Run(seconds);
        boss.Die();
        Assert.Equal(unlocked, Unlocked("TimeBossKill"));
    }

    [Theory]
    [InlineData(14999, false)]
    [InlineData(15000, true)]
    public void TrainingRoomScoreNeedsTheScore(int score, bool unlocked)
    {
        var training = Mk<TrainingTargetManager>(null, Go(null, false).transform);
        Observe<TrainingRoomScoreObserver>("TrainingRoomScore");
        // 15000 is the first score that unlocks; 14999 stays locked.
        training.OnTrainingStopped(score);
        Assert.Equal(unlocked, Unlocked("TrainingRoomScore"));
    }
}
