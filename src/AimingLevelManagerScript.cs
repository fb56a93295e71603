/*
 * Runs an aiming stage. It moves a target to spawn points drawn without repeats and counts hits
 * reported through AddToTargetCount. When that count reaches targetsToKill, it fires the success
 * event and callback, stops the time-up countdown, clears the stage and drops rewards. TimeUp is
 * the other exit, and gives a reward without item drops.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class AimingLevelManagerScript : MonoBehaviour
{
    [SerializeField] private int targetsToKill;
    [SerializeField] private int currentTargetCount;
    
    [SerializeField] private UnityEvent finishedTask;
    public TargetHealth targetHealth;

    [SerializeField] private TimeUpClearStage timeUpClearStage;

    [SerializeField] private Transform[] randomPositions;
    private List<Transform> randomPosList;
    
    private Transform lastSpawnTransform;
    
    public Action OnSuccess;

    private void Start()
    {
        // The inspector array is copied into a working pool before the first draw, and stage
        // progress is seeded with the goal count.
        randomPosList = new List<Transform>(randomPositions);
        targetHealth.MovePos(GetRandPos());
        StageProgress.Instance.Init(targetsToKill);
    }

    private void RemovePosFromList(int i)
    {
        randomPosList.RemoveAt(i);
    }
    /// <summary>
    /// Draws without replacement; once the pool is empty it refills from every position except the
    /// last one used. For example, with A, B, C drawn as B, A, C, the next pool is A, B, so C never
    /// appears twice in a row.
    /// </summary>
    public Transform GetRandPos()
    {
        if (randomPosList.Count == 0)
        {
            randomPosList = new List<Transform>(randomPositions);
            randomPosList.Remove(lastSpawnTransform);
        }

        int num = UnityEngine.Random.Range(0, randomPosList.Count);
        lastSpawnTransform = randomPosList[num];
        RemovePosFromList(num);
        
        return lastSpawnTransform;
    }

    public void FinishedTask()
    {
        finishedTask?.Invoke();
        OnSuccess?.Invoke();
        timeUpClearStage.CancelInvoke("Countdown");
        AbstractStageController.Instance?.StageClear();
        (AbstractStageController.Instance as StageController)?.SendTrain(false);
        GiveReward(true);
    }

    public void TimeUp()
    {
        GiveReward(false);
    }

    /// <summary>
    /// Coins scale with currentTargetCount and a health drop always happens; two item drops are
    /// added only for a finished task.
    /// </summary>
    private void GiveReward(bool finished)
    {
        DropManager.Instance.CoinDrop(transform.position, currentTargetCount);
        DropManager.Instance.HealthDrop(transform.position);
        
        if (finished)
        {
            DropManager.Instance.ItemDrop(transform.position);
            DropManager.Instance.ItemDrop(transform.position);
        }
        
        
    }
    
    public void AddToTargetCount(int add)
    {
        currentTargetCount += add;
        // Calls FinishedTask whenever the running count is at or above the goal after an addition.
        if (currentTargetCount >= targetsToKill)
        {
            FinishedTask();
        }
    }

    public void UpdateKilledAmount()
    {
        StageProgress.Instance.IncreaseCurrentlyKilled(1);
    }

    public bool IsFinished()
    {
        return currentTargetCount >= targetsToKill;
    }
}
