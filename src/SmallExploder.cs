/*
 * Repeatedly moves the exploder to a random hole from its spawner, runs the base peak routine
 * there, and releases the hole afterwards. Init must be called before Start, since AttackRoutine
 * asks the spawner for a hole on its first step.
 */
using System.Collections;
using UnityEngine;

public class SmallExploder : SmallExploderBase
{
    [Header("Movement")]
    [SerializeField] private float positionChangeTick = 3f;
    private Transform currentTransform;
    private SmallExploderSpawner spawner;

    public void Init(SmallExploderSpawner spawner)
    {
        this.spawner = spawner;
    }

    protected override void Start()
    {
        base.Start();

        ToggleCollider(false);
        StartCoroutine(AttackRoutine());
    }

    private IEnumerator AttackRoutine()
    {
        currentTransform = spawner.GetRandomHoleTransform(this);
        yield return new WaitForSeconds(positionChangeTick);

        transform.position = currentTransform.position;

        yield return StartCoroutine(PeakRoutine());

        spawner.DeleteTransformForKey(this);
        currentTransform = null;
        // Starting a fresh coroutine repeats the cycle for as long as the object runs.
        StartCoroutine(AttackRoutine());
    }

    public void HandleDeath()
    {
        spawner.DeleteTransformForKey(this);
    }

}
