/*
 * Spawns each enemy at a randomly chosen point from spawnPos instead of the spawner's own
 * position, and initialises the enemy's RopeEnemyRope with that point. MonsterHealth and the rope
 * are looked up in the instance's children.
 */
using System.Collections;
using UnityEngine;

public class EyeSpawner : EnemySpawner
{
    [SerializeField]
    private Transform[] spawnPos;

    protected override IEnumerator SpawnRoutine(Transform spawnContainer)
    {
        yield return StartCoroutine(SpawnAnimation());


        // The integer Range excludes its upper bound, so with three positions the index is 0, 1 or
        // 2.
        int randomInt = Random.Range(0, spawnPos.Length);
        Debug.Log(randomInt);

        var instantiated = Instantiate(enemyPrefab, spawnPos[randomInt].position, transform.rotation, spawnContainer);
        instantiated.GetComponentInChildren<MonsterHealth>().OnDeath += HandleEnemyDeath;
        instantiated.GetComponentInChildren<RopeEnemyRope>().Init(spawnPos[randomInt]);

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
