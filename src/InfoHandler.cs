/*
 * Places and shows the item info box and an optional compare box in an inventory UI.
 * SetInfoboxPositionToItem puts the info box beside an item, shifted left when the item is right
 * of the canvas pivot and right otherwise, and the compare box one more width further out. The
 * hold routine shows the boxes after a delay, the compare box only when a moving item and a
 * different selected item both exist. A static instance and a screen-to-reference resolution
 * factor are shared by these steps.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class InfoHandler : MonoBehaviour
{
    public static InfoHandler instance;

    [SerializeField] private RarityColors rarityColors;

    [SerializeField] private RectTransform canvasRect;
    private CanvasScaler canvasScaler;

    [Header("Infoboxes")]
    [SerializeField] private InfoBox infoBox;
    public InfoBox InfoBox => infoBox;
    private Vector2 infoBoxOffset;

    [SerializeField] private InfoBox compareInfoBox;
    public InfoBox CompareInfoBox => compareInfoBox;
    [SerializeField] private float compareInfoBoxOffsetX;

    [Header("Tooltip")]
    [SerializeField] private float tooltipShowTime = 1.5f;
    [SerializeField] private float tooltipMouseShowTime = 5f;
    public float mouseThreshold = 10f;

    [HideInInspector]
    public bool useMouse;
    [HideInInspector]
    public bool useCompare;
    

    private Coroutine showInfoOnHold;
    Vector2 itemCanvasPos;
    private RectTransform infoBoxRect;
    private RectTransform compareBoxRect;
    private Vector2 infoBoxPos;
    private Vector2 compareBosPos;

    private float resFactor;

    #region Awake, Start
    private void Awake()
    {
        // Only the first instance registers; a later InfoHandler still runs but is not reachable
        // through instance.
        if (instance == null) instance = this;

        canvasScaler = canvasRect.GetComponent<CanvasScaler>();
        infoBoxRect = InfoBox.GetComponent<RectTransform>();
        if (CompareInfoBox != null)
        {
            compareBoxRect = CompareInfoBox.GetComponent<RectTransform>();
        }
    }

    private void Start()
    {
        // Screen height over reference height, e.g. 1440 / 1080 = 1.333, converts canvas units
        // into screen pixels.
        resFactor = Screen.height / canvasScaler.referenceResolution.y;
    }
    #endregion

    #region Activate Infoboxes
    /// <summary>
    /// The box is hidden now and shown again after the delay only if an item is still selected at
    /// that moment.
    /// </summary>
    public void InitInfoboxesAfterSeconds(float seconds)
    {
        infoBox.gameObject.SetActive(false);
        Invoke("ActivateInfobox", seconds);
    }

    private void ActivateInfobox()
    {
        if (InventoryInputHandler.instance.selectedItem != null)
        {
            infoBox.gameObject.SetActive(true);

            SetInfoboxPositionToItem(InventoryInputHandler.instance.selectedItem.transform);
        }
    }

    #endregion

    #region Visual Infos
    public Color GetRarityColor(int rarity)
    {
        // Rarity is used directly as an index, so it must lie within the colors array.
        return rarityColors.colors[rarity];
    }
    #endregion

    #region Infobox Position
    public void SetInfoboxPositionToItem(Transform movingItem)
    {
        // Recomputed on each call so a resolution change since Start is taken into account.
        resFactor = Screen.height / canvasScaler.referenceResolution.y;
        Vector2 itemPos = RectTransformUtility.WorldToScreenPoint(null, movingItem.position);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, itemPos, null, out itemCanvasPos);

        var itemRect = movingItem.GetComponent<RectTransform>();
        // A local canvas x above 0 means the item is right of the canvas pivot, so the box goes to
        // its left.
        bool isInElevatorArea = itemCanvasPos.x > 0;
        // Half the box size sets the sideways shift; y is then zeroed so the box stays level with
        // the item.
        infoBoxOffset = infoBoxRect.rect.size / 2;
        infoBoxOffset.x = isInElevatorArea ? infoBoxOffset.x * -1 : infoBoxOffset.x;
        infoBoxOffset.y = 0;
        infoBoxPos = itemRect.position;
        // The offset is in canvas units and is scaled to pixels: width 400 and resFactor 1.5 shift
        // the box 300 pixels.
        infoBoxPos.x += infoBoxOffset.x * resFactor;
        infoBoxRect.position = infoBoxPos;

        if (compareInfoBox != null)
        {
            compareBosPos = infoBoxPos;
            // The compare box moves one full compare-box width further in the same direction as
            // the info box.
            compareBosPos.x = isInElevatorArea ? compareBosPos.x - compareBoxRect.rect.size.x * resFactor : compareBosPos.x + compareBoxRect.rect.size.x * resFactor;
            compareBoxRect.position = compareBosPos;
        }
    }
    #endregion

    #region Change Visibility
    public void ToggleInfoBoxVisibility(bool isActive)
    {
        InfoBox?.gameObject.SetActive(isActive);
    }

    public void ToggleCompareBoxVisibility(bool isActive)
    {
        if(compareInfoBox != null) compareInfoBox.gameObject.SetActive(isActive);
    }
    #endregion

    #region Coroutine
    public void RestartInfoRoutine()
    {
        // StopAllCoroutines cancels any pending ShowInfoOnHold, so repeated calls restart the
        // delay instead of stacking.
        StopAllCoroutines();
        showInfoOnHold = StartCoroutine(ShowInfoOnHold());
    }

    public void StopInfoRoutine()
    {
        StopAllCoroutines();
        InfoBox.gameObject.SetActive(false);
        if (compareInfoBox != null) compareInfoBox.gameObject.SetActive(false);
    }

    IEnumerator ShowInfoOnHold()
    {
        // Mouse users wait tooltipMouseShowTime (5 s by default), other input tooltipShowTime (1.5
        // s by default).
        yield return new WaitForSeconds(useMouse? tooltipMouseShowTime : tooltipShowTime);
        ToggleInfoBoxVisibility(true);
        ToggleCompareBoxVisibility(ActivateCompare());
    }

    private bool ActivateCompare()
    {
        // Without an inventory input handler there is nothing to compare, so the compare box stays
        // hidden.
        if(InventoryInputHandler.instance == null)
        {
            return false;
        }
        return InventoryInputHandler.instance.movingItem != null && InventoryInputHandler.instance.selectedItem != null &&
            InventoryInputHandler.instance.selectedItem != InventoryInputHandler.instance.movingItem;;
    }
    #endregion

}
