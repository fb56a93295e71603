using System;
using System.Collections.Generic;
using Databox;
using UnityEngine;
using UnityEngine.SceneManagement;
/// <summary>
/// Base stage controller: spawns the player, chips and balls from runSave and tracks the finish
/// conditions whose completion clears the stage.
/// </summary>
public abstract class AbstractStageController : MonoBehaviour
{
///<summary> Has to be filled in by the Gameplay Designer </summary>
    [SerializeField] protected DataboxObject runSave; //containing the reference

///<summary> will be provided by the system </summary>
    [SerializeField] protected DataboxObject initial; //Will have the saves ready to go while testing
///<summary> Has to be created by the Stage Designer when none are present </summary>
    [SerializeField] protected DataboxObject defaultTable; //when no balls are present, test will contain default entries

    public GameObject playerInstance;
    protected Ball[] ballInstances;

    //Not to be set in inspector
    [SerializeField] protected bool gamePaused;

    //Callbacks
    public Action PlayerSpawnedCallback;

    //Is Called when the Level should shutdown -> Player pressed Back(Go back to last CheckPoints) / Gave Up(Go back to last Shop?)
    public Action LeaveStageCallback; //Needs to be registered internally!

    //set own Instance
    public static AbstractStageController Instance;

    /// <summary>
    /// Static, so subscribers persist across scene loads and must unsubscribe themselves.
    /// </summary>
    public static Action OnStageCleared;

    /// <summary>
    /// Condition ID maps to every condition registered under that ID; the stage clears when any one
    /// ID's list is emptied.
    /// </summary>
    protected Dictionary<string, List<FinishCondition>> _stageFinishConditions = new Dictionary<string, List<FinishCondition>>();

    [HideInInspector] public DifficultyStats difficultyStats;
    public enum DIFFICULTY
    {
        Easy,
        Normal,
        Hard
    }

    [SerializeField] public DIFFICULTY Difficulty;
    [field: SerializeField] public int EnemyLevel { get; protected set; } //Set the own Enemylevel OnAwake;
    //Is called by System, when the Stage should be ended and cannot be Pressed by gameplayDesign
    //e. g. Reach Portal finish

    //World Management
    #region WorldStuff
    public void PauseGame()
    {
        // timeScale 0 halts WaitForSeconds coroutines and scaled deltaTime, but not input or
        // unscaled time.
        Cursor.visible= true;
        gamePaused = true;
        Time.timeScale = 0f;
    }

    public void ResumeGame()
    {
        Cursor.visible = false;
        gamePaused = false;
        Time.timeScale = 1f;
    }
    #endregion
    public Ball[] GetBallInstances()
    {
        // Null until SpawnBalls has run.
        return ballInstances;
    }
    protected void SetDifficultyStats()
    {
        difficultyStats = new DifficultyStats(runSave);
    }
    protected void SpawnPlayer()
    {
        // instantiate character
        ResourceType characterResource = runSave.GetData<ResourceType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName, DataTable_KEYS.Character._Prefab);

        // The player is kept inactive until chips and balls are set up, so its startup code does
        // not see a half-configured state.
        playerInstance = Instantiate(characterResource.Load() as GameObject, Vector3.zero, Quaternion.identity);
        PlayerBehaviour playerBehaviour = playerInstance.GetComponent<PlayerBehaviour>();

        PlayerStats playerStats = new PlayerStats(runSave);
        playerBehaviour.SetPlayerStats(playerStats);

        playerInstance.SetActive(false);

