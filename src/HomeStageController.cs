/*
 * Runs the home stage: shows the stored coin count, spawns the player and balls with a jump, swaps
 * the character and its gear in the run save, and sends the train that leads to the between-stages
 * scene. The player, balls and databases come from AbstractStageController. isTrainTriggered stops
 * the train from being sent twice.
 */
using System;
using Databox;
using DG.Tweening;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.SceneManagement;

public class HomeStageController : AbstractStageController
{
    [SerializeField]private DataboxObject gameSave;
    
    [SerializeField] private Transform playerSpawnPoint;
    [SerializeField] private Transform playerSwapPoint;
    [SerializeField] private Transform ballsSpawnPoint;
    [SerializeField] private Transform trainArrivePoint;

    [SerializeField] public Train train;
    [SerializeField] private TMP_Text coinsUI;

    private bool isTrainTriggered = false;
    private void Awake()
    {
        Instance = this;
        initial.LoadDatabase();
        
        // The coin label reads the Money value from runSave once here, so later changes to the
        // save do not update it.
        coinsUI.text = runSave
            .GetData<IntType>(DataTable_KEYS.Game.TableName,
                DataTable_KEYS.Game.Inventory.EntryName, DataTable_KEYS.Game.Inventory._Money).Value.ToString();
        
    }
    public override void StageClear()
    {
    }

    public void HandlePlayer()
    {
        SpawnPlayer();
        
        ActivatePlayerAndSetBalls(isSpawn: true);
    }

    public void SwapPlayer()
    {
        // Steps run in this order: drop the character entry, rebuild it from initial using the
        // last character ID stored in gameSave, then read its chip and ball lists, which exist
        // only after that registration.
        runSave.RemoveEntry(DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName);
        Destroy(playerInstance.gameObject);
        playerInstance = null;
        initial.RegisterToDatabase(runSave,"Characters", gameSave
            .GetData<StringType>(DataTable_KEYS.GameProgression.TableName, 
                DataTable_KEYS.GameProgression.LastGame.EntryName, DataTable_KEYS.GameProgression.LastGame._LastCharacterID).Value,
            DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName);
        DataBoxTools.RemoveCharChipsTable(runSave);
        
        var chips = runSave.GetData<StringListType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName,DataTable_KEYS.Character._Chips );
        for (int i = 0; i < chips.Value.Count; i++)
        {
            // After the old chip table is cleared, each chip ID is replaced by the value
            // AddChipFromInitial returns.
            chips.Value[i] = DataBoxTools.AddChipFromInitial(initial,runSave, chips.Value[i]);
        }

        DataBoxTools.RemoveBallsTable(runSave);
        DataBoxTools.RemoveBallChipsTable(runSave);
        for (int i = 0; i < ballInstances.Length; i++)
        {
            Destroy(ballInstances[i].gameObject);
        
        }
        var balls = runSave.GetData<StringListType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName, DataTable_KEYS.Character._Balls);
        for (int i = 0; i < balls.Value.Count; i++)
        {
            // Ball entries are rebuilt the same way as the chips.
            balls.Value[i] = DataBoxTools.AddBallFromInitial(initial,runSave, balls.Value[i]);
        }
        
        // The rebuilt entries are written to disk before the new player is spawned.
        runSave.SaveDatabase();
        SpawnPlayer();
    }
    public void ActivatePlayerAndSetBalls(bool isSpawn)
    {
        // isSpawn true uses the spawn point, and false uses the swap point.
        Transform newTransform = isSpawn ? playerSpawnPoint: playerSwapPoint;
        playerInstance.SetActive(true);
        playerInstance.transform.DOJump(newTransform.position,3,1,1).SetEase(Ease.Flash);
        // The jump tween has a height of 3, one jump and a duration of 1 second; the position is
        // also assigned directly in this frame.
        playerInstance.transform.position = newTransform.position;
        for (int i = 0; i < ballInstances.Length; i++)
        {
            ballInstances[i].transform.position = ballsSpawnPoint.position;
            // Each ball gets a random push with x between -100 and 100 and y between 200 and 500.
            ballInstances[i].GetComponent<Rigidbody2D>().AddForce(new Vector2(UnityEngine.Random.Range(-100f, 100f), UnityEngine.Random.Range(200f, 500f)));
        }
        
    }

    public void SendTrain(GameObject interactable)
    {
        // Once the train has been sent, later calls do nothing, even with a different
        // interactable.
        if (isTrainTriggered)
        {
            return;
        }
        interactable.SetActive(false);
        train.ExitTrainArrive(trainArrivePoint.position,GoToBetween,CleanUpStage);
        isTrainTriggered = true;
    }
    public void CleanUpStage()
    {
        Destroy(playerInstance);
        for (int i = 0; i < ballInstances.Length; i++)
        {
            
            Destroy(ballInstances[i].gameObject);
            // Slots are set to null after each destroy, so no destroyed ball stays referenced in
            // the array.
            ballInstances[i] = null;
            
        }
    }
    
    public void BackToMainMenu()
    {
        ResumeGame();
        HandleAchievementsLoadScene("MainScreen");
       
    }

    public void GoToBetween()
    {
        // Listeners are told about leaving before the scene load starts.
        LeaveStageCallback?.Invoke();
        HandleAchievementsLoadScene("BetweenStages");
    }

    public void TeleportPlayer(Transform teleportPoint)
    {
        playerInstance.transform.position = teleportPoint.position;
    }

    public void SetBallActivations(bool isActive)
    {
        for (int i = 0; i < ballInstances.Length; i++)
        {
            ballInstances[i].gameObject.SetActive(isActive);
        }
    }
}
