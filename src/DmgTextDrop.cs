/*
 * Animates one pooled floating text. The text jumps from its position, fades between two colors
 * and grows, then returns itself to its pool when the jump ends.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Pool;

public class DmgTextDrop : MonoBehaviour
{
    [SerializeField] private Vector3 jumpEntPosition;
    [SerializeField] private Vector3 endScale;
    [SerializeField] private float jumpPower;
    [SerializeField] private float powerVariation;
    [SerializeField] private float duration;
    [SerializeField] private float xAxisVariation;
    [SerializeField] private Ease jumpEase;
    [SerializeField] private Ease colorEase;
    [SerializeField] private TMP_Text tm_text;
    [SerializeField] private Color startColor;
    [SerializeField] private Color endColor;

    /// <summary>
    /// Must be set before Init, because the end of the jump releases the object into this pool.
    /// </summary>
    public IObjectPool<DmgTextDrop> Pool { get; set; }

    public void SetText(string txt)
    {
        tm_text.text = txt;
    }
    
    /// <summary>
    /// Set the text and position before calling this. The target is the current position plus
    /// jumpEntPosition, with x shifted at random: an offset of (0,1,0) and xAxisVariation 0.5 land
    /// one unit up, between x-0.5 and x+0.5. Color and scale finish at half the duration, and scale
    /// starts at a third of endScale.
    /// </summary>
    public void Init()
    {
        var position = jumpEntPosition;
        position.x += UnityEngine.Random.Range(-xAxisVariation, xAxisVariation);
        transform
            .DOJump(transform.position + position,jumpPower + UnityEngine.Random.Range(-powerVariation,powerVariation),1, duration)
            .SetEase(jumpEase)
            .OnComplete(ReleaseFromPool);
        tm_text.color = startColor;
        tm_text.DOColor(endColor, duration / 2).SetEase(colorEase);
        transform.localScale = endScale / 3;
        transform.DOScale(endScale, duration / 2);
        
    }

    private void ReleaseFromPool()
    {
        Pool.Release(this);   
    }
}
