using System.Collections;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

/// <summary>
/// The UI version of the capsule in the GumPopup.
/// </summary>
public class UIGumMachineCapsule : MonoBehaviour
{
    [SerializeField] private float animYTopPos = 64;
    [SerializeField] private float animYBottomPos = -64;

    [SerializeField] private float unlockMoveDuration = 0.2f;
    [SerializeField] private float afterMoveDuration = 0.3f;
    [SerializeField] private float capsuleFadeDuration = 0.2f;

    [Header("References")]
    [SerializeField] private RectTransform uiCapsule;
    [SerializeField] private Image capsuleBGImage;
    [SerializeField] private GameObject ballChipBackground;
    [SerializeField] private GameObject chipBackground;
    [SerializeField] private Image itemImage;
    [SerializeField] private Image capsuleTopImage;
    [SerializeField] private Image capsuleBottomImage;

    /// <summary>
    /// Pos is a Vector2 because the two image changes their y position at once. Why not just use Vector3 :)
    /// </summary>
    [Header("Animation Parameters")]
    [SerializeField] private Vector2 topPos;
    [SerializeField] private Vector2 bottomPos;

    [HideInInspector] public bool isDone = false;

    #region Main Methods
    /// <summary>
    /// Setup the UIGumMachine to mirror the active pushed gumMachineCapsule.
    /// </summary>
    /// <param name="gmc"></param>
    public void SetupAndDeactivate(GumMachineCapsule gmc)
    {
        // Reset to zero because the previous animation left the capsule moved up to animYTopPos.
        uiCapsule.anchoredPosition = Vector2.zero;

        // setup the item image
        itemImage.sprite = gmc.ItemRenderer.sprite;
        capsuleBottomImage.sprite = gmc.BottomCapsuleRenderer.sprite;

        // setup animation positions
        capsuleTopImage.rectTransform.anchoredPosition = topPos;
        // The background image moves with the top half, so both start at topPos and both tween to
        // animYTopPos.
        capsuleBGImage.rectTransform.anchoredPosition = topPos;
        capsuleBottomImage.rectTransform.anchoredPosition = bottomPos;

        // setup item type
        SetItemTypeBackground(gmc.ItemType);

        // setup initial colors and scales, could be done independently but I'm lazy
        itemImage.color = ModifyColorAlpha(itemImage.color, 1f);
        // Balls at 2x and BallChips at 0.5x, so different sprite sizes read the same inside the
        // capsule.
        itemImage.rectTransform.localScale = GetItemScale(gmc.ItemType); // this is fucking handy wow.

        capsuleBottomImage.color = ModifyColorAlpha(capsuleBottomImage.color, 1f);
        capsuleTopImage.color = ModifyColorAlpha(capsuleTopImage.color, 1f);
        // Background starts at alpha 0.1 rather than 1, and is faded to 0 along with the halves.
        capsuleBGImage.color = ModifyColorAlpha(capsuleBGImage.color, 0.1f);
    }

    /// <summary>
    /// Just start the animation routine, yup.
    /// </summary>
    public void StartAnimation()
    {
        StartCoroutine(AnimationRoutine());
    }

    /// <summary>
    /// Animation routine that plays at the middle of the gumball popup.
    /// </summary>
    IEnumerator AnimationRoutine()
    {
        // Reset here so a waiter from a new Show does not see isDone still true from the last run.
        isDone = false;

        // open up gumball top and bottom
        Sequence gumBallSequence = DOTween.Sequence();

        gumBallSequence.Append(capsuleTopImage.rectTransform.DOAnchorPosY(animYTopPos, unlockMoveDuration));
        gumBallSequence.Join(capsuleBGImage.rectTransform.DOAnchorPosY(animYTopPos, unlockMoveDuration));
        // Top goes to +64 and bottom to -64 by default, splitting the capsule 128 units apart in
        // 0.2s.
        gumBallSequence.Join(capsuleBottomImage.rectTransform.DOAnchorPosY(animYBottomPos, unlockMoveDuration));
        yield return gumBallSequence.WaitForCompletion();


        // fade out all contents
        gumBallSequence = DOTween.Sequence();
        gumBallSequence.Append(capsuleTopImage.DOFade(0, capsuleFadeDuration));
        gumBallSequence.Join(capsuleBGImage.DOFade(0, capsuleFadeDuration));
        gumBallSequence.Join(capsuleBottomImage.DOFade(0, capsuleFadeDuration));

        // idle for a moment
        gumBallSequence.AppendInterval(0.5f);
        yield return gumBallSequence.WaitForCompletion();


        // move the ui capsule up a little bit
        gumBallSequence = DOTween.Sequence();
        gumBallSequence.Append(uiCapsule.DOAnchorPosY(animYTopPos, afterMoveDuration));
        yield return gumBallSequence.WaitForCompletion();

        // GumMachinePopup polls this flag with WaitUntil; if this coroutine is stopped early the
        // popup waits forever.
        isDone = true;
    }

    /// <summary>
    /// A little function to modify alpha values, can be used anywhere as long as its a Color type.
    /// </summary>
    Color ModifyColorAlpha(Color color, float alpha = 0)
    {
        color.a = alpha;
        return color;
    }

    /// <summary>
    /// Get the scale of the item, which depends on the type of the item. Balls are larger, BallChips are smaller, everything else is scale 1.
    /// </summary>
    Vector3 GetItemScale(ItemEnum type)
    {
        switch (type)
        {
            // so items inside the capsule will look the same
            case ItemEnum.Balls:
                return new Vector3(2, 2, 1);
            case ItemEnum.BallChips:
                return new Vector3(0.5f, 0.5f, 1);
            default:
                return Vector3.one;
        }
    }

    /// <summary>
    /// Disable both background til we figure out which one is enabled.
    /// </summary>
    void SetItemTypeBackground(ItemEnum type)
    {
        switch (type)
        {
            case ItemEnum.BallChips:
                ballChipBackground.SetActive(true);
                chipBackground.SetActive(false);
                break;
            case ItemEnum.Chips:
                ballChipBackground.SetActive(false);
                chipBackground.SetActive(true);
                break;
            default:
                ballChipBackground.SetActive(false);
                chipBackground.SetActive(false);
                break;
        }
    }
    #endregion
}
