/*
 * Spawns exploders into randomly chosen holes and tracks which hole each exploder currently holds,
 * so no two exploders share one. Each exploder gets a reference back to this spawner through Init.
 * It can then ask for a new free hole with GetRandomHoleTransform, which reserves it. It can also
 * release its hole with DeleteTransformForKey.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SmallExploderSpawner : EnemySpawner
{
    [Header("Exploder Holes")]
    [SerializeField] private Transform[] spawnHoles;

    /// <summary>
    /// Maps each spawned exploder to its reserved hole, or null while it holds none; only non-null
    /// values block a hole.
    /// </summary>
    private Dictionary<SmallExploder, Transform> enemyPositions = new Dictionary<SmallExploder, Transform>();

    protected override IEnumerator SpawnRoutine(Transform spawnContainer)
    {
        yield return StartCoroutine(SpawnAnimation());

        List<Transform> freeHoles = new List<Transform>();

        foreach (var sHole in spawnHoles)
        {
            if (!enemyPositions.ContainsValue(sHole)) freeHoles.Add(sHole);
        }
        // The int overload of Random.Range excludes the maximum, so three free holes give an index
        // of 0, 1 or 2. At least one hole must be free.
        int index = Random.Range(0, freeHoles.Count);

        GameObject instance = Instantiate(enemyPrefab, freeHoles[index].position, transform.rotation, spawnContainer);

        instance.GetComponent<MonsterHealth>().OnDeath += HandleEnemyDeath;
        SmallExploder exploderComponent = instance.GetComponent<SmallExploder>();
        exploderComponent.Init(this);
        // The spawn hole is not reserved here; the new exploder starts with no hole until it calls
        // GetRandomHoleTransform.
        enemyPositions.Add(exploderComponent, null);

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

    public Transform GetRandomHoleTransform(SmallExploder exploder)
    {
        var newList = new List<Transform>();

        foreach (var hole in spawnHoles)
        {
            bool holeIsFree = !enemyPositions.ContainsValue(hole);
            if (holeIsFree)
            {
                newList.Add(hole);
            }
        }

        var randomInt = UnityEngine.Random.Range(0, newList.Count);
        // Overwrites any earlier reservation, so an exploder never holds more than one hole.
        enemyPositions[exploder] = newList[randomInt];
        return newList[randomInt];
    }

    public void DeleteTransformForKey(SmallExploder key)
    {
        if (enemyPositions.ContainsKey(key))
        {
            enemyPositions[key] = null;
        }
    }

}
