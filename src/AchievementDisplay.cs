/*
 * Plays a list of freshly unlocked achievements as on-screen pop-up cards. AchievementSystem's
 * ShowAchievements event calls Show, which starts a coroutine. The coroutine first resets every
 * element to transparent. For each entry it fades the achievement card in, holds it, and fades it
 * out, and entries whose item type is Character get a second card for the unlocked character. When
 * the whole list is done it calls InvokeAchievementsDisplayed, so the system can clear its list
 * and notify listeners. Only Awake hides the elements, so they stay active after the first batch.
 */
using System.Collections;
using System.Collections.Generic;
using Databox;
using DG.Tweening;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class AchievementDisplay : MonoBehaviour
{
    [Header("Scalings")]
    [SerializeField] float characterScale = 1.7f;
    
    [Header("General Animation")] 
    [SerializeField] private float timeBetweenAchievements = 0.3f;
    /// <summary>
    /// Start offset in seconds of the icon, title and description fades relative to the background
    /// fade; on fade-out it delays the background instead.
    /// </summary>
    [SerializeField] private float delayBetweenBackground = 0.1f;
    [SerializeField] private float idleDuration = 3f;
    
    [Header("Background Animation")]
    [SerializeField] private float bgFadeInDuration = 0.2f;
    /// <summary>
    /// The background only reaches this alpha, so it stays partly see-through while icon and text
    /// go fully opaque.
    /// </summary>
    [SerializeField] private float bgEndFadeAlpha = 0.3f;
    
    [Header("Icon Animation")]
    [SerializeField] private float iFadeInDuration = 0.2f;
    
    [Header("Title Animation")]
    [SerializeField] private float tFadeInDuration = 0.2f;
    
    [Header("Description Animation")]
    [SerializeField] private float dFadeInDuration = 0.2f;

    [SerializeField] private Image background;
    [SerializeField] private Image achievementIcon;
    [SerializeField] private TMP_Text titleText;
    [SerializeField] private TMP_Text descriptionText;

    [Header("Sound")] 
    [SerializeField] private EventReference _achievementUnlockedSound; 


    private void Awake()
    {
        Hide();
    }

    private void Start()
    {
        // Done in Start so that AchievementSystem.Awake, which sets Instance, has already run for
        // objects loaded with the scene.
        AchievementSystem.Instance.ShowAchievements += Show;
    }

    private void OnDestroy()
    {
        AchievementSystem.Instance.ShowAchievements -= Show;
    }

    private void Show(List<string> achievementEntries)
    {
        // The coroutine runs on this MonoBehaviour, so disabling or destroying it stops the
        // sequence before InvokeAchievementsDisplayed is reached.
        StartCoroutine(ShowAchievements(achievementEntries));
    }

    private IEnumerator ShowAchievements(List<string> achievementEntries)
    {
        // All four elements are activated and set to alpha 0 once per batch, so the first card
        // fades in from invisible.
        PrepareAnimation();
        
        ItemEnum type = ItemEnum.None;

        foreach (var entry in achievementEntries)
        {
            yield return StartCoroutine(ShowAchievement(entry));

            // The item type is read after the achievement card has finished; only Character adds
            // the extra unlock card.
            type = DataBoxTools.GetAchievementItemType(AchievementSystem.Instance.GameSave, entry).Value;

            if (type == ItemEnum.Character)
            {
                yield return StartCoroutine(ShowUnlockedItem(entry, type));
            }
        
            // This pause also follows the last entry, before the completion callback.
            yield return new WaitForSeconds(timeBetweenAchievements);
        }
        
        AchievementSystem.Instance.InvokeAchievementsDisplayed();
    }

    private IEnumerator ShowAchievement(string entry)
    {
        Debug.Log($"<color=cyan>Show Achievement: {entry}</color>");

        var seq = DOTween.Sequence();

        achievementIcon.sprite = DataBoxTools.GetAchievementIconSprite(AchievementSystem.Instance.GameSave, entry);
        achievementIcon.rectTransform.localScale = GetScaleByEntry(ItemEnum.None);
        titleText.text = DataBoxTools.GetAchievementTitleLocalized(AchievementSystem.Instance.GameSave, entry);
        descriptionText.text = DataBoxTools.GetAchievementDescriptionLocalized(AchievementSystem.Instance.GameSave, entry);
        
        RuntimeManager.PlayOneShot(_achievementUnlockedSound);

        // Timeline: the background fade starts at 0, the icon fade is inserted at
        // delayBetweenBackground, and title and description are joined at that same time. With
        // defaults the background runs 0–0.2s and the others 0.1–0.3s, so the sequence lasts 0.3s.
        seq.Append(background.DOFade(bgEndFadeAlpha, bgFadeInDuration))
            .Insert(delayBetweenBackground, achievementIcon.DOFade(1, iFadeInDuration))
            .Join(titleText.DOFade(1, tFadeInDuration))
            .Join(descriptionText.DOFade(1, dFadeInDuration));

        yield return seq.WaitForCompletion();
        // After the fade-in completes, the card stays fully shown for idleDuration seconds.
        yield return new WaitForSeconds(idleDuration);

        seq = DOTween.Sequence();

        // The fade-out reverses the order: icon, title and description start at 0 and the
        // background starts delayBetweenBackground later, so the background disappears last.
        seq.Append(achievementIcon.DOFade(0, iFadeInDuration))
            .Join(titleText.DOFade(0, tFadeInDuration))
            .Join(descriptionText.DOFade(0, dFadeInDuration))
            .Insert(delayBetweenBackground, background.DOFade(0f, bgFadeInDuration));

        yield return seq.WaitForCompletion();
    }
    
    private IEnumerator ShowUnlockedItem(string entry, ItemEnum itemType)
    {
        Debug.Log($"<color=cyan>Show Unlock: {entry}</color>");

        var seq = DOTween.Sequence();

        // The achievement's item key names a character entry in the Initial database, which
        // supplies the sprite and the name.
        string characterEntry = DataBoxTools.GetAchievementItemKey(AchievementSystem.Instance.GameSave, entry).Value;
        
        achievementIcon.sprite = DataBoxTools.GetCharacterSprite(AchievementSystem.Instance.Initial, characterEntry);
        achievementIcon.rectTransform.localScale = GetScaleByEntry(itemType);
        titleText.text = DataBoxTools.GetCharacterName(AchievementSystem.Instance.Initial, characterEntry);
        // The description shows a fixed localized "unlocked" label instead of per-character text.
        descriptionText.text = LocalizeString.GetUILocalization("unlocked");
        
        RuntimeManager.PlayOneShot(_achievementUnlockedSound);

        seq.Append(background.DOFade(bgEndFadeAlpha, bgFadeInDuration))
            .Insert(delayBetweenBackground, achievementIcon.DOFade(1, iFadeInDuration))
            .Join(titleText.DOFade(1, tFadeInDuration))
            .Join(descriptionText.DOFade(1, dFadeInDuration));

        yield return seq.WaitForCompletion();
        yield return new WaitForSeconds(idleDuration);

        seq = DOTween.Sequence();

        seq.Append(achievementIcon.DOFade(0, iFadeInDuration))
            .Join(titleText.DOFade(0, tFadeInDuration))
            .Join(descriptionText.DOFade(0, dFadeInDuration))
            .Insert(delayBetweenBackground, background.DOFade(0f, bgFadeInDuration));

        yield return seq.WaitForCompletion();
    }

    private Vector3 GetScaleByEntry(ItemEnum type)
    {
        // Example: Character with the default 1.7 gives (1.7, 1.7, 1); every other type gives (1,
        // 1, 1).
        return type == ItemEnum.Character ? new Vector3(characterScale, characterScale, 1) : Vector3.one;
    }

    private void PrepareAnimation()
    {
        background.gameObject.SetActive(true);
        // Keeps the RGB values and zeroes only alpha, through ModifyColorAlpha's default.
        background.color = ModifyColorAlpha(background.color);
        
        achievementIcon.gameObject.SetActive(true);
        achievementIcon.color = ModifyColorAlpha(achievementIcon.color);
        
        titleText.gameObject.SetActive(true);
        titleText.color = ModifyColorAlpha(titleText.color);

        descriptionText.gameObject.SetActive(true);
        descriptionText.color = ModifyColorAlpha(descriptionText.color);
    }

    /// <summary>
    /// Color is a struct, so this changes a copy; callers must assign the result back.
    /// </summary>
    private Color ModifyColorAlpha(Color color, float alpha = 0f)
    {
        color.a = alpha;
        return color;
    }

    private void Hide()
    {
        background.gameObject.SetActive(false);
        achievementIcon.gameObject.SetActive(false);
        titleText.gameObject.SetActive(false);
        descriptionText.gameObject.SetActive(false);
    }
}
