/*
 * Ends a speed-run stage. It gives a reward unless TimeUp was called first, moves the train to a
 * new position and stops the countdown ticks. It then clears the stage and sends the train off
 * with the stage controller's leave and clean-up callbacks.
 */
using UnityEngine;
using UnityEngine.Events;

public class SpeedRunManager : MonoBehaviour
{
    [SerializeField] UnityEvent finishedTask;
    [SerializeField] TimeUpClearStage timeUpClearStage;
    [SerializeField] Train train;
    [SerializeField] Transform trainNewPos;
    [SerializeField] Transform dropPos;

    private bool timeUp;

    private void Start()
    {
        // Replaces the serialized train with the stage controller's train.
        train = ((StageController)AbstractStageController.Instance).train;   
    }
    public void FinishedTask()
    {
        if (!timeUp)
        {
            GiveReward();
        }

        train.transform.position = trainNewPos.position;
        // The train enters and exits 20 units either side of the new position, e.g. x = 100 gives
        // 80 and 120.
        train.enterPositionX = trainNewPos.position.x - 20;
        train.exitPositionX = trainNewPos.position.x + 20;
        finishedTask?.Invoke();
        // Only the repeating Countdown is cancelled; a pending TimeUp invoke on the timer is left
        // scheduled.
        timeUpClearStage.CancelInvoke("Countdown");
        AbstractStageController.Instance?.StageClear();
        train.ExitTrainArrive(trainNewPos.position,
            ((StageController)AbstractStageController.Instance).LeaveStage,
            ((StageController)AbstractStageController.Instance).CleanUpStage);
    }

    private void GiveReward()
    {
        // One coin drop with an argument of 5, one health drop and two item drops, all at dropPos.
        DropManager.Instance.CoinDrop(dropPos.position, 5);
        DropManager.Instance.HealthDrop(dropPos.position);
        DropManager.Instance.ItemDrop(dropPos.position);
        DropManager.Instance.ItemDrop(dropPos.position);
    }

    public void TimeUp() 
    {
        timeUp = true;
    }
}
