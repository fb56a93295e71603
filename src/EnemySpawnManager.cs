/*
 * Keeps a level's kill quota and asks every EnemySpawner in the scene for enemies until that quota
 * is met, then reports the stage condition finished. Start removes any other manager, sets
 * StageProgress to the limit, subscribes to each spawner's death event and requests up to that
 * spawner's MaxEnemiesAtOnce. Each death updates the counts and progress, then calls RespawnEnemy,
 * which either finishes the condition or requests one replacement. Adds reported through
 * HandleSpawnedEnemyAdd raise the number of kills needed.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemySpawnManager : FinishCondition
{
    [Header("Level Settings")]
    [SerializeField]
    private int enemyLimit = 5;

    [SerializeField]
    private int spawnedEnemies = 0;
    [SerializeField]
    private int killedEnemies = 0;
    [SerializeField]
    private int spawnedAdds = 0;

    [Header("References")]
    [SerializeField]
    private Transform spawnContainer;

    /// <summary>
    /// Per-spawner count of enemies requested and not yet killed; it rises as soon as a spawn is
    /// requested, so it includes enemies still pending in the spawner.
    /// </summary>
    private Dictionary<EnemySpawner, int> livingEnemies;

    private bool isFinished = false;

    protected override void Start()
    {
        base.Start();

        DestroyOtherEnemySpawnManagers();
        StageProgress.Instance.Init(enemyLimit);

        EnemySpawner[] spawners = FindObjectsOfType<EnemySpawner>();
        livingEnemies = new();

        foreach (EnemySpawner spawner in spawners)
        {
            livingEnemies.Add(spawner, 0);
            spawner.OnEnemyDeath += HandleEnemyDeath;
            for(int i = 0; i < spawner.MaxEnemiesAtOnce; i++)
            {
                RespawnEnemy(spawner);
            }
        }
    }

    private void RespawnEnemy(EnemySpawner spawner)
    {
        Debug.Log(" killedEnemies: " + killedEnemies + " enemiesToKill: " + (enemyLimit + spawnedAdds));
        // The target grows with adds: with enemyLimit 5 and spawnedAdds 2 the condition finishes
        // at the seventh kill. isFinished stops a second report. With enemyLimit 0 and no adds,
        // the first call from Start finishes at once.
        if (killedEnemies >= enemyLimit + spawnedAdds && !isFinished)
        {
            isFinished = true;
            AbstractStageController.Instance.StageConditionFinished(conditionID, this);
            return;
        }

        // Requests a spawn only if fewer than enemyLimit have been requested, the spawner is under
        // its cap, and pending plus alive plus killed stays below the target. Example: limit 5, no
        // adds, 3 killed, 1 alive, 0 pending gives 4 < 5, so one more is requested.
        if(!isFinished && spawnedEnemies < enemyLimit && livingEnemies[spawner] < spawner.MaxEnemiesAtOnce && ((spawner.EnemiesToSpawn + spawner.CurrentEnemies + killedEnemies)) < (enemyLimit + spawnedAdds))
        {
            spawner.SpawnEnemy(spawnContainer);
            HandleSpawnedEnemy(spawner);
        }
    }

    private void HandleSpawnedEnemy(EnemySpawner spawner)
    {
        livingEnemies[spawner]++;
        spawnedEnemies++;
    }

    /// <summary>
    /// The spawner must already be a key from Start. Adds count as living and raise both the kill
    /// target and the progress total.
    /// </summary>
    public void HandleSpawnedEnemyAdd(EnemySpawner spawner, int amount)
    {
        livingEnemies[spawner] += amount;
        spawnedAdds += amount;
        StageProgress.Instance.IncreaseTotalEnemyLimit(amount);
    }

    /// <summary>
    /// Subscribed to each spawner's OnEnemyDeath in Start.
    /// </summary>
    public void HandleEnemyDeath(EnemySpawner spawner)
    {
        livingEnemies[spawner]--;
        killedEnemies++;
        
        StageProgress.Instance.IncreaseCurrentlyKilled(1);

        RespawnEnemy(spawner);
    }

    protected override void Init()
    {
        // The ID passed to the stage controller when the condition finishes.
        conditionID = "EnemySpawner";
    }

    public override void StopCondition() { }

    /// <summary>
    /// Destroys all other enemy spawn managers in the scene to enforce playing with never more than 1 of them
    /// </summary>
    private void DestroyOtherEnemySpawnManagers()
    {
        EnemySpawnManager[] managers = FindObjectsOfType<EnemySpawnManager>();
        if(managers.Length > 1)
        {
            Debug.LogError("There are too many EnemySpawnManagers in the Scene!");
        }

        foreach(EnemySpawnManager manager in managers)
        {
            if(manager != this)
            {
                Destroy(manager.gameObject);
            }
        }
    }
}
