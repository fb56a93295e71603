/*
 * Spawns enemy prefabs one at a time after a delay, queuing extra requests so that only one spawn
 * coroutine chain runs per spawner. SpawnEnemy adds to the pending count and starts SpawnRoutine
 * only when idle. Each pass waits for SpawnAnimation, instantiates, moves one enemy from pending
 * to current, and restarts itself while requests remain. Deaths of spawned enemies lower the
 * current count and raise OnEnemyDeath.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnemySpawner : MonoBehaviour
{
    [Header("Spawn")]
    [SerializeField]
    protected GameObject enemyPrefab;
    [SerializeField]
    private int maxEnemiesAtOnce = 2;
    [SerializeField]
    protected float spawnTime = 4.50f;

    protected bool isSpawning = false;

    protected int enemiesToSpawn = 0;

    [SerializeField]
    protected int currentEnemies = 0;


    public int MaxEnemiesAtOnce
    {
        get { return maxEnemiesAtOnce; }
    }

    public int CurrentEnemies
    {
        get { return currentEnemies; }
    }

    public int EnemiesToSpawn
    {
        get { return enemiesToSpawn; }
    }

    public Action<EnemySpawner> OnEnemyDeath;

    // Methods

    public void SpawnEnemy(Transform spawnContainer)
    {
        enemiesToSpawn++;
        Debug.Log("Increase enemies to spawn " + enemiesToSpawn);
        // A request made while spawning is picked up by the running chain through enemiesToSpawn.
        if (!isSpawning)
        {
            isSpawning = true;
            StartCoroutine(SpawnRoutine(spawnContainer));
        }
    }

    protected virtual IEnumerator SpawnRoutine(Transform spawnContainer)
    {
        yield return StartCoroutine(SpawnAnimation());

        // The prefab root must carry MonsterHealth; its death is wired to HandleEnemyDeath.
        Instantiate(enemyPrefab, transform.position, transform.rotation, spawnContainer).GetComponent<MonsterHealth>().OnDeath += HandleEnemyDeath;

        enemiesToSpawn--;
        currentEnemies++;

        Debug.Log($"enemiesToSpawn: {enemiesToSpawn}");
        // Each pass spawns one enemy, so two queued requests take two full spawnTime waits.
        if (enemiesToSpawn > 0)
        {
            StartCoroutine(SpawnRoutine(spawnContainer));
        }
        else
        {
            isSpawning = false;
        }
    }

    protected virtual IEnumerator SpawnAnimation()
    {
        yield return new WaitForSeconds(spawnTime);
    }

    protected virtual void HandleEnemyDeath()
    {
        currentEnemies--;
        OnEnemyDeath?.Invoke(this);
    }
}
