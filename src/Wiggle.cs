/*
 * Shakes a target transform with a DOTween position shake on each Jiggle call, then snaps it back
 * to the world position recorded in Start, so it always ends there.
 */
using DG.Tweening;
using UnityEngine;

public class Wiggle : MonoBehaviour
{
    [SerializeField] private Transform objectToJiggle;
    [SerializeField] float duration = .15f;
    [SerializeField] float strength = .2f;
    [SerializeField] int vibrato = 20;

    private Vector3 originalPosition;
    void Start()
    {
        originalPosition = objectToJiggle.position;
    }

    public void Jiggle()
    {
         objectToJiggle.DOShakePosition(duration,strength,vibrato,90,false,true).OnComplete(() => {ResetPosition();});
    }

    void ResetPosition()
    {
        objectToJiggle.position = originalPosition;
    }
}
