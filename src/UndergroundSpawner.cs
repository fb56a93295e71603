/*
 * Spawns enemies one at a time at this object's own position after an Animator sequence, and
 * starts the next SpawnRoutine right after each spawn until enemiesToSpawn reaches zero and
 * isSpawning is cleared. With no closing animation, each enemy's cycle lasts spawnTime minus
 * peak.length.
 */
using System.Collections;
using UnityEngine;

public class UndergroundSpawner : EnemySpawner
{
    [SerializeField] private bool flipOnSpawn = true;
    [SerializeField] private bool startFlip;

    [HeaderAttribute("Animation")]
    [SerializeField] private AnimationClip peak;
    [SerializeField] private AnimationClip loop;
    [SerializeField] private AnimationClip spawn;

    private Animator anim;


    void Awake() => anim = GetComponent<Animator>();

    
    protected override IEnumerator SpawnRoutine(Transform spawnContainer)
    {
        yield return StartCoroutine(SpawnAnimation());
        
        GameObject enemy = Instantiate(enemyPrefab, transform.position, transform.rotation, spawnContainer);
        enemy.GetComponent<MonsterHealth>().OnDeath += HandleEnemyDeath;

    
        if (flipOnSpawn && enemy.TryGetComponent(out SlopeWalk walk))
        { 
            walk.spawnFlipped = startFlip;
            startFlip = !startFlip;
        }
        enemy.SetActive(true);

        enemiesToSpawn--;
        currentEnemies++;

        if (enemiesToSpawn > 0)
        {
            StartCoroutine(SpawnRoutine(spawnContainer));
        }else
        {
            isSpawning = false;
        }
    }


    protected override IEnumerator SpawnAnimation()
    {
        anim.SetTrigger("Start");
        
        // With spawnTime 4, peak 0.5 and spawn 1, this waits 2.5 seconds, triggers EndLoop and
        // waits 1 more, so the enemy appears at 3.5 seconds.
        var peakTimer = spawnTime - peak.length - spawn.length;
        yield return new WaitForSeconds(peakTimer);

        anim.SetTrigger("EndLoop");

        var secondPeakTimer = spawn.length;
        yield return new WaitForSeconds(secondPeakTimer);
    }
}
