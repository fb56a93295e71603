/*
 * Builds a stand-alone stage for one character. Awake loads the initial and default tables,
 * rebuilds the run save from a schema, the named character and the current difficulty, then spawns
 * the player. Start drops the player and balls in at the spawn point. The controller also
 * registers itself as AbstractStageController.Instance.
 */
using Databox;
using System;
using UnityEngine;
using DG.Tweening;

public class TestController : AbstractStageController
{
    [SerializeField] private DataboxSchemes _runSaveSchema;
    [SerializeField] private Transform playerSpawnPoint;
    [SerializeField] public string characterNameToLoad;

    private void Awake()
    {
        AbstractStageController.Instance = this;

        // Both source tables are loaded first because SetupDataBase copies entries out of them.
        initial.LoadDatabase();
        defaultTable.LoadDatabase();    

        SetupDataBase();
        SetDifficultyStats();

        SpawnPlayer();
    }

    private void Start()
    {
        PlayerEnter();
    }

    private void SetupDataBase()
    {
        runSave.ClearDatabase();

        // Adding runstate data
        int schemeIndex = _runSaveSchema.schemes.FindIndex(s => s.schemeName == DataTable_KEYS.Game.GameRunState.EntryName);
        // One empty entry is created for each scheme type from its type-name string; if no scheme
        // has the run state name, FindIndex gives -1 and indexing the list throws.
        for (int i = 0; i < _runSaveSchema.schemes[schemeIndex].schemeTypes.Count; i++)
        {
            var obj = Activator.CreateInstance(DataBoxTools.GetTypeFromString(_runSaveSchema.schemes[schemeIndex].schemeTypes[i].type));
            runSave.AddData(DataTable_KEYS.Game.TableName, DataTable_KEYS.Game.GameRunState.EntryName, _runSaveSchema.schemes[schemeIndex].schemeTypes[i].name, obj as DataboxType);
        }

        // Copies the character named characterNameToLoad from the initial Characters table into
        // the Game table's character entry, then the entry named by the current Difficulty from
        // the default table.
        initial.RegisterToDatabase(runSave, "Characters", characterNameToLoad, DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName);

        defaultTable.RegisterToDatabase(runSave, DataTable_KEYS.Game.Difficulty.EntryName, Difficulty.ToString(), DataTable_KEYS.Game.TableName, DataTable_KEYS.Game.Difficulty.EntryName);

        // Copying chip list
        var chipList = runSave.GetData<StringListType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName, DataTable_KEYS.Character._Chips);
        // Each chip name in the character's list is overwritten with the value AddChipFromInitial
        // returns for it; the ball list below is handled the same way once the inventory entries
        // exist.
        for (int i = 0; i < chipList.Value.Count; i++)
        {
            chipList.Value[i] = DataBoxTools.AddChipFromInitial(initial, runSave, chipList.Value[i]);
        }

        // Adding Inventory
        schemeIndex = _runSaveSchema.schemes.FindIndex(s => s.schemeName == DataTable_KEYS.Game.Inventory.EntryName);
        for (int i = 0; i < _runSaveSchema.schemes[schemeIndex].schemeTypes.Count; i++)
        {
            var obj = Activator.CreateInstance(DataBoxTools.GetTypeFromString(_runSaveSchema.schemes[schemeIndex].schemeTypes[i].type));
            runSave.AddData(DataTable_KEYS.Game.TableName, DataTable_KEYS.Game.Inventory.EntryName, _runSaveSchema.schemes[schemeIndex].schemeTypes[i].name, obj as DataboxType);
        }

        // Copying ball list
        var ballList = runSave.GetData<StringListType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName, DataTable_KEYS.Character._Balls);
        for (int i = 0; i < ballList.Value.Count; i++)
        {
            ballList.Value[i] = DataBoxTools.AddBallFromInitial(initial, runSave, ballList.Value[i]);
        }

        // Marks the run as ongoing before saving the finished run save.
        runSave.SetData<BoolType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Game.GameRunState.EntryName, DataTable_KEYS.Game.GameRunState._Ongoing, new BoolType(true));
        runSave.SaveDatabase();
    }

    private void PlayerEnter()
    {
        playerInstance.SetActive(true);
        playerInstance.transform.DOJump(playerSpawnPoint.position, 3, 1, 1).SetEase(Ease.Flash);
        playerInstance.transform.position = playerSpawnPoint.position;

        for (int i = 0; i < ballInstances.Length; i++)
        {
            ballInstances[i].gameObject.SetActive(true);
            // Each ball is activated, given a random push of -100 to 100 sideways and 200 to 500
            // upward in the default force mode, and placed at the spawn point.
            ballInstances[i].GetComponent<Rigidbody2D>().AddForce(new Vector2(UnityEngine.Random.Range(-100f, 100f), UnityEngine.Random.Range(200f, 500f)));
            ballInstances[i].transform.position = playerSpawnPoint.position;
        }

        PlayerSpawnedCallback?.Invoke();
    }

    public override void StageClear()
    {

    }
}
