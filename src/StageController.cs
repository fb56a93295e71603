/*
 * Runs a combat stage. On wake it loads both save databases, builds the next-stage prefab stored
 * in the run save, finds the spawn point, sets difficulty and enemy level, restores coins and
 * spawns the player. Start brings the train in, and PlayerExitTrain drops the player and balls at
 * the spawn point. Leaving writes coins and the new-item count to the run save before loading the
 * next scene, while death marks the run over and returns to world generation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Databox;
using DG.Tweening;
using FMODUnity;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

public class StageController : AbstractStageController
{
    /// <summary>
    /// When false, stageInstance from the Inspector is used; if that is empty, a PlayerSpawnPoint
    /// found in the scene is used.
    /// </summary>
    [SerializeField] private bool loadLevel = true;
    [SerializeField] private bool testDifficulties;
    [SerializeField] private GameObject stageInstance;
    [SerializeField] private DataboxObject gameSave;
    [SerializeField] public Train train;
    [SerializeField] private Transform playerSpawn;
    [SerializeField] private TMP_Text coinsUI;
    [SerializeField] private LayerMask SpawnLayerMask;
    /// <summary>
    /// Includes the money restored from the save, so Save writes the running total.
    /// </summary>
    public int Coins { get; private set; }
    ConstraintSource m_ConstraintSource;
    
    /// <summary>
    /// Counts AddItem calls in this stage only, and Save stores it as the new-item count.
    /// </summary>
    private int newItemCount;
    
    private void Awake()
    {
        Instance = this;
        initial.LoadDatabase();
        runSave.LoadDatabase();
        if(loadLevel)
        {
            var tmp = runSave
                .GetData<ResourceType>(DataTable_KEYS.Game.TableName,
                    DataTable_KEYS.Game.GameRunState.EntryName, DataTable_KEYS.Game.GameRunState._NextStage).Load() as GameObject;
            stageInstance = Instantiate(tmp, Vector3.zero, Quaternion.identity);
        }


        // Without a stage instance, the first PlayerSpawnPoint found in the scene supplies the
        // spawn point.
        if (stageInstance == null)
        {
            var spawn = FindObjectOfType<PlayerSpawnPoint>();
            playerSpawn = spawn.SpawnPoint;
        }
        else
        {
            playerSpawn = stageInstance.GetComponent<PlayerSpawnPoint>().SpawnPoint;
        }
        if (testDifficulties)
        {
            // Test mode wipes the run save and registers only the difficulty entry named by
            // Difficulty; EnemyLevel keeps its existing value.
            runSave.ClearDatabase();
            defaultTable.RegisterToDatabase(runSave, DataTable_KEYS.Game.Difficulty.EntryName,
                Difficulty.ToString(), DataTable_KEYS.Game.TableName,
                DataTable_KEYS.Game.Difficulty.EntryName);
            SetDifficultyStats();
            runSave.LoadDatabase();

        }
        else
        {
            // The enemy level equals the number of cleared biotopes: three cleared gives level 3.
            EnemyLevel = GetEnemyLevel();
            SetDifficultyStats();
        }
        // Coins starts at 0, so this sets it to the stored money and updates the label.
        AddCoins(
            runSave
            .GetData<IntType>(DataTable_KEYS.Game.TableName, 
                DataTable_KEYS.Game.Inventory.EntryName, DataTable_KEYS.Game.Inventory._Money).Value);
        SpawnPlayer();
        PositionListenerAtSpawnPoint();
    }

    private int GetEnemyLevel()
    {
        return runSave.GetData<IntListType>(DataTable_KEYS.Game.TableName,
            DataTable_KEYS.Game.GameRunState.EntryName,DataTable_KEYS.Game.GameRunState._ClearedBiotopes).Value.Count;
    }
    void Start()
    {
        train.SpawnTrainArrive(playerSpawn.position, PlayerExitTrain);

    }

    public void AddItem()
    {
        newItemCount++;
    }
    public void AddCoins(int count)
    {
        Coins += count;
        coinsUI.text = Coins.ToString();
    }
    public void AddGumCoins(int amount)
    {
        DataBoxTools.IncreaseGumCoins(gameSave,amount);
        gameSave.SaveDatabase();
    }
    void PlayerExitTrain()
    {
        playerInstance.SetActive(true);
        Debug.Log("playerSpawn.parent.position" + playerSpawn.parent.position);
        Debug.Log("playerSpawn.position" + playerSpawn.position);
        playerInstance.transform.position = train.transform.position;
        var collSize = new Vector2(0.75f, 2);
        // Runs up to five probes with a 0.75 by 2 vertical capsule against SpawnLayerMask. Each
        // overlap lifts the player one unit, so the player ends at most five units above the
        // train, even if still overlapping.
        for (int i = 0; i < 5; i++)
            if (Physics2D.OverlapCapsule(playerInstance.transform.position,collSize, CapsuleDirection2D.Vertical,0,SpawnLayerMask) != null)
            {
                playerInstance.transform.position += Vector3.up;
            }
            else
            {
                break;
            }
        playerInstance.GetComponent<Rigidbody2D>().AddForce(new Vector2(0, 600));
        
        for (int i = 0; i < ballInstances.Length; i++)
        {
            ballInstances[i].gameObject.SetActive(true);
            ballInstances[i].transform.position = playerInstance.transform.position;
            ballInstances[i].gameObject.GetComponent<Rigidbody2D>().AddForce(new Vector2(Random.Range(-50f, 50f), Random.Range(50f, 100f)));
        }

        // The callback fires after the player and balls are active, and the train departs
        // afterwards.
        PlayerSpawnedCallback?.Invoke();
        train.TrainLeave();
    }
    public void CleanUpStage()
    {
        Destroy(playerInstance);
        for (int i = 0; i < ballInstances.Length; i++)
        {
            
            Destroy(ballInstances[i].gameObject);
            
        }
        // Remaining pickups, except health, are pulled toward the spawn point.
        DropManager.Instance.CollectAllItems(playerSpawn);
    }

    public void Save()
    {
        runSave.SetData(DataTable_KEYS.Game.TableName, DataTable_KEYS.Game.Inventory.EntryName,
            DataTable_KEYS.Game.Inventory._Money, new IntType(Coins));
        runSave.SetData<IntType>(DataTable_KEYS.Game.TableName, 
            DataTable_KEYS.Game.Inventory.EntryName, DataTable_KEYS.Game.Inventory._NewItemsCount, new IntType(newItemCount));
        runSave.SaveDatabase();
    }


    public void LeaveStage()
    {
        LeaveStageCallback?.Invoke();
        // Save runs after the listeners and before the scene load, so the flags set by StageClear
        // are written too.
        Save();
        HandleAchievementsLoadScene("BetweenStages");
    }
    public void LeaveBossStage()
    {
        LeaveStageCallback?.Invoke();
        Save();
        HandleAchievementsLoadScene("GenerateWorld");
    }

    public void LeaveDead()
    {
        // Death starts a new game that skips the tutorial.
        StaticSettings.IS_NEW_GAME = true;
        StaticSettings.DO_PLAY_TUTORIAL = false;
        HandleAchievementsLoadScene("GenerateWorld");
    }

    public void CharacterDead()
    {
        // The run is flagged as no longer ongoing and saved before the fade and the delayed
        // LeaveDead.
        runSave.SetData<BoolType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Game.GameRunState.EntryName,
            DataTable_KEYS.Game.GameRunState._Ongoing, new BoolType(false));
        runSave.SaveDatabase();
        BlackScreenFade.Instance.FadeIn(5);
        
        Invoke(nameof(LeaveDead), 4);
    }

    public void RunFinish()
    {
        // Finishing the run keeps IS_NEW_GAME false and sends the train on the boss route, which
        // loads GenerateWorld.
        StaticSettings.IS_NEW_GAME = false;
        SendTrain(true);
    }

    
    public override void StageClear()
    {
        StopAllFinishConditions();
        // These flags are written to disk by Save when the stage is left.
        runSave.SetData<BoolType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Game.GameRunState.EntryName, DataTable_KEYS.Game.GameRunState._StageFinished, new BoolType(true));
        runSave.SetData<BoolType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Game.GameRunState.EntryName, DataTable_KEYS.Game.GameRunState._NextStageCreated, new BoolType(false));
        SendTrain(false);
        OnStageCleared?.Invoke();
    }

    public void SendTrain(bool isBoss)
    {
        // isBoss picks LeaveBossStage or LeaveStage as one callback, and CleanUpStage is passed
        // alongside it.
        train.ExitTrainArrive(playerSpawn.position,isBoss? LeaveBossStage: LeaveStage, CleanUpStage);
    }

    public void DelayedStageClear()
    {
        // Invoke uses scaled time, so the 5-second delay stretches if time is slowed.
        Invoke(nameof(StageClear), 5f);

    }
    public void ShowRetryMenu()
    {
        ResumeGame();
        RetryMenu.Instance.Kill();
    }

    public void ShowFinishScreenDelayed(int delay)
    {
        ResumeGame();

        Invoke(nameof(ShowFinishScreen), delay);
    }
    public void ShowFinishScreen()
    {
        SceneManager.LoadScene("BossFinishScreen");
    }

    public void LoadMainMenu()
    {
        ResumeGame();
        StartCoroutine(LateLoadScene("MainScreen"));
        
    }

    private IEnumerator LateLoadScene(string sceneName)
    {
        BlackScreenFade.Instance.FadeIn(1);
        // The load waits out the 1-second fade, measured in scaled time.
        yield return new WaitForSeconds(1);
        SceneManager.LoadScene(sceneName);
    }

    void PositionListenerAtSpawnPoint()
    {
        var tmp = FindObjectOfType<StudioListener>();
        var pc = tmp.GetComponent<PositionConstraint>();
        // FMOD attenuation is computed from the spawn point's position.
        tmp.attenuationObject = playerSpawn.gameObject;
        
        m_ConstraintSource.weight = 1;
        m_ConstraintSource.sourceTransform = playerSpawn;
        if(pc.sourceCount >=0)
            for (int i = pc.sourceCount - 1; i >= 0; i--)
            {
                pc.RemoveSource(i);
            }
        pc.AddSource(m_ConstraintSource);
    }
}
