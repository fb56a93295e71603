/*
 * Adds effects and an entry sequence to spawning: a digging particle runs during the spawn delay,
 * and a sound plays two seconds before the delay ends. Each new enemy is held without gravity,
 * collision or walking for two seconds before it is released. Pending and current counts change as
 * soon as the enemy is instantiated, not after the entry sequence.
 */
using System.Collections;
using FMODUnity;
using UnityEngine;

public class MushroomSpawner : EnemySpawner
{
    [SerializeField]
    private ParticleSystem digginParticle;
    [SerializeField]
    private StudioEventEmitter _spawnMushroomSound;

    protected override IEnumerator SpawnRoutine(Transform spawnContainer)
    {
        digginParticle.Play();
        // Runs alongside the wait, so with the default spawnTime of 4.5 the sound plays 2.5
        // seconds in.
        StartCoroutine(PlayDelayedSound(spawnTime));
        yield return StartCoroutine(SpawnAnimation());
        digginParticle.Stop();

        GameObject enemy = Instantiate(enemyPrefab, transform.position, transform.rotation, spawnContainer);
        enemy.GetComponentInChildren<MonsterHealth>().OnDeath += HandleEnemyDeath;

        // Spawn enemy with walking 
        StartCoroutine(AnimateEnemySpawn(enemy));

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

    /// <summary>
    /// Collider2D and Rigidbody2D must be on the prefab root, while the Enemy component may be in a
    /// child.
    /// </summary>
    private IEnumerator AnimateEnemySpawn(GameObject enemy)
    {
        Enemy walkComponent = enemy.GetComponentInChildren<Enemy>();
        Collider2D col = enemy.GetComponent<Collider2D>();
        Rigidbody2D rigidbody = enemy.GetComponent<Rigidbody2D>();

        rigidbody.gravityScale = 0;

        col.enabled = false;
        walkComponent.enabled = false;

        yield return new WaitForSeconds(2f);

        // After the two seconds, the enemy falls at half gravity and starts walking and colliding.
        rigidbody.gravityScale = 0.5f;


        walkComponent.enabled = true;
        col.enabled = true;
    }

    private IEnumerator PlayDelayedSound(float spawnDuration)
    {
        yield return new WaitForSeconds(spawnDuration - 2);
        _spawnMushroomSound.Play();
    }
}
