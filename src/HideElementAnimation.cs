/*
 * Moves animateObject by relativeEndPosition, measured from where it is when Animate is called,
 * over duration seconds with the chosen ease, using a DOTween tween.
 */
using DG.Tweening;
using UnityEngine;

public class HideElementAnimation : MonoBehaviour
{
    [SerializeField] 
    private float duration = 0.5f;

    [SerializeField] 
    private Transform animateObject;

    [SerializeField] 
    private Ease ease = Ease.Linear;

    [SerializeField] 
    private Vector3 relativeEndPosition;
    
    /// <summary>
    /// Play hide element animation
    /// </summary>
    public void Animate()
    {
        animateObject.DOMove(animateObject.transform.position + relativeEndPosition, duration).SetEase(ease);
    }
}
