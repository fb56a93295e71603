/*
 * A finish condition with the ID "Countdown". When Spawn is called, it reports the condition to
 * the stage controller, fires the inspector event, and disables the aiming target's health when
 * that script is on the same object.
 */
using UnityEngine;
using UnityEngine.Events;

public class TrainSpawn : FinishCondition
{
    [SerializeField] UnityEvent TrainSpawnEvent;

    protected override void Init()
    {
        conditionID = "Countdown";
    }

    public void Spawn()
    {
        // The stage controller is told the condition finished before the spawn event listeners
        // run.
        AbstractStageController.Instance.StageConditionFinished(conditionID, this);
        TrainSpawnEvent?.Invoke();

        // This only applies when an AimingLevelManagerScript sits on the same GameObject.
        if (TryGetComponent(out AimingLevelManagerScript script))
        {
            script.targetHealth.Disabled();
        }
    }

    public override void StopCondition()
    {
    }
}
