using System.Collections;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

using DG.Tweening;

using Cinemachine;
using FMODUnity;

/// <summary>
/// Handles the popup after pushing a gumball capsule. Call show to turn it on.
/// </summary>
public class GumMachinePopup : MonoBehaviour
{
    [SerializeField] private GameObject container;

    [Header("Text")]
    [SerializeField] private TMP_Text itemText;
    [SerializeField] private TMP_Text unlockText;
    [SerializeField] private float textFadeDuration = 0.2f;

    [Header("Item")]
    [SerializeField] private RectTransform uiCapsule;
    [SerializeField] private UIGumMachineCapsule uiGMC;

    [Header("VFX")]
    [SerializeField] private GameObject itemVFX;
    [SerializeField] private GameObject itemVFX2;

    [Header("Background Animation Parameters")]
    [SerializeField] private Image unlockBackgroundImage;
    [SerializeField] private float unlockBackgroundDuration = 0.2f;
    [SerializeField] private float unlockBackgroundAlpha = 0.8f;

    [Header("General Animation Parameters")]
    [SerializeField] private float popupStayDuration = 2f;
    [SerializeField] private float popupFadeDuration = 0.2f;

    Sequence popupSequence;

    [Header("Sound")]
    [SerializeField] EventReference s_achievement;

    #region first bits
    private void Awake()
    {
        // Hidden from the start; only PrepareAnimation shows it and only the end of ShowRoutine
        // hides it again.
        container.SetActive(false);
    }
    #endregion

    #region Main Methods
    Color ModifyColorAlpha(Color color, float alpha = 0f)
    {
        color.a = alpha;
        return color;
    }

    /// <summary>
    /// Enable gumball popup, use the gmc for more visuals.
    /// </summary>
    public void Show(GumMachineCapsule gmc, string itemName)
    {
        // Alphas are zeroed before the coroutine starts, so nothing flashes at full alpha during
        // the first frame.
        PrepareAnimation();
        StartCoroutine(ShowRoutine(gmc, itemName));
    }

    /// <summary>
    /// Prepare the animation for play by setting the proper initial alphas. And disable the VFX for now.
    /// </summary>
    void PrepareAnimation()
    {
        unlockBackgroundImage.color = ModifyColorAlpha(unlockBackgroundImage.color);
        itemText.color = ModifyColorAlpha(itemText.color);
        unlockText.color = ModifyColorAlpha(unlockText.color);
        
        itemVFX.SetActive(false);
        itemVFX2.SetActive(false);

        container.SetActive(true);
    }

    /// <summary>
    /// This contains the animations that plays the entire gumball popup.
    /// </summary>
    IEnumerator ShowRoutine(GumMachineCapsule gmc, string itemName)
    {
        // kill any sequence that's running currently
        if (popupSequence.IsActive())
        {
            // Only popupSequence is killed; a second Show while a ShowRoutine is still running
            // leaves both coroutines running on the same UI.
            popupSequence.Kill();
        }

        itemText.text = itemName;

        // make the sequence invisible
        uiGMC.SetupAndDeactivate(gmc);

        // begin background fade-ins. We have to wait for it, gotta do it sequentially franchuchu
        yield return unlockBackgroundImage.DOFade(unlockBackgroundAlpha, unlockBackgroundDuration).WaitForCompletion();

        // The sound waits until the background fade has finished, so it lines up with the capsule
        // opening.
        RuntimeManager.PlayOneShot(s_achievement, transform.position);

        // begin sequence animation
        uiGMC.StartAnimation();

        // unfortunately, the animation routine inside UIGumMachineCapsule has an enough time to finish. But this is less efficient. oh well~
        yield return new WaitUntil(() => uiGMC.isDone);
        // VFX start only after the UI capsule reports isDone, so they appear once the item is
        // revealed.
        itemVFX.gameObject.SetActive(true);
        itemVFX2.gameObject.SetActive(true);

        // begin fade in text, we can do this simultaneously
        Sequence textSequence = DOTween.Sequence();
        // Join runs both text fades together, so this step takes textFadeDuration, 0.2s by
        // default, rather than twice that.
        textSequence.Append(itemText.DOFade(1, textFadeDuration));
        textSequence.Join(unlockText.DOFade(1, textFadeDuration));
        yield return textSequence.WaitForCompletion();

        // idle for a moment
        yield return new WaitForSeconds(popupStayDuration);

        // fade-out after wards
        textSequence = DOTween.Sequence();
        // Background and both texts fade out together; with defaults the whole popup lasts about
        // 0.2 + capsule anim + 0.2 + 2 + 0.2 seconds.
        textSequence.Append(unlockBackgroundImage.DOFade(0, popupFadeDuration));
        textSequence.Join(unlockText.DOFade(0, popupFadeDuration));
        textSequence.Join(itemText.DOFade(0, popupFadeDuration));
        yield return textSequence.WaitForCompletion();

        container.SetActive(false);
    }
    #endregion
}
