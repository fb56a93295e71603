/*
 * An externally driven exploder: Setup places and shows it, and StartSingleRoutine runs one peak,
 * raises OnAttackFinished and hides it again.
 */
using System;
using System.Collections;
using UnityEngine;

public class SmallExploderAdd : SmallExploderBase
{
    public event Action OnAttackFinished;

    /// <summary>
    /// The base Start is not called, so only the collider lookup and damage box reset happen here.
    /// </summary>
    protected override void Start()
    {
        coll = GetComponent<Collider2D>();
        explosionDamageBox.SetActive(false);
    }

    public void Setup(float appearDuration, Transform hole)
    {
        APPEAR_ANIMATION_DURATION = appearDuration;
        transform.position = hole.position;
        gameObject.SetActive(true);
    }

    public void StartSingleRoutine()
    {
        StartCoroutine(AdvancedPeakRoutine());
    }

    private IEnumerator AdvancedPeakRoutine()
    {
        yield return StartCoroutine(PeakRoutine());
        OnAttackFinished?.Invoke();
        gameObject.SetActive(false);
    }

    public void ManualRageModeStart()
    {
        RageModeStart();
    }
}
