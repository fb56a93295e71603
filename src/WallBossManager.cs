using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Wall boss: stacks its wall layers in the top rows (bottom, mid, top) behind their doors and runs
/// their attack loops. When a layer dies, the others enter their next phase and the layers above it
/// move down one row. The boss dies with its last layer.
/// </summary>
public class WallBossManager : MonoBehaviour
{
    public enum WALL_LAYERS
    {
        BOTTOM,
        MID,
        TOP
    }

    public event Action OnDeath;

    [SerializeField] private WallLayer[] layers;
    [SerializeField] private Transform[] layerHolders;
    [SerializeField] private WallLayerDoor[] doors;
    [SerializeField] private FMODWallBossSoundController soundController;
    [SerializeField] private BossRewardSpawn rewardSpawn;
    [SerializeField] private float restartLoopDelay = 1f;

    private int cancelledLoops;

    // Canon and fan layers log an error in the bottom row, so the layers fill the top rows and the
    // survivors move down only as far as the lowest of them.
    private int FirstRow => layerHolders.Length - layers.Length;

    private void Start()
    {
        for (int i = 0; i < layers.Length; i++)
        {
            layers[i].wallBossManager = this;
            layers[i].id = i;
            layers[i].BindLayer((WALL_LAYERS)(i + FirstRow), layerHolders[i + FirstRow], doors[i + FirstRow]);
            layers[i].layerDied += HandleLayerDied;
            layers[i].loopCancled += HandleLoopCancelled;
            layers[i].InitStartLoop();
        }
        soundController.PlayStartSound();
        soundController.PlayWallLoopSound();
    }

    private void HandleLayerDied(WallLayer killedLayer)
    {
        WallLayer[] alive = layers.Where(l => !l.isDead).ToArray();
        if (alive.Length == 0)
        {
            Die();
            return;
        }

        // The surviving layers stop, move down to fill the rows from the first row up, then start
        // again.
        cancelledLoops = 0;
        soundController.PlayGearSound();
        foreach (WallLayer layer in alive)
        {
            layer.NextPhase(killedLayer);
            StartCoroutine(layer.CancleLoop());
        }
    }

    private void HandleLoopCancelled(WallLayer layer)
    {
        if (layer.isDead)
        {
            return;
        }
        WallLayer[] alive = layers.Where(l => !l.isDead).ToArray();
        cancelledLoops++;
        if (cancelledLoops < alive.Length)
        {
            return;
        }
        for (int i = 0; i < alive.Length; i++)
        {
            alive[i].SwitchLayer((WALL_LAYERS)(i + FirstRow), layerHolders[i + FirstRow], doors[i + FirstRow]);
            alive[i].StartLoop(restartLoopDelay * (i + 1));
        }
        soundController.StopGearSound();
    }

    private void Die()
    {
        soundController.StopWallLoopSound();
        soundController.StopGearSound();
        OnDeath?.Invoke();
        rewardSpawn.SpawnBossReward();
        ((StageController)AbstractStageController.Instance).RunFinish();
    }
}
