/*
 * Spawns enemies one at a time at a fixed spawn point, each after the inherited spawn animation,
 * restarting the routine until enemiesToSpawn reaches zero.
 */
using System.Collections;
using UnityEngine;

public class ScienceSpawner : EnemySpawner
{
    [Header("Science")]
    [SerializeField] private Transform spawnPoint;


    protected override IEnumerator SpawnRoutine(Transform spawnContainer)
    {
        yield return StartCoroutine(SpawnAnimation());

        GameObject instance = Instantiate(enemyPrefab, spawnPoint.position, transform.rotation, spawnContainer);
        // Each enemy's death is routed to HandleEnemyDeath.
        instance.GetComponent<MonsterHealth>().OnDeath += HandleEnemyDeath;

        enemiesToSpawn--;
        currentEnemies++;

        if (enemiesToSpawn > 0)
        {
            StartCoroutine(SpawnRoutine(spawnContainer));
        }
        else
        {
            isSpawning = false;
        }
    }
}
