/*
 * Runs the scenes of a run through the test host. MapScreenTest builds the GenerateWorld scene and
 * the BetweenStages map screen from components wired by field name, and RunAndMapTests uses it to
 * start runs, move between biotopes and pick stages. Scenes are registered as builder callbacks
 * and built when SceneManager.LoadScene is followed by frames, so each helper loads and then steps
 * two frames before the result is read. Results are checked in the saved run, read back from its
 * file, and in the map screen's buttons and path lines. The generator and loader are also tested
 * on their own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Databox;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Node = FlowNodeType.FlowNodeTypeEnum;

/// <summary>
/// The scenes of a run as the host builds them: "GenerateWorld" and the map screen of "BetweenStages".
/// </summary>
public abstract class MapScreenTest : GameTest
{
    /// <summary>
    /// Level tables read from Data/levelData.json next to the test binaries. The map loaders pick
    /// stage resource paths from them.
    /// </summary>
    protected readonly DataboxObject LevelData = Db(Path.Combine(AppContext.BaseDirectory, "Data", "levelData.json"), false);

    /// <summary>
    /// FMOD's recorded state is reset for each test, so LoadedBanks only holds banks loaded in that
    /// test.
    /// </summary>
    protected MapScreenTest() => FMODUnity.RuntimeManager.ResetRecord();

    /// <summary>The run-save schema asset, read from src/Data as the engine reads the asset.</summary>
    protected static DataboxSchemes Schema()
    {
        var schema = ScriptableObject.CreateInstance<DataboxSchemes>();
        // JSON.NET fills the fields of the existing ScriptableObject in place.
        Newtonsoft.Json.JsonConvert.PopulateObject(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "runSaveSchema.json")), schema);
        return schema;
    }

    /// <summary>A map generator as the scene sets it up: 10 columns, at most 4 nodes wide.</summary>
    protected MapGenerator Generator(GameObject go)
    {
        // NodeData is a private nested type, so it is found by reflection. Each instance only gets
        // its node type, one for each of miniboss, secret, shop and special.
        var nodeData = typeof(MapGenerator).GetNestedType("NodeData", BindingFlags.NonPublic);
        object Data(Node type) => Set(Activator.CreateInstance(nodeData), ("type", type));
        // _stagesCount 10 gives columns 0 to 9, with the boss in column 9. _splitUpSize 4 caps a
        // column at 4 nodes, as the graph test checks.
        return Set(go.AddComponent<MapGenerator>(), ("runSave", RunSave), ("_stagesCount", 10), ("_splitUpSize", 4),
            ("minibossData", Data(Node.Miniboss)), ("secretData", Data(Node.Secret)), ("shopData", Data(Node.Shop)), ("specialData", Data(Node.Special)));
    }

    protected MapLoader Loader(GameObject go) => Set(go.AddComponent<MapLoader>(), ("runSave", RunSave), ("levelData", LevelData));

    protected void RegisterGenerateWorld()
    {
        // The builder runs when GenerateWorld loads. WorldGeneration, the map loader, the
        // generator and the FMOD area bank loader all sit on one object and share the same saves.
        EngineHost.RegisterScene("GenerateWorld", () =>
        {
            var go = new GameObject("WorldGeneration");
            var banks = Set(go.AddComponent<FMODAreaBankLoader>(), ("_runSave", RunSave), ("_gameSave", GameSave));
            Set(go.AddComponent<WorldGeneration>(), ("runSave", RunSave), ("initial", Initial), ("gameSave", GameSave), ("defaultTable", DefaultTables),
                ("_runSaveSchema", Schema()), ("mapLoader", Loader(go)), ("mapGenerator", Generator(go)), ("_areaBankLoader", banks));
        });
    }

    /// <summary>New Game was pressed: the world generation scene runs once.</summary>
    protected void StartNewRun(bool tutorial = false)
    {
        BootSaves();
        RunSave.LoadDatabase(); // as MainMenu.Start does
        RegisterGenerateWorld();
        // IS_NEW_GAME asks for a fresh run. DO_PLAY_TUTORIAL decides whether the run goes on to
        // Tutorial or HomeBase, as the first theory checks.
        StaticSettings.IS_NEW_GAME = true;
        StaticSettings.DO_PLAY_TUTORIAL = tutorial;
        SceneManager.LoadScene("GenerateWorld");
        EngineHost.Frames(2);
    }

    protected DataboxObject SavedRun()
    {
        // A separate database over the save file, so assertions see what was written rather than
        // the run save in memory.
        var run = Db(RunSave.savePath, true);
        run.LoadDatabase();
        return run;
    }

    /// <summary>
    /// Reads a key from the GameRunState entry of the Game table.
    /// </summary>
    protected static T State<T>(DataboxObject run, string key) where T : DataboxType => run.GetData<T>("Game", "GameRunState", key);

    /// <summary>The map screen of "BetweenStages", as the scene holds it.</summary>
    protected (Transform buttons, Transform paths, MapVisualization map) BuildMapScreen()
    {
        var fade = Add<BlackScreenFade>();
        Set(fade, ("canvasGroup", fade.gameObject.AddComponent<CanvasGroup>()));

        // The inventory half of the screen is not part of this job: a controller that only shows items.
        var inventoryObject = new GameObject("Inventory");
        inventoryObject.SetActive(false);
        // The static instance is set here and cleared in Dispose, so a later test never sees this
        // one's inventory.
        InventoryController.instance = Set(inventoryObject.AddComponent<InventoryController>(), ("nonInteractableInventory", true),
            ("newItemContainer", inventoryObject.AddComponent<InventoryContainer>()), ("backPackContainer", inventoryObject.AddComponent<InventoryBackPackContainer>()));

        var screen = new GameObject("Between");
        var loader = Loader(screen);
        Set(screen.AddComponent<BetweenController>(), ("startButton", new GameObject("Start")), ("mapLoader", loader),
            ("inventoryTutorial", new GameObject("MergeTutorial")), ("gameSave", GameSave), ("runSave", RunSave));

        // Line and PathLine templates. The map's path lines come from the PathLine prefab, whose
        // Lines the map test checks.
        var line = new GameObject("Line").AddComponent<LineRenderer>();
        EngineHost.MakePrefab(line.gameObject);
        var pathLine = Set(new GameObject("PathLine").AddComponent<PathLine>(), ("linePrefab", line));
        EngineHost.MakePrefab(pathLine.gameObject);

        var element = new GameObject("Element");
        element.AddComponent<RectTransform>();
        var button = element.AddComponent<Button>();
        var background = new GameObject("Background").AddComponent<Image>();
        background.transform.SetParent(element.transform);
        // The template cloned for each map node. Its onClick calls MapElementButton.Clicked
        // through a persistent listener, which clones keep.
        var mapButton = Set(element.AddComponent<MapElementButton>(), ("icon", element.AddComponent<Image>()),
            ("backGround", background), ("_buttonSound", element.AddComponent<MapElementButtonSound>()));
        UnityEditor.Events.UnityEventTools.AddPersistentListener(button.onClick, mapButton.Clicked);
        EngineHost.MakePrefab(element);

        var container = new GameObject("StageElements").AddComponent<RectTransform>();
        container.sizeDelta = new Vector2(1000, 500);
        var paths = new GameObject("Paths").transform;
        // _types and _sprites are parallel arrays, with one placeholder sprite per node type in
        // the same order.
        var types = new[] { Node.Normal, Node.Miniboss, Node.Secret, Node.Shop, Node.Special, Node.Boss };
        var map = Set(screen.AddComponent<MapVisualization>(), ("_mapLoader", loader), ("mapHead", new GameObject("Head").transform), ("PathContainer", paths),
            ("StageElementsContainer", container), ("pathlinePrefab", pathLine), ("elementPrefab", mapButton), ("PathColors", new[] { Color.red, Color.blue }),
            ("pathYOffset", 10f), ("_sprites", types.Select(t => new Sprite()).ToArray()), ("_types", types), ("visitedBackground", new Sprite()),
            ("goBackButton", new GameObject("Back").AddComponent<Button>()), ("startButton", new GameObject("Go").AddComponent<Button>()));
        // Returns the container where one button per map node appears, the container of the path
        // lines, and the visualization.
        return (container, paths, map);
    }

    /// <summary>The first stage of a new run was cleared and the map screen opens; `extra` adds to the scene (it gets the buttons' container).</summary>
    protected (Transform buttons, Transform paths, MapVisualization map) OpenMapAfterFirstStage(Action<Transform> extra = null)
    {
        StartNewRun();
        // The first stage is marked finished and the merge tutorial as seen, and both saves are
        // written before BetweenStages loads.
        State<BoolType>(RunSave, "Stage Finished").Value = true;
        RunSave.SaveDatabase();
        GameSave.GetData<BoolType>("GameProgression", "Tutorial", "MergeTutorial").Value = true;
        GameSave.SaveDatabase();
        (Transform, Transform, MapVisualization) screen = default;
        // screen is filled only when the builder runs during the frames below, and is returned
        // after them.
        EngineHost.RegisterScene("BetweenStages", () => { screen = BuildMapScreen(); extra?.Invoke(screen.Item1); });
        SceneManager.LoadScene("BetweenStages");
        EngineHost.Frames(2);
        return screen;
    }

    /// <summary>
    /// Flattens every field of the saved Map entry into one array of nodes from all columns.
    /// </summary>
    protected FlowNodeType[] SavedMap() => RunSave.GetValuesFromEntry("Game", "Map").Values.SelectMany(v => v.Values).Cast<FlowNodeType>().ToArray();

    public override void Dispose()
    {
        InventoryController.instance = null;
        base.Dispose();
    }
}

/// <summary>
/// A new run (scene "GenerateWorld"), the next biotope after a boss, and the map screen.
/// </summary>
public class RunAndMapTests : MapScreenTest
{
    [Theory]
    [InlineData(true, "Tutorial")]
    [InlineData(false, "HomeBase")]
    public void NewRunFillsTheRunSaveAndStoresTheFirstStage(bool tutorial, string scene)
    {
        // A table left in the old save must be gone once the new run is written.
        RunSave.AddData("Leftover", "Old", "Value", new IntType(1));
        RunSave.SaveDatabase();

        StartNewRun(tutorial);

        // The starting run has StrikerSteve, a single b_basic ball and a single chip, 0 money,
        // biotope 0, Normal_0_0 ready as the next stage, and the Underground bank loaded.
        Assert.Equal(scene, EngineHost.ActiveScene);
        var run = SavedRun();
        Assert.Null(run.GetEntriesFromTable("Leftover"));
        Assert.Equal("StrikerSteve", run.GetData<StringType>("Game", "Character", "Name").Value);
        Assert.Equal(1f, run.GetData<FloatType>("Game", "Difficulty", "HpScaling").Value);
        string ball = run.GetData<StringListType>("Game", "Character", "Balls").Value.Single();
        string chip = run.GetData<StringListType>("Game", "Character", "Chips").Value.Single();
        Assert.Equal("b_basic", run.GetData<StringType>("Balls", ball, "Name").Value);
        Assert.True(run.EntryExists("Chips", chip));
        Assert.Equal(0, run.GetData<IntType>("Game", "Inventory", "Money").Value);
        Assert.True(State<BoolType>(run, "Ongoing").Value);
        Assert.Equal(0, State<IntType>(run, "Biotop").Value);
        Assert.NotEmpty(run.GetValuesFromEntry("Game", "Map"));
        Assert.Equal("Prefabs/Stages/Normal_0_0", State<ResourceType>(run, "NextStage").resourcePath);
        Assert.True(State<BoolType>(run, "NextStageCreated").Value);
        Assert.Contains("Area_Underground", FMODUnity.RuntimeManager.LoadedBanks);
    }

    [Fact]
    public void AfterABossTheNextBiotopeGetsANewMapUntilAllAreCleared()
    {
        StartNewRun();
        StaticSettings.IS_NEW_GAME = false;
        // Column 9 is the boss column of the 10-column map, so this load counts the boss as beaten
        // and moves to another biotope.
        State<IntType>(RunSave, "CurrentStageX").Value = 9;
        SceneManager.LoadScene("GenerateWorld");
        EngineHost.Frames(2);

        Assert.Equal("BetweenStages", EngineHost.ActiveScene);
        var run = SavedRun();
        int biotope = State<IntType>(run, "Biotop").Value;
        // The new biotope is any of 1 to 4, since 0 is now cleared. Its first stage is
        // Normal_{biotope}_0 in column 0.
        Assert.InRange(biotope, 1, 4);
        Assert.Equal(new[] { 0 }, State<IntListType>(run, "ClearedBiotopes").Value);
        Assert.Equal(0, State<IntType>(run, "CurrentStageX").Value);
        Assert.Equal($"Prefabs/Stages/Normal_{biotope}_0", State<ResourceType>(run, "NextStage").resourcePath);
        // The Underground bank is unloaded and exactly one bank remains loaded.
        Assert.DoesNotContain("Area_Underground", FMODUnity.RuntimeManager.LoadedBanks);
        Assert.Single(FMODUnity.RuntimeManager.LoadedBanks);

        // The last boss: the other four biotopes are cleared.
        State<IntListType>(RunSave, "ClearedBiotopes").Value = new List<int> { 0, 1, 2, 3, 4 }.Where(b => b != biotope).ToList();
        SceneManager.LoadScene("GenerateWorld");
        EngineHost.Frames(2);

        // With all five biotopes cleared, the run ends: FinishScreen, Ongoing false, IS_NEW_GAME
        // back to true, and no banks loaded.
        Assert.Equal("FinishScreen", EngineHost.ActiveScene);
        Assert.False(State<BoolType>(SavedRun(), "Ongoing").Value);
        Assert.True(StaticSettings.IS_NEW_GAME);
        Assert.Empty(FMODUnity.RuntimeManager.LoadedBanks);
    }

    [Fact]
    public void MapScreenShowsEveryNodeAndOnlyTheNextOnesCanBeChosen()
    {
        var (buttons, paths, _) = OpenMapAfterFirstStage();
        // A prefab registered under the path the chosen column-1 stage must resolve to, so
        // NextStage.Load returns this object.
        var stagePrefab = new GameObject("Normal_0_1");
        EngineHost.MakePrefab(stagePrefab);
        EngineHost.RegisterResource("Prefabs/Stages/Normal_0_1", stagePrefab);

        var map = SavedMap();
        // There is one button per saved node, named after its position, such as "[9, 0]".
        Assert.Equal(map.Select(n => n.position.ToString()).OrderBy(n => n), buttons.Cast<Transform>().Select(b => b.name).OrderBy(n => n));
        Assert.NotEmpty(paths.Cast<Transform>().SelectMany(p => p.GetComponent<PathLine>().Lines));
        // The next nodes of the column-0 start. Only their buttons may be interactable.
        var next = map.Single(n => n.stage == 0).nextNodes.Select(p => p.ToString()).ToList();
        var open = buttons.Cast<Transform>().Where(b => b.GetComponent<Button>().interactable).Select(b => b.name);
        Assert.Equal(next.OrderBy(n => n), open.OrderBy(n => n));

        // OnSubmit presses the button as a submit would, so onClick only fires on an interactable
        // button.
        void Click(string name) => buttons.Cast<Transform>().Single(b => b.name == name).GetComponent<Button>().OnSubmit(null);
        // The boss and a column-2 node are not next to the start, so these clicks change nothing:
        // the scene stays and NextStage is still Normal_0_0.
        Click("[9, 0]");
        Click("[2, 0]");
        EngineHost.Run(0.5f);
        Assert.Equal("BetweenStages", EngineHost.ActiveScene);
        Assert.Equal("Prefabs/Stages/Normal_0_0", State<ResourceType>(SavedRun(), "NextStage").resourcePath);

        // Choosing a real next node saves it as the current stage with last stage (0, 0), and
        // after 2.5 s GeneralLevel is active.
        Click(next[0]);
        EngineHost.Run(2.5f);

        Assert.Equal("GeneralLevel", EngineHost.ActiveScene);
        var run = SavedRun();
        var chosen = map.Single(n => n.position.ToString() == next[0]).position;
        Assert.Equal((chosen.x, chosen.y, 0, 0), (State<IntType>(run, "CurrentStageX").Value, State<IntType>(run, "CurrentStageY").Value,
            State<IntType>(run, "LastStageX").Value, State<IntType>(run, "LastStageY").Value));
        Assert.True(State<BoolType>(run, "NextStageCreated").Value);
        Assert.Same(stagePrefab, State<ResourceType>(run, "NextStage").Load());
    }

    [Fact]
    public void GeneratedMapIsALayeredGraphFromANormalStartToTheBossForEverySeed()
    {
        // Each of 25 UnityEngine.Random seeds must give a graph of the same shape.
        for (int seed = 1; seed <= 25; seed++)
        {
            UnityEngine.Random.InitState(seed);
            var generator = Generator(new GameObject("Map"));
            generator.GenerateGraph();
            var graph = generator.FlowGraph;

            Assert.Equal(10, graph.Count);
            Assert.Equal(Node.Normal, graph[0].Single().flowNodeType);
            Assert.Equal(Node.Boss, graph[9].Single().flowNodeType);
            Assert.Equal("[9, 0]", graph[9][0].position.ToString());
            // The first three columns hold only normal stages, and columns 1 to 8 hold no boss.
            Assert.All(graph.Take(3).SelectMany(l => l), n => Assert.Equal(Node.Normal, n.flowNodeType));
            Assert.All(graph.Skip(1).Take(8).SelectMany(l => l), n => Assert.NotEqual(Node.Boss, n.flowNodeType));
            var byName = graph.SelectMany(l => l).ToDictionary(n => n.position.ToString());
            // Columns are visited in order and edges only go from x to x+1, so one pass marks
            // every node reachable from [0, 0]. Equal counts at the end mean no node is cut off.
            var reached = new HashSet<string> { "[0, 0]" };
            for (int x = 0; x < graph.Count; x++)
            {
                Assert.InRange(graph[x].Count, 1, 4);
                foreach (var node in graph[x])
                {
                    Assert.Equal(x, node.position.x);
                    // Every node outside the last column has at least one edge, and the boss
                    // column has none.
                    Assert.Equal(x < 9, node.nextNodes.Count > 0);
                    Assert.All(node.nextNodes, p => Assert.Equal(x + 1, byName[p.ToString()].position.x));
                    if (reached.Contains(node.position.ToString())) reached.UnionWith(node.nextNodes.Select(p => p.ToString()));
                }
            }
            Assert.Equal(byName.Count, reached.Count);
        }
    }

    [Fact]
    public void NextStageIsPickedFromTheLevelTableOfTheNodeTypeAndBiotope()
    {
        // Biotop is set on the loader directly, so every picked path carries _2.
        var loader = Set(Loader(new GameObject("Loader")), ("Biotop", 2));
        string Pick(Node type, int x)
        {
            loader.SetNextPlayStage(type, x);
            return State<ResourceType>(RunSave, "NextStage").resourcePath;
        }

        Assert.Equal("Prefabs/Stages/Normal_2_4", Pick(Node.Normal, 4));
        Assert.Equal("Prefabs/Stages/MiniBoss_2_5", Pick(Node.Miniboss, 5));
        // Shop, special and boss stages have one prefab per biotope, with no column in the name.
        Assert.Equal("Prefabs/Stages/Shop_2", Pick(Node.Shop, 6));
        Assert.Equal("Prefabs/Stages/Special_2", Pick(Node.Special, 7));
        Assert.Equal("Prefabs/Stages/Boss_2", Pick(Node.Boss, 9));
        // A secret node becomes a normal, mini-boss or special stage, each reached over the seeds.
        var secrets = new HashSet<string>();
        for (int seed = 0; seed < 12; seed++)
        {
            UnityEngine.Random.InitState(seed);
            secrets.Add(Pick(Node.Secret, 3));
        }
        Assert.Equal(new[] { "Prefabs/Stages/MiniBoss_2_3", "Prefabs/Stages/Normal_2_3", "Prefabs/Stages/Special_2" }, secrets.OrderBy(p => p));
        // Picking a stage sets NextStageCreated and clears Stage Finished.
        Assert.True(State<BoolType>(RunSave, "NextStageCreated").Value);
        Assert.False(State<BoolType>(RunSave, "Stage Finished").Value);
        // A column that no level of the table is made for has nothing to pick.
        Assert.Throws<ArgumentOutOfRangeException>(() => loader.SetNextPlayStage(Node.Normal, 12));
    }
}
