/*
 * Plays the Walk animation and moves the bug to x = xMid over walkDuration seconds with a DOTween
 * move, then deactivates its GameObject.
 */
using UnityEngine;
using DG.Tweening;

public class BigBugLogic : MonoBehaviour
{
    [SerializeField] private Animator animator;
    [SerializeField] private float walkDuration;    
    [SerializeField] private float runDuration;
    [SerializeField] private float xMid;
    [SerializeField] private float xEnd;

    Vector3 startPos;

    private void Start() {
        
        startPos = transform.position;
        
        animator.SetTrigger("Walk");

        transform.DOMoveX(xMid, walkDuration).OnComplete(() => { gameObject.SetActive(false); });
    }
}
