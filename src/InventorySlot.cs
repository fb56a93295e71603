/*
 * Drop target and selectable cell for inventory items. While an item is dragged, the input
 * handler's movingItemChanged event lets each slot highlight itself if it accepts the item's type,
 * or disable its button if not; everything resets when the drag ends. A drop or a direct
 * DepositItemOnSlot call places the item here, swapping with the current occupant when the other
 * slot can take it. SetDepositItem keeps the parent container told of items entering and leaving.
 * Selection is passed to the input handler and to the held item.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InventorySlot : MonoBehaviour, IDropHandler, ISelectHandler
{
    [field: SerializeField] public List<ItemEnum> AcceptableTypes { get; set; }
    public InventoryContainer InventoryContainerParent { get; set; }

    [SerializeField] private Transform slotTransform;
    public Action<InventoryAbstractItem> OnItemDeposit;
    [field: SerializeField] public bool EquipmentSlot { get; private set; }

    [SerializeField] private Sprite normal;
    [SerializeField] private Sprite highLight;
    
    private Image image;


    [SerializeField] private EventReference s_PlaceItem;
    
    public InventoryAbstractItem DepositItem { get; set; }
    public InventorySlotType SlotType { get; set; }

    private void Start()
    {
        image = GetComponent<Image>();

        // Subscribing in Start and unsubscribing in OnDestroy keeps a destroyed slot from being
        // called back by the input handler.
        if (InventoryInputHandler.instance != null)
        {
            InventoryInputHandler.instance.movingItemChanged +=
                CheckMovingItemCompatibility;
        }
    }

    private void OnDestroy()
    {
        if (InventoryInputHandler.instance != null)
        {
            InventoryInputHandler.instance.movingItemChanged -= CheckMovingItemCompatibility;
        }
    }

    private void CheckMovingItemCompatibility(InventoryAbstractItem movingItem)
    {
        // dragItem is not null, highlight compatible slots 
        if (movingItem != null)
        {
            // if moving item type not accepted => "Invisible"
            if (!AcceptableTypes.Contains(movingItem.ItemType))
            {
                // A non-interactable button cannot be clicked or navigated to; it is re-enabled
                // only when the drag stops.
                GetComponent<Button>().interactable = false;    
                image.sprite = normal;
            }
            else
            {
                // highlight slot
                image.sprite = highLight;
            }
        }

        // stopped dragItem, reset
        else
        {
            // Reset SlotImage    
            GetComponent<Button>().interactable = true;
            image.sprite = normal;
        }
    }

    public void DepositItemOnSlot(InventoryAbstractItem newItem)
    {
        // Dropping an item onto its own slot, a null item, or a type this slot does not accept
        // does nothing.
        if (newItem != DepositItem && newItem != null && AcceptableTypes.Contains(newItem.ItemType))
        {
            RuntimeManager.PlayOneShot(s_PlaceItem);
            // new item can be placed on same type -> switch items around
            if (DepositItem != null && newItem.InventorySlot != null
                && newItem.InventorySlot.AcceptableTypes.Contains(DepositItem.ItemType))
            {
                // The occupant is unequipped when its new home is not an equipment slot, then sent
                // to the incoming item's old parent and slot.
                if (!newItem.InventorySlot.EquipmentSlot)
                {
                    DepositItem.UnEquip();
                }
                
                DepositItem.Deposit(newItem.ParentAfterDrop, newItem.InventorySlot);
            } else if (DepositItem == null && newItem.InventorySlot != null)
            {
                // remove item from old slot
                newItem.InventorySlot.SetDepositItem(null);
            } else if (DepositItem != null
                       && (newItem.InventorySlot == null
                           || !newItem.InventorySlot.AcceptableTypes.Contains(DepositItem.ItemType)))
            {
                // Swap refused because there is no other slot or it cannot take the current item;
                // both items stay where they are.
                return;
            }

            // Reached for a swap, for a move into an empty slot, or for an item with no previous
            // slot entering an empty slot.
            newItem.Deposit(slotTransform, this);
        }
    }

    /// <summary>
    /// Container notifications follow the transition. Empty to filled raises enter, filled to empty
    /// raises leave, and replacement raises leave for the old item and then enter for the new one.
    /// Empty to empty raises nothing, while OnItemDeposit fires on every call, including with null.
    /// </summary>
    public virtual void SetDepositItem(InventoryAbstractItem newItem)
    {
        if (InventoryContainerParent != null)
        {
            if (newItem != null && DepositItem == null)
            {
                InventoryContainerParent.ItemEnterContainer(newItem);
            }
            else if (newItem == null && DepositItem != null)
            {
                InventoryContainerParent.ItemLeaveContainer(DepositItem);
            }
            else if (newItem != null && DepositItem != null)
            {
                InventoryContainerParent.ItemLeaveContainer(DepositItem);
                InventoryContainerParent.ItemEnterContainer(newItem);
            }
        }

        DepositItem = newItem;
        OnItemDeposit?.Invoke(newItem);
    }

    public void OnDrop(PointerEventData eventData)
    {
        // EventHandler is attached to object which GameObject is dragged
        InventoryAbstractItem iItem = eventData.pointerDrag.GetComponent<InventoryAbstractItem>();

        // pointerDrag is the dragged object; only items flagged moveAble are accepted.
        if (iItem != null && iItem.moveAble)
        {
            DepositItemOnSlot(iItem);
        }
    }

    // select without mouse like from the container or controller
    protected virtual void SelectEffect()
    {
        if(InventoryInputHandler.instance != null)
            InventoryInputHandler.instance.SetSelectedSlot(this);

        // An occupied slot lets its item run Selected; an empty slot hides the info box.
        if (DepositItem != null)
        {
            DepositItem.Selected();
        }
        else
        {
            InfoHandler.instance.ToggleInfoBoxVisibility(false);
        }
    }

    public void Select()
    {
        // Sets the EventSystem selection to this slot and then runs the effect directly.
        EventSystem.current.SetSelectedGameObject(gameObject);
        SelectEffect();
    }

    public void OnSelect(BaseEventData eventData)
    {
        SelectEffect();
    }
}
