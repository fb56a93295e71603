/*
 * Spawns enemies at the spawner's own position, rotation and scale, one after another once each
 * spawn animation finishes, until enemiesToSpawn reaches zero.
 */
using System.Collections;
using UnityEngine;

public class SporeFlowerSpawner : EnemySpawner
{
    protected override IEnumerator SpawnRoutine(Transform spawnContainer)
    {
        yield return StartCoroutine(SpawnAnimation());

        GameObject instance = Instantiate(enemyPrefab, transform.position, transform.rotation, spawnContainer);
        // The copied local scale lets a flipped or resized spawner produce a matching enemy.
        instance.transform.localScale = transform.localScale;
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
