/*
 * Spawns the enemies counted by enemiesToSpawn one at a time at spawnPoint, each after an Animator
 * open sequence, and closes again before the next one. Each SpawnRoutine starts a fresh coroutine
 * for the next enemy, so spawns run back to back until the count reaches zero and isSpawning is
 * cleared. startFlip alternates between enemies.
 */
using System.Collections;
using UnityEngine;

public class ScienceCeilingSpawner : EnemySpawner
{
    [SerializeField] private Transform spawnPoint;
    [SerializeField] private bool flipOnSpawn = true;
    [SerializeField] private bool startFlip;

    [HeaderAttribute("Animation")]
    [SerializeField] private AnimationClip open;
    [SerializeField] private AnimationClip close;
    [SerializeField] private float stayOpenDuration = 3f;
    private Animator anim;
    

    void Awake() => anim = GetComponent<Animator>();


    protected override IEnumerator SpawnRoutine(Transform spawnContainer)
    {
        yield return StartCoroutine(SpawnAnimation());
        
        GameObject enemy = Instantiate(enemyPrefab, spawnPoint.position, transform.rotation, spawnContainer);
        enemy.GetComponent<MonsterHealth>().OnDeath += HandleEnemyDeath;

    
        if (flipOnSpawn && enemy.TryGetComponent(out SlopeWalk walk))
        { 
            walk.spawnFlipped = startFlip;
            // Toggling after each use makes successive SlopeWalk enemies start facing opposite
            // ways.
            startFlip = !startFlip;
        }
        enemy.SetActive(true);

        enemiesToSpawn--;
        currentEnemies++;

        yield return StartCoroutine(EndAnimation());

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
        
        // The enemy appears spawnTime plus stayOpenDuration after the routine starts: with
        // spawnTime 5, open 1 and stay 3, this waits 4, opens, waits 4 more, and spawns at 8
        // seconds.
        yield return new WaitForSeconds(spawnTime - open.length);

        anim.SetTrigger("Open");
        
        yield return new WaitForSeconds(open.length + stayOpenDuration);
        
    }
    
    private IEnumerator EndAnimation()
    {
        yield return new WaitForSeconds(stayOpenDuration);

        anim.SetTrigger("Close");
        
        yield return new WaitForSeconds(close.length);
    }


}
