/*
 * Drives a full-screen CanvasGroup overlay, with DOTween animating its alpha. A static Instance
 * lets other code start fades, such as the train's departure calling FadeIn. The inspector flags
 * pick an automatic fade when the scene starts. FadeIn and FadeOut jump to a fixed starting alpha
 * and then tween, while FadeInOut tweens from whatever alpha is current.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class BlackScreenFade : MonoBehaviour
{
    [SerializeField] CanvasGroup canvasGroup;

    [SerializeField] bool startFadeIn;
    [SerializeField] bool startFadeOut;

    public static BlackScreenFade Instance;

    private void Awake()
    {
        // The last instance to run Awake becomes the shared Instance.
        Instance = this;
        // Setting the starting alpha here, before Start launches the tween, keeps the overlay from
        // showing its scene-saved alpha for a frame.
        if (startFadeIn)
            canvasGroup.alpha = 0;
        if (startFadeOut)
            canvasGroup.alpha = 1;
    }

    private void Start()
    {
        if (startFadeIn)        
            FadeIn(2);
        
        if (startFadeOut)     
            FadeOut(2);        
    }

    public void FadeIn(float Time)
    {      
        canvasGroup.alpha = 0;
        // While the overlay is opaque or turning opaque, it blocks clicks on the UI underneath.
        canvasGroup.blocksRaycasts = true;
        canvasGroup.DOFade(1, Time);        
    }

    public void FadeOut(float Time)
    {        
        canvasGroup.alpha = 1;
        canvasGroup.blocksRaycasts = false;
        canvasGroup.DOFade(0, Time);
    }

    public void FadeInOut()
    {
        Debug.Log("fade");
        canvasGroup.blocksRaycasts = true;
        canvasGroup.DOFade(1, 0.5f);
        // The overlay reaches full alpha after 0.5 s, and the coroutine then fades it back out
        // over another 0.5 s, for about 1 s in total.
        StartCoroutine(LateFadeOut(0.5f));
    }

    IEnumerator LateFadeOut(float wait)
    {
        yield return new WaitForSeconds(wait);
        canvasGroup.blocksRaycasts = false;
        canvasGroup.DOFade(0, wait);
    }

}
