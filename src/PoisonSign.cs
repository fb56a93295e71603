/*
 * Fades the poison sprite in with DOTween: Fade(true) fades it in from transparent over the given
 * time, then NewFade resets it and fades it in once more. Fade(false) hides it, kills the stored
 * tween and cancels a pending NewFade.
 */
using UnityEngine;
using DG.Tweening;

public class PoisonSign : MonoBehaviour
{
    [SerializeField] SpriteRenderer sign;

    float fadetime;
    Tween tween;

    private void Start()
    {
        sign.color = new Color(1,1,1,0);
    }

    public void Fade(bool isActive, float time)
    {
        fadetime = time;
        if (isActive)
        {
            sign.color = new Color(1, 1, 1, 0);
            tween = sign.DOFade(1, fadetime);
            Invoke("NewFade", fadetime);
        }
        else
        {
            sign.color = new Color(1, 1, 1, 0);
            tween.Kill(false);
            CancelInvoke("NewFade");
        }
    }

    private void NewFade()
    {
        sign.color = new Color(1, 1, 1, 0);
        sign.DOFade(1, fadetime);
    }
}
