/*
 * Spawner base for slime enemies that adds a start delay before spawning and replaces the spawn
 * animation with Animator triggers timed by clip lengths.
 */
using System.Collections;
using UnityEngine;

public class SlimeSpawner : EnemySpawner
{
    [Header("Slime")]
    [SerializeField] protected float startDelay = 1.0f;
    [SerializeField] protected Animator slimeAnim;

    [Header("Animation Clips")]
    [SerializeField] protected AnimationClip phase1;
    [SerializeField] protected AnimationClip phase2;
    [SerializeField] protected AnimationClip phase3;

    protected override IEnumerator SpawnRoutine(Transform spawnContainer)
    {
        yield return new WaitForSeconds(startDelay);
        yield return base.SpawnRoutine(spawnContainer);
    }

    protected override IEnumerator SpawnAnimation()
    {
        // Waits through the first two clips plus spawnTime, e.g. 0.5 + 0.75 + 2 = 3.25 seconds,
        // before ending the looping animation.
        float totalDuration = phase1.length + phase2.length + spawnTime;
        slimeAnim.SetTrigger("Spawn");
        yield return new WaitForSeconds(totalDuration);
        slimeAnim.SetTrigger("StopLoop");
    }
}
