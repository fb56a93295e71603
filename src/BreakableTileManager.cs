/*
 * Tracks a group of breakable tiles held as children and pays out when the group is cleared or
 * time runs out. The tile count is the child count minus one, and one remaining child counts as
 * cleared. Finishing stops the countdown and gives the full reward. A time-up disables the
 * remaining tiles and gives the smaller reward. Both paths clear the stage and call
 * SendTrain(false).
 */
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

public class BreakableTileManager : MonoBehaviour
{
    DropManager dropManager;
    StageController stageController;

    [SerializeField] private TimeUpClearStage timeUpClearStage;
    [SerializeField] UnityEvent finishedTask;
    [SerializeField] Transform RewardPos;

    Coroutine checkFinished;
    bool finished;

    int initTileCount;

    private void Awake()
    {
        // One child is left out of the count, which matches CheckFinished treating a single
        // remaining child as cleared.
        initTileCount = transform.childCount - 1;
    }

    void Start()
    {
        dropManager = DropManager.Instance;
        stageController = (StageController)AbstractStageController.Instance;

        StageProgress.Instance.Init(initTileCount);
    }

    private void Update()
    {
        CheckFinished();
    }

    public void FinishedTask()
    {
        finishedTask?.Invoke();

        // Cancels the countdown that was invoked by name on the time-up component, so it cannot
        // fire after the task is done.
        timeUpClearStage.CancelInvoke("Countdown");

        GiveReward(true);
    }

    public void TimeUp()
    {
        Debug.Log("time");
        BreakableTile[] breakableTiles = GetComponentsInChildren<BreakableTile>();

        foreach (var tile in breakableTiles)
        {
            tile.isDisabled = true;
        }
        // Passing false skips the two item drops but still pays coins for the tiles broken so far.
        GiveReward(false);
    }

    void GiveReward(bool finished)
    {
        if (finished)
        {
            dropManager.ItemDrop(RewardPos.position);
            dropManager.ItemDrop(RewardPos.position);
        }

        // Coins are half the broken tiles, using integer division; for example, 20 tiles at the
        // start and 8 children now gives (20-7)/2 = 6.
        dropManager.CoinDrop(RewardPos.position, (initTileCount-(transform.childCount - 1))/2);
        dropManager.HealthDrop(RewardPos.position);
        stageController?.StageClear();
        stageController?.SendTrain(false);
    }


    /// <summary>
    /// Finishes the task once, when only one child is left; Update polls it and a breaking tile
    /// calls it.
    /// </summary>
    public void CheckFinished()
    {
        if (transform.childCount == 1 && !finished)
        {
            FinishedTask();
            finished = true;
        }
    }

}
