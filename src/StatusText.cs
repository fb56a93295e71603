/*
 * Animates a pooled status label. Init moves it by entPosition over duration and releases it to
 * Pool when that move ends. Meanwhile it fades the text colour and grows the label from a third of
 * endScale to endScale in half the time.
 */
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using TMPro;
using UnityEngine;
using UnityEngine.Pool;
using UnityEngine.UI;

public class StatusText : MonoBehaviour
{
    [SerializeField]
    Vector3 entPosition;
    [SerializeField]
    Vector3 endScale;
    [SerializeField]
    float duration;

    [SerializeField]
    Ease raiseEase, colorEase;
    [SerializeField]
    TMP_Text tm_text;
    [SerializeField]
    Color startColor, endColor;

    public IObjectPool<StatusText> Pool { get; set; }

    public void SetText(string txt)
    {
        tm_text.text = txt;
    }
    public void Init()
    {
        // The move is relative to the current position, so the caller places the label first.
        transform.DOMove(transform.position + entPosition, duration).SetEase(raiseEase).OnComplete(ReleaseFromPool);

        tm_text.color = startColor;
        tm_text.DOColor(endColor, duration).SetEase(colorEase);

        transform.localScale = endScale / 3f;
        transform.DOScale(endScale, duration / 2f);
    }
    void ReleaseFromPool()
    {
        Pool.Release(this);
    }
}
