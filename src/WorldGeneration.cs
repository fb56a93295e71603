/*
 * Decides at scene start whether to begin a new run or advance the current one, then loads the
 * next scene. A new run rebuilds the run save from the schemes and the chosen character and
 * difficulty tables, generates a map and goes to the tutorial or home base. An existing run marks
 * the current biotope cleared, picks a random uncleared one, resets stage progress, builds a new
 * map, saves and goes between stages. When no biotope is left it marks the run finished and shows
 * the finish screen. All run state lives in runSave, and the area bank loader follows each biotope
 * change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Databox;
using UnityEngine;
using UnityEngine.SceneManagement;

public class WorldGeneration : MonoBehaviour
{
    [SerializeField] private DataboxObject runSave;
    [SerializeField] private DataboxObject initial;
    [SerializeField] private DataboxObject gameSave;
    [SerializeField] private DataboxObject defaultTable;
    [SerializeField] private DataboxSchemes _runSaveSchema;
    [SerializeField] private MapLoader mapLoader;
    [SerializeField] private MapGenerator mapGenerator;
    [SerializeField] private FMODAreaBankLoader _areaBankLoader;

    void Start()
    {
        Debug.Log("New Game: " + (StaticSettings.IS_NEW_GAME ? "Yes" : "No"));
        
        //Create new Game
        if (StaticSettings.IS_NEW_GAME)
        {
            // New runs always start at biotope 0, which SetupDataBase writes into the run save.
            StaticSettings.BIOTOP_ID = 0;

            // Also generates the first map and loads the area bank for biotope 0.
            CreateNewRun();
            
            //Load scene
            if (StaticSettings.DO_PLAY_TUTORIAL)
            {
                LoadScene("Tutorial");
            }
            else
            {
                LoadScene("HomeBase");
            }
        }
        else
        {
            //Load old biotope Area Bank
            StaticSettings.BIOTOP_ID = runSave.GetData<IntType>(DataTable_KEYS.Game.TableName, 
                DataTable_KEYS.Game.GameRunState.EntryName, 
                DataTable_KEYS.Game.GameRunState._Biotop).Value;
            
            // The biotope just finished is added to the cleared list before the next one is
            // chosen.
            List<int> clearedBiotopes = runSave.GetData<IntListType>(DataTable_KEYS.Game.TableName,
                DataTable_KEYS.Game.GameRunState.EntryName,
                DataTable_KEYS.Game.GameRunState._ClearedBiotopes).Value;
            
            clearedBiotopes.Add(StaticSettings.BIOTOP_ID);
            
            // The loader is told which biotope is being left before a new one is picked.
            _areaBankLoader.SetOldAreaID(StaticSettings.BIOTOP_ID);
            
            // next biotope
            var nextBiotopeID = this.GetRandomBiotopeID();
            // -1 means every ID in StaticSettings.BIOTOPE_IDS has been cleared.
            if (nextBiotopeID > -1)
            {
                //there are new Biotopes to explore
                StaticSettings.BIOTOP_ID = nextBiotopeID;
                // The chosen biotope is stored before stage data is cleared and the map is
                // generated.
                runSave.SetData<IntType>(DataTable_KEYS.Game.TableName,
                    DataTable_KEYS.Game.GameRunState.EntryName,
                    DataTable_KEYS.Game.GameRunState._Biotop,
                    new IntType(nextBiotopeID));
                
                //Clear Stage Data for new Biotop
                ClearStageDataFromLastBiotope();
                
                // Map generation and bank management run only after the new biotope ID is set in
                // both StaticSettings and the run save.
                this.SetupNewMap();
                _areaBankLoader.ManageAllAreaBanks();
                
                // Persists the new biotope, the reset stage data and the map before leaving the
                // scene.
                runSave.SaveDatabase();
                this.LoadScene("BetweenStages");
            }
            else
            {
                // no more biotopes left, run ends here.
                StaticSettings.IS_NEW_GAME = true;
                // Marks the run as no longer ongoing; with IS_NEW_GAME set above, the next
                // WorldGeneration start takes the new-run path.
                runSave.SetData<BoolType>(DataTable_KEYS.Game.TableName,
                    DataTable_KEYS.Game.GameRunState.EntryName,
                    DataTable_KEYS.Game.GameRunState._Ongoing,
                    new BoolType(false));
                _areaBankLoader.SetOldAreaID(StaticSettings.BIOTOP_ID);
                _areaBankLoader.UnloadOldAreaBank();
                runSave.SaveDatabase();
                LoadScene("FinishScreen");
            }
        }
    }

    /// <summary>
    /// Load scene based on sceneName
    /// </summary>
    /// <param name="sceneName"> </param>
    private void LoadScene(string sceneName)
    {
        SceneManager.LoadScene(sceneName);
    }

    /// <summary>
    /// Setup a new run with the values from the last run:
    /// <br></br> - value for Character
    /// <br></br> - value for Difficulty
    /// </summary>
    private void CreateNewRun()
    {
        // The character comes from the game save's last-game entry, difficulty from StaticSettings
        // and the biotope from the 0 set in Start.
        this.SetupDataBase(
            gameSave.GetData<StringType>(DataTable_KEYS.GameProgression.TableName, 
                DataTable_KEYS.GameProgression.LastGame.EntryName, 
                DataTable_KEYS.GameProgression.LastGame._LastCharacterID).Value, 
            StaticSettings.DIFFICULTY_ID, 
            StaticSettings.BIOTOP_ID);
        this.SetupNewMap();

        this.gameSave.LoadDatabase();
        
        //Start first biotope -> Sets list of banks to load and plays plate sound
        _areaBankLoader.LoadNewAreaBank();
    }
    
    /// <summary>
    /// <para>Setup new Database for new run with initial, difficulty and biotop.</para>
    /// </summary>
    /// <param name="characterId">ID for the initial character </param>
    /// <param name="difficultyId">Loaded from MainSave when new Game is loaded</param>
    /// <param name="biotopID">ID for new biotope</param>
    private void SetupDataBase(string characterId, string difficultyId, int biotopID)
    {
        //Clear database values
        runSave.SaveDatabase();
        // The current contents are saved once, then ClearDatabase empties the run save for the new
        // run.
        runSave.ClearDatabase();
        
        //Create initial Scheme
        var gameRunStateSchemaIndex = _runSaveSchema.schemes.FindIndex(s => s.schemeName == DataTable_KEYS.Game.GameRunState.EntryName);
        // The scheme list must contain a scheme with this name; each field it declares gets a
        // fresh instance so the entry holds every field before values are set.
        foreach (var schemeType in _runSaveSchema.schemes[gameRunStateSchemaIndex].schemeTypes)
        {
            // The scheme's type name is resolved to a type and instantiated through its
            // parameterless constructor.
            var instance = Activator.CreateInstance(DataBoxTools.GetTypeFromString(schemeType.type));
            runSave.AddData(DataTable_KEYS.Game.TableName, DataTable_KEYS.Game.GameRunState.EntryName, schemeType.name, instance as DataboxType);
        }
        
        
        // Load tables
        initial.RegisterToDatabase(this.runSave, "Characters", characterId, DataTable_KEYS.Game.TableName,
            DataTable_KEYS.Character.EntryName);
        // Copies the difficulty entry chosen by difficultyId from the default table into the run
        // save's game table.
        this.defaultTable.RegisterToDatabase(this.runSave, DataTable_KEYS.Game.Difficulty.EntryName, difficultyId,
            DataTable_KEYS.Game.TableName, DataTable_KEYS.Game.Difficulty.EntryName);

        // initialize chips
        var chips = runSave.GetData<StringListType>(DataTable_KEYS.Game.TableName,
            DataTable_KEYS.Character.EntryName, DataTable_KEYS.Character._Chips);
        // Each chip entry in the character's list is replaced by the value AddChipFromInitial
        // returns for it.
        for (var i = 0; i < chips.Value.Count; ++i)
        {
            chips.Value[i] = DataBoxTools.AddChipFromInitial(this.initial, this.runSave, chips.Value[i]);
        }

        //Create new inventory Scheme
        var inventorySchemaIndex = _runSaveSchema.schemes.FindIndex(s => s.schemeName == DataTable_KEYS.Game.Inventory.EntryName);
        // The inventory entry is built the same way as the run-state entry, field by field from
        // its scheme.
        foreach (var schemeType in _runSaveSchema.schemes[inventorySchemaIndex].schemeTypes)
        {
            var instance = Activator.CreateInstance(DataBoxTools.GetTypeFromString(schemeType.type));
            runSave.AddData(DataTable_KEYS.Game.TableName, DataTable_KEYS.Game.Inventory.EntryName, schemeType.name, instance as DataboxType);
        }
        
        //Set current biotope
        runSave.SetData<IntType>(DataTable_KEYS.Game.TableName,
            DataTable_KEYS.Game.GameRunState.EntryName, DataTable_KEYS.Game.GameRunState._Biotop, new IntType(biotopID));
        
        // initialize balls
        var balls = runSave.GetData<StringListType>(DataTable_KEYS.Game.TableName,
            DataTable_KEYS.Character.EntryName, DataTable_KEYS.Character._Balls);
        // Balls are handled like the chips: each entry is replaced by the value AddBallFromInitial
        // returns.
        for (var i = 0; i < balls.Value.Count; ++i)
        {
            balls.Value[i] = DataBoxTools.AddBallFromInitial(this.initial, this.runSave, balls.Value[i]);
        }
        
        //Set isGameOngoing to true
        this.runSave.SetData<BoolType>(DataTable_KEYS.Game.TableName,
            DataTable_KEYS.Game.GameRunState.EntryName,
            DataTable_KEYS.Game.GameRunState._Ongoing,
            new BoolType(true));
        
        // A final save persists the fully built run.
        this.runSave.SaveDatabase();
    }

    /// <summary>
    /// Starts generation of a new bioptope and a new map
    /// </summary>
    private void SetupNewMap()
    {
        // The graph is generated and saved before the map loader runs, and the next play stage is
        // then set to the Stage node type.
        this.mapGenerator.GenerateGraph();
        this.mapGenerator.SaveMap();
        
        this.mapLoader.Load();
        this.mapLoader.SetNextPlayStage(FlowNodeType.FlowNodeTypeEnum.Stage);
    }
    
    
    /// <returns> Biotope ID as int, if no Biotop has been left, returns -1  </returns>
    private int GetRandomBiotopeID()
    {
        // A copy is made so removing cleared IDs leaves StaticSettings.BIOTOPE_IDS unchanged.
        List<int> allBiotopes = new List<int>(StaticSettings.BIOTOPE_IDS);

        List<int> clearedBiotopes = this.runSave.GetData<IntListType>(DataTable_KEYS.Game.TableName,
            DataTable_KEYS.Game.GameRunState.EntryName,
            DataTable_KEYS.Game.GameRunState._ClearedBiotopes).Value;

        
        // Remove already played biotopes
        foreach (var clearedBiotope in clearedBiotopes)
        {
            // Remove drops one matching entry per cleared ID; e.g. IDs {0,1,2} with cleared {0,2}
            // leave {1}.
            allBiotopes.Remove(clearedBiotope);
        }

        // select random from remaining ones OR return -1 for no bioptopes remaining
        int nextBiotopeID;
        // The cleared list is written back only when a biotope remains; on -1 the caller ends the
        // run instead.
        if (allBiotopes.Any())
        {
            // The integer Random.Range excludes its upper bound, so the index stays within 0 to
            // Count - 1.
            nextBiotopeID = allBiotopes[UnityEngine.Random.Range(0, allBiotopes.Count)];
            
            //Save cleared biotopes list
            runSave.SetData<IntListType>(DataTable_KEYS.Game.TableName,
                DataTable_KEYS.Game.GameRunState.EntryName,
                DataTable_KEYS.Game.GameRunState._ClearedBiotopes,
                new IntListType(clearedBiotopes));
        }
        else
        {
            nextBiotopeID = -1;
            Debug.Log("Game ends here");
        }

        return nextBiotopeID;
    }

    /// <summary>
    /// Clears all Stage data from old biotorp
    /// </summary>
    private void ClearStageDataFromLastBiotope()
    {
        // Resets stage progress for the new biotope: the run is ongoing, the stage not finished,
        // current and last stage coordinates are (0, 0) and no next stage exists.
        runSave.SetData<BoolType>(DataTable_KEYS.Game.TableName,
            DataTable_KEYS.Game.GameRunState.EntryName,
            DataTable_KEYS.Game.GameRunState._Ongoing,
            new BoolType(true));
        runSave.SetData<BoolType>(DataTable_KEYS.Game.TableName,
            DataTable_KEYS.Game.GameRunState.EntryName,
            DataTable_KEYS.Game.GameRunState._StageFinished,
            new BoolType(false));
        runSave.SetData<IntType>(DataTable_KEYS.Game.TableName,
            DataTable_KEYS.Game.GameRunState.EntryName,
            DataTable_KEYS.Game.GameRunState._CurrentStageX,
            new IntType(0));
        runSave.SetData<IntType>(DataTable_KEYS.Game.TableName,
            DataTable_KEYS.Game.GameRunState.EntryName,
            DataTable_KEYS.Game.GameRunState._CurrentStageY,
            new IntType(0));
        runSave.SetData<IntType>(DataTable_KEYS.Game.TableName,
            DataTable_KEYS.Game.GameRunState.EntryName,
            DataTable_KEYS.Game.GameRunState._LastStageX,
            new IntType(0));
        runSave.SetData<IntType>(DataTable_KEYS.Game.TableName,
            DataTable_KEYS.Game.GameRunState.EntryName,
            DataTable_KEYS.Game.GameRunState._LastStageY,
            new IntType(0));
        runSave.SetData<BoolType>(DataTable_KEYS.Game.TableName,
            DataTable_KEYS.Game.GameRunState.EntryName,
            DataTable_KEYS.Game.GameRunState._NextStageCreated,
            new BoolType(false));
    }
}
