/*
 * Animates a pooled damage number. Init offsets it by jumpEntPosition plus random jitter, fades
 * its text from startColor to endColor, and grows it from a third of endScale. The number returns
 * to Pool when the colour fade ends, so Pool must be set before Init runs.
 */
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using TMPro;
using UnityEngine;
using UnityEngine.Pool;
using UnityEngine.UI;

public class DmgTextPunch : MonoBehaviour
{
    [SerializeField]
    Vector3 jumpEntPosition;
    [SerializeField]
    Vector3 endScale;
    [SerializeField]
    float duration, scaleDuration;
    [SerializeField]
    Vector2 axisVariation;

    [SerializeField]
    Ease scaleEase, colorEase;
    [SerializeField]
    TMP_Text tm_text;
    [SerializeField]
    Color startColor, endColor;

    public IObjectPool<DmgTextPunch> Pool { get; set; }

    public void SetText(string txt)
    {
        tm_text.text = txt;
    }
    public void Init()
    {
        var Jumpmove = jumpEntPosition;
        // With jumpEntPosition.x 1 and axisVariation.x 0.5, the x offset falls between 0.5 and
        // 1.5.
        Jumpmove.x = jumpEntPosition.x + Random.Range(-axisVariation.x, axisVariation.x);
        Jumpmove.y = jumpEntPosition.y + Random.Range(-axisVariation.y, axisVariation.y);
        // The offset is added to the current position, so the caller must place the text first.
        transform.position += Jumpmove;

        tm_text.color = startColor;
        // Release is tied to the colour tween, so duration, not scaleDuration, sets how long the
        // text lives.
        tm_text.DOColor(endColor, duration).SetEase(colorEase).OnComplete(ReleaseFromPool);

        transform.localScale = endScale / 3f;
        transform.DOScale(endScale, scaleDuration).SetEase(scaleEase);
    }
    void ReleaseFromPool()
    {
        Pool.Release(this);
    }
}
