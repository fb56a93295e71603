/*
 * Spawns slime-style enemies at a fixed point, rotated like a reference transform, using the
 * Animator-driven SpawnAnimation inherited from SlimeSpawner.
 */
using System.Collections;
using UnityEngine;

public class SlimeCrawlerSpawner : SlimeSpawner
{
    [Header("Crawler")]
    [SerializeField] private Transform rotationReference;
    [SerializeField] private Transform spawnpoint;

    protected override IEnumerator SpawnRoutine(Transform spawnContainer)
    {
        // The routine restarts itself for each enemy, so startDelay is waited before every spawn
        // and not just the first.
        yield return new WaitForSeconds(startDelay);
        yield return StartCoroutine(SpawnAnimation());

        GameObject instance = Instantiate(enemyPrefab, spawnpoint.position, rotationReference.rotation, spawnContainer);
        instance.GetComponent<MonsterHealth>().OnDeath += HandleEnemyDeath;

        enemiesToSpawn--;
        currentEnemies++;

        if (enemiesToSpawn > 0)
        {
            // Each follow-up spawn runs as a new coroutine rather than as a nested yield.
            StartCoroutine(SpawnRoutine(spawnContainer));
        }
        else
        {
            isSpawning = false;
        }
    }
}
