/*
 * A stage finish condition met once a set number of targets are reported killed. It then fires its
 * completion event and tells the stage controller the condition is finished and the stage is
 * cleared.
 */
using UnityEngine;
using UnityEngine.Events;

public class TargetKillCondition : FinishCondition
{
    [SerializeField]
    private int targetsToKill;
    [SerializeField]
    UnityEvent EnteredRoom;
    [SerializeField]
    UnityEvent ConditionCompleted;

    bool isCleared;
    public void Killed()
    {
        targetsToKill--;
        // The count keeps falling after clearing, so every later Killed call runs StopCondition
        // again.
        if (targetsToKill <= 0)
        {
            StopCondition();
        }
    }
    public override void StopCondition()
    {
        isCleared = true;
        ConditionCompleted?.Invoke();
        // Without a stage controller only the local event fires.
        if (AbstractStageController.Instance != null)
        {
            AbstractStageController.Instance.StageConditionFinished(conditionID,this);
            AbstractStageController.Instance.StageClear();
        }

    }

    protected override void Init()
    {
        conditionID = "TargetKills";
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Entering the trigger only signals the player's arrival while the condition is still
        // uncleared.
        if(!isCleared && collision.gameObject.CompareTag("Player"))
        {
            EnteredRoom?.Invoke();
        }
    }
}
