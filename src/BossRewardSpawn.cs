/*
 * Drops one health pickup and three gum coins at this object's position, and sends the stage's
 * train to a set exit spot, passing it callbacks that leave the boss stage and clean up the stage.
 */
using DG.Tweening;
using UnityEngine;

public class BossRewardSpawn : MonoBehaviour
{
    [SerializeField]
    private Transform trainPos;
    public void SpawnBossReward()
    {
        DropManager.Instance.HealthDrop(transform.position);
        DropManager.Instance.GumCoinDrop(transform.position, 3);
    }
    public void SpawnTrain()
    {
        // Requires the active controller to be a StageController, because the as cast yields null
        // otherwise.
        StageController stageController = AbstractStageController.Instance as StageController;
        Train train = stageController.train;
        train.exitPositionX = 60f;
        train.ExitTrainArrive(trainPos.position, 
            new TweenCallback(stageController.LeaveBossStage), stageController.CleanUpStage);
    }
}
