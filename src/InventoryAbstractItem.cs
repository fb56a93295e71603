using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Base of every inventory item view (ball, ball chip, character chip). It holds the item data,
/// follows the item into slots and keeps the run save in step through InventoryController:
/// moves switch the saved lists, equipment slots equip, merges level up the surviving item.
/// </summary>
public abstract class InventoryAbstractItem : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    [SerializeField] private Image iconImage;
    [SerializeField] private Image borderImage;
    [SerializeField] private Image highlightImage;
    [SerializeField] private float destroyDuration = 0.2f;

    /// <summary>
    /// Items that are not moveAble can be looked at but not dragged or dropped.
    /// </summary>
    public bool moveAble = true;

    public string ID { get; private set; }
    public string ItemName { get; private set; }
    public string Description { get; set; }
    public int Rarity { get; private set; }
    public ItemEnum ItemType { get; private set; }
    public bool IsMergable { get; private set; }
    public bool IsEquipped { get; set; }

    /// <summary>
    /// The slot the item sits in; null for an item that has not been deposited yet.
    /// </summary>
    public InventorySlot InventorySlot { get; set; }

    /// <summary>
    /// The transform the item returns to when a move or drag ends without a new deposit.
    /// </summary>
    public Transform ParentAfterDrop { get; private set; }

    private Transform dragParent;
    private CanvasGroup canvasGroup;
    private bool dragging;
    private bool removed;
    private bool usesBorderColor;
    private bool usesIconColor;

    public virtual void Init(string name, int rarity, Sprite icon, ItemEnum itemType, string itemId, string description, Transform dragParent, bool isMergable)
    {
        ItemName = name;
        Rarity = rarity;
        ItemType = itemType;
        ID = itemId;
        Description = description;
        IsMergable = isMergable;
        this.dragParent = dragParent;
        if (iconImage != null)
        {
            iconImage.sprite = icon;
        }
        SetHighlightColor(0);
    }

    #region Placement
    /// <summary>
    /// Puts the item under parent and registers it in slot. Clearing the old slot is left to
    /// InventorySlot.DepositItemOnSlot (a move clears it, a swap refills it). A fresh item
    /// (no slot yet) does not touch the save; a moved one switches the saved lists and is equipped
    /// or unequipped by the kind of its new slot.
    /// </summary>
    public void Deposit(Transform parent, InventorySlot slot)
    {
        InventorySlot oldSlot = InventorySlot;
        transform.SetParent(parent, false);
        transform.localPosition = Vector3.zero;
        ParentAfterDrop = parent;
        InventorySlot = slot;
        if (slot != null && slot.DepositItem != this)
        {
            slot.SetDepositItem(this);
        }

        InventoryController controller = InventoryController.instance;
        if (oldSlot == null || slot == null || oldSlot == slot || controller == null)
        {
            return;
        }
        // Stats change before the switch, whose save then covers them.
        if (IsEquipmentSlot(slot))
        {
            Equip();
        }
        else
        {
            UnEquip();
        }
        controller.SwitchItemLocation(this, oldSlot, slot);
    }

    private static bool IsEquipmentSlot(InventorySlot slot)
    {
        return slot.EquipmentSlot || slot.SlotType == InventorySlotType.BALL
            || slot.SlotType == InventorySlotType.BALL_CHIP || slot.SlotType == InventorySlotType.CHIP;
    }

    /// <summary>
    /// Applies the item's stats once; calling it again on an equipped item does nothing.
    /// </summary>
    public virtual void Equip()
    {
        if (IsEquipped)
        {
            return;
        }
        if (InventoryController.instance != null)
        {
            InventoryController.instance.ApplyStats(ID, ItemType);
        }
        IsEquipped = true;
    }

    /// <summary>
    /// Takes the item's stats off once; calling it on an unequipped item does nothing.
    /// </summary>
    public virtual void UnEquip()
    {
        if (!IsEquipped)
        {
            return;
        }
        if (InventoryController.instance != null)
        {
            InventoryController.instance.RemoveStats(ID, ItemType);
        }
        IsEquipped = false;
    }

    /// <summary>
    /// Another item was dropped on this one: merge when both are the same mergeable item below
    /// rarity 4, otherwise swap the other item onto this item's slot.
    /// </summary>
    public void PlaceItemOnThis(InventoryAbstractItem other)
    {
        if (other == null || other == this)
        {
            return;
        }
        InventoryController controller = InventoryController.instance;
        if (CanMergeWith(other) && controller != null && !controller.nonInteractableInventory)
        {
            MergeWith(other, controller);
        }
        else if (InventorySlot != null)
        {
            InventorySlot.DepositItemOnSlot(other);
        }
    }

    private bool CanMergeWith(InventoryAbstractItem other)
    {
        return IsMergable && other.IsMergable && Rarity < 4 && other.Rarity == Rarity
            && other.ItemType == ItemType && other.ItemName == ItemName;
    }

    /// <summary>
    /// The partner is removed first (a ball gives its chips to the new items beforehand); only
    /// when the removal went through does this item level up, so nothing is duplicated.
    /// </summary>
    private void MergeWith(InventoryAbstractItem other, InventoryController controller)
    {
        InventoryBall ball = other as InventoryBall;
        if (ball != null)
        {
            ReleaseBallChips(ball, controller);
        }
        controller.Remove(other, true, true);
        if (!other.removed)
        {
            other.StopMoving();
            return;
        }
        LevelUp(1);
        controller.SaveDataBase();
        SetInfoboxes();
    }

    /// <summary>
    /// ReleaseChips puts the ball's chips into new slots of the new item container; their ids are
    /// then saved in the new item list and taken off the ball.
    /// </summary>
    private static void ReleaseBallChips(InventoryBall ball, InventoryController controller)
    {
        List<string> chipIds = controller.GetBallChipIds(ball.ID);
        int count = chipIds.Count;
        if (count == 0)
        {
            return;
        }
        ball.ReleaseChips();
        List<InventorySlot> slots = controller.NewItemContainer.Slots;
        for (int i = Mathf.Max(0, slots.Count - count); i < slots.Count; i++)
        {
            controller.AddItemToDataContainer(slots[i].DepositItem, slots[i]);
        }
        chipIds.Clear();
    }

    /// <summary>
    /// Raises the rarity by levels (at most to 4) and writes every step to the save. An equipped
    /// item has its stats taken off and applied again, so the character gets the new values.
    /// </summary>
    public void LevelUp(int levels)
    {
        InventoryController controller = InventoryController.instance;
        if (controller != null && controller.nonInteractableInventory)
        {
            return;
        }
        bool reapply = controller != null && IsEquipped && levels > 0;
        if (reapply)
        {
            controller.RemoveStats(ID, ItemType);
        }
        for (int i = 0; i < levels && Rarity < 4; i++)
        {
            // LevelUpItem reads Rarity, so it runs before the view's rarity changes.
            if (controller != null)
            {
                controller.LevelUpItem(this);
            }
            Rarity++;
        }
        if (reapply)
        {
            controller.ApplyStats(ID, ItemType);
        }
        if (usesBorderColor)
        {
            SetBorderColor(Rarity, IsMergable);
        }
        if (usesIconColor)
        {
            SetIconColor(Rarity);
        }
    }

    /// <summary>
    /// Empties the item's slot and destroys the view, shrinking it first when animated.
    /// </summary>
    public void DestroyWithAnimation(bool animated)
    {
        if (removed)
        {
            return;
        }
        removed = true;
        moveAble = false;
        InventorySlot slot = InventorySlot;
        InventorySlot = null;
        if (slot != null && slot.DepositItem == this)
        {
            slot.SetDepositItem(null);
        }
        InventoryInputHandler input = InventoryInputHandler.instance;
        if (input != null && input.selectedItem == this)
        {
            input.selectedItem = null;
            if (InfoHandler.instance != null)
            {
                InfoHandler.instance.StopInfoRoutine();
            }
        }

        if (!animated)
        {
            Destroy(gameObject);
            return;
        }
        // Re-parented so a slot that deletes itself does not take the item along mid-animation.
        if (dragParent != null)
        {
            transform.SetParent(dragParent, true);
        }
        transform.DOScale(Vector3.zero, destroyDuration).OnComplete(() => Destroy(gameObject));
    }
    #endregion

    #region Moving
    /// <summary>
    /// Lifts the item onto the drag parent so it is drawn above the slots while it is carried.
    /// </summary>
    public void StartMoving()
    {
        if (removed)
        {
            return;
        }
        if (dragParent != null)
        {
            transform.SetParent(dragParent, true);
            transform.SetAsLastSibling();
        }
        SetBlocksRaycasts(false);
    }

    /// <summary>
    /// Puts the item back into its current slot (the new one after a deposit).
    /// </summary>
    public void StopMoving()
    {
        if (removed)
        {
            return;
        }
        SetBlocksRaycasts(true);
        if (ParentAfterDrop != null)
        {
            transform.SetParent(ParentAfterDrop, false);
            transform.localPosition = Vector3.zero;
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (!moveAble || removed)
        {
            return;
        }
        dragging = true;
        StartMoving();
        if (InfoHandler.instance != null)
        {
            InfoHandler.instance.StopInfoRoutine();
        }
        if (InventoryInputHandler.instance != null)
        {
            InventoryInputHandler.instance.movingItemChanged?.Invoke(this);
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (dragging)
        {
            transform.position = eventData.position;
        }
    }

    /// <summary>
    /// Runs after the slot's OnDrop, so a successful drop has already deposited the item.
    /// </summary>
    public void OnEndDrag(PointerEventData eventData)
    {
        if (!dragging)
        {
            return;
        }
        dragging = false;
        StopMoving();
        if (InventoryInputHandler.instance != null)
        {
            InventoryInputHandler.instance.movingItemChanged?.Invoke(null);
        }
    }

    private void SetBlocksRaycasts(bool value)
    {
        if (canvasGroup == null)
        {
            canvasGroup = GetComponent<CanvasGroup>();
        }
        if (canvasGroup != null)
        {
            canvasGroup.blocksRaycasts = value;
        }
    }
    #endregion

    #region Info boxes
    /// <summary>
    /// Screens without the inventory input (character selection) show the info box here; in the
    /// inventory InventoryInputHandler.SetSelectedSlot does it.
    /// </summary>
    public void Selected()
    {
        if (InventoryInputHandler.instance == null)
        {
            SetInfoboxes();
        }
    }

    /// <summary>
    /// Fills the primary info box with this item, places it beside the item and shows it after
    /// the hold delay; the compare box is hidden.
    /// </summary>
    public void SetInfoboxes()
    {
        InfoHandler info = InfoHandler.instance;
        if (info == null || removed)
        {
            return;
        }
        info.useCompare = false;
        info.ToggleCompareBoxVisibility(false);
        info.ToggleInfoBoxVisibility(false);
        ShowIn(info.InfoBox);
        info.SetInfoboxPositionToItem(transform);
        info.RestartInfoRoutine();
    }

    /// <summary>
    /// Called on the carried item when the selection changes: the primary box shows this item,
    /// the compare box the item under it.
    /// </summary>
    public void UpdateInfoboxes()
    {
        InfoHandler info = InfoHandler.instance;
        if (info == null || removed)
        {
            return;
        }
        InventoryAbstractItem selected = InventoryInputHandler.instance != null ? InventoryInputHandler.instance.selectedItem : null;
        info.useCompare = selected != null && selected != this && info.CompareInfoBox != null;
        if (info.useCompare)
        {
            selected.ShowIn(info.CompareInfoBox);
        }
        info.ToggleInfoBoxVisibility(false);
        info.ToggleCompareBoxVisibility(false);
        ShowIn(info.InfoBox);
        info.SetInfoboxPositionToItem(transform);
        info.RestartInfoRoutine();
    }

    /// <summary>
    /// Ends the comparison after a drop; the primary box goes back to this item unless it was
    /// merged away.
    /// </summary>
    public void ResetPrimaryInfobox()
    {
        InfoHandler info = InfoHandler.instance;
        if (info == null)
        {
            return;
        }
        info.useCompare = false;
        info.ToggleCompareBoxVisibility(false);
        if (!removed)
        {
            ShowIn(info.InfoBox);
            info.SetInfoboxPositionToItem(transform);
        }
    }

    private void ShowIn(InfoBox box)
    {
        if (box != null)
        {
            box.SetContent(ItemName, Rarity, Description, IsMergable);
        }
    }
    #endregion

    #region Colours
    /// <summary>
    /// Shows the merge highlight in the colour of the given rarity; 0 turns it off.
    /// </summary>
    public void SetHighlightColor(int rarity)
    {
        if (highlightImage == null)
        {
            return;
        }
        highlightImage.enabled = rarity > 0;
        if (rarity > 0)
        {
            highlightImage.color = RarityColor(rarity);
        }
    }

    /// <summary>
    /// Border in the rarity colour; items that cannot merge get the unique colour.
    /// </summary>
    protected void SetBorderColor(int rarity, bool isMergable)
    {
        usesBorderColor = true;
        if (borderImage != null)
        {
            borderImage.color = RarityColor(isMergable ? rarity : InfoBox.UniqueColorIndex);
        }
    }

    protected void SetIconColor(int rarity)
    {
        usesIconColor = true;
        if (iconImage != null)
        {
            iconImage.color = RarityColor(rarity);
        }
    }

    private static Color RarityColor(int rarity)
    {
        return InfoHandler.instance != null ? InfoHandler.instance.GetRarityColor(rarity) : Color.white;
    }
    #endregion
}