        // instantiate chips and set values                
        List<string> chips = runSave.GetData<StringListType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName, DataTable_KEYS.Character._Chips).Value;
        CharChip chipInstance = null;
        foreach (string chipName in chips)
        {
            ResourceType currentChipResource = runSave.GetEntryFromTable(DataTable_KEYS.Chips.TableName, chipName).data[DataTable_KEYS.Chips.Chip._Prefab][typeof(ResourceType)] as ResourceType;
            GameObject newChip = currentChipResource.Load() as GameObject;

            // A chip whose prefab fails to load is skipped without a message.
            if (newChip != null)
            {
                chipInstance = Instantiate(newChip, Vector3.zero, Quaternion.identity).GetComponent<CharChip>();

                List<string> statNames = runSave.GetData<StringListType>(DataTable_KEYS.Chips.TableName, chipName, DataTable_KEYS.Chips.Chip._StatNames).Value;
                List<int> statValues = runSave.GetData<IntListType>(DataTable_KEYS.Chips.TableName, chipName, DataTable_KEYS.Chips.Chip._StatUpgradeValue).Value;

                playerBehaviour.AddChip(chipInstance, statNames, statValues);
            }
        }

        // Balls need the player instance to read its crit chance, so they have to be spawned after
        // it.
        SpawnBalls();
    }
    protected void SpawnBalls()
    {
        List<string> balls = runSave.GetData<StringListType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Character.EntryName, DataTable_KEYS.Character._Balls).Value;
        ballInstances = new Ball[balls.Count];

        // The player's crit chance is read once and copied to every ball; later changes to the
        // player do not reach balls already spawned.
        int playerCrit = playerInstance.GetComponent<PlayerBehaviour>().Stats.CritChance.Value;

        int index = 0;
        foreach (string ballName in balls)
        {
            DataboxObject.DatabaseEntry entryBall = runSave.GetEntryFromTable(DataTable_KEYS.Balls.TableName, ballName);

            ResourceType ballResource = entryBall.data[DataTable_KEYS.Balls.Ball._Prefab][typeof(ResourceType)] as ResourceType;
            GameObject ballObject = ballResource.Load() as GameObject;

            // instantiate the gameobject
            ballInstances[index] = Instantiate(ballObject, Vector3.zero, Quaternion.identity).GetComponent<Ball>();

            // set the active state before everything else so that the ball start coroutines are not already started
            ballInstances[index].gameObject.SetActive(false);

            // set ball stats according to savefile + incrase damage score of player by base damage // Might also need to do this with other stats
            ballInstances[index].Stats = new BallStats(runSave, ballName);
            // Crit is assigned while the ball is still inactive, before its startup logic runs.
            ballInstances[index].CritChance = playerCrit;

            List<string> chipList = (entryBall.data[DataTable_KEYS.Balls.Ball._BallChip][typeof(StringListType)] as StringListType).Value;
            for (int i = 0; i < chipList.Count; i++)
            {
                GameObject chipObject = runSave.GetData<ResourceType>(DataTable_KEYS.BallChips.TableName, chipList[i], DataTable_KEYS.BallChips.BallChip._Prefab).Load() as GameObject;

                List<string> statNames = runSave.GetData<StringListType>(DataTable_KEYS.BallChips.TableName, chipList[i], DataTable_KEYS.BallChips.BallChip._StatNames).Value;
                List<int> statValues = runSave.GetData<IntListType>(DataTable_KEYS.BallChips.TableName, chipList[i], DataTable_KEYS.BallChips.BallChip._StatUpgradeValue).Value;

                ballInstances[index].AddChip(chipObject, statNames, statValues);
            }

            index++;
        }
    }
    public abstract void StageClear();

    #region Register Finish Condition

    /// <summary>
    /// Register a Condition on the Controller so that condition can call back, that it is finished!
    /// </summary>  
    /// <param name="conditionID">ConditionID from the condition</param>
    public void RegisterStageCondition(string conditionID, FinishCondition condition)
    {
        //Chekc for contained key
        if (!_stageFinishConditions.ContainsKey(conditionID))
        {
            //Create a new list, if not there
            List<FinishCondition> _ = new List<FinishCondition> { condition };
            // A fresh list is created for the first condition under an ID; later ones are added to
            // it.
            _stageFinishConditions.Add(conditionID, _);
        }
        else
        {
            _stageFinishConditions[conditionID].Add(condition);
        }
    }

    /// <summary>
    /// called by the Finish Conditions, when they are finished
    /// </summary>
    /// <param name="conditionID">conditionID the FinishCondition has</param>
    public void StageConditionFinished(string conditionID, FinishCondition condition)
    {
        //Remove current condition from Dictionary
        if (!_stageFinishConditions.ContainsKey(conditionID))
        {
            Debug.LogError("Finish Condition " + conditionID + " not Registered");
            return;
        }
        // Removing a condition not in the list changes nothing, but the count check below still
        // runs, so StageClear can fire again for an ID that is already empty.
        _stageFinishConditions[conditionID].Remove(condition);

        //Handle, if all Conditions of this type are fullfilled
        if (_stageFinishConditions[conditionID].Count == 0)
        {
            // Only the emptied ID matters; other IDs may still have pending conditions.
            StageClear();
        }
    }

    protected void StopAllFinishConditions()
    {
        // StopCondition must not register or remove conditions, or this enumeration throws.
        foreach (KeyValuePair<string, List<FinishCondition>> stageFinishCondition in _stageFinishConditions)
        {
            foreach (FinishCondition finishCondition in stageFinishCondition.Value)
            {
                finishCondition.StopCondition();
            }
        }
    }
    #endregion
    protected void HandleAchievementsLoadScene(string sceneName)
    {
        if(AchievementSystem.Instance != null)
        {
            // The handler is added on every call and never removed, so repeated calls stack
            // several scene loads on that event.
            AchievementSystem.Instance.AchievementsDisplayed += () =>
            {
                SceneManager.LoadScene(sceneName);
            };
            AchievementSystem.Instance.InvokeShowAchievements();
        }
        else
        {
            SceneManager.LoadScene(sceneName);
        }
    }
}
