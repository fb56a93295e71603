using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Row or grid of inventory slots built from a slot prefab. The slots are direct children of the
/// container, get its slot type and report items entering and leaving.
/// </summary>
public class InventoryContainer : MonoBehaviour
{
    [SerializeField] private InventorySlot slotPrefab;
    [Tooltip("Save list the slots stand for; NewItemSlot and InventoryBallChipSlot prefabs set their own.")]
    [SerializeField] private InventorySlotType slotType = InventorySlotType.CHIP;

    public List<InventorySlot> Slots { get; private set; } = new List<InventorySlot>();

    /// <summary>
    /// Replaces any earlier slots (and the items in them) with slotCount empty slots.
    /// </summary>
    public virtual void Init(int slotCount)
    {
        foreach (InventorySlot slot in Slots)
        {
            if (slot != null)
            {
                slot.gameObject.SetActive(false);
                Destroy(slot.gameObject);
            }
        }
        Slots.Clear();
        for (int i = 0; i < slotCount; i++)
        {
            CreateSlot();
        }
    }

    /// <summary>
    /// Appends one slot and deposits item into it.
    /// </summary>
    public InventorySlot AddSlot(InventoryAbstractItem item)
    {
        InventorySlot slot = CreateSlot();
        if (item != null)
        {
            item.Deposit(slot.transform, slot);
        }
        return slot;
    }

    /// <summary>
    /// Called by a slot of this container when it gets an item; a hook for containers that react.
    /// </summary>
    public virtual void ItemEnterContainer(InventoryAbstractItem item)
    {
    }

    /// <summary>
    /// Called by a slot of this container when its item leaves or is replaced.
    /// </summary>
    public virtual void ItemLeaveContainer(InventoryAbstractItem item)
    {
    }

    protected virtual InventorySlotType GetSlotType(InventorySlot slot)
    {
        if (slot is NewItemSlot)
        {
            return InventorySlotType.NEW;
        }
        if (slot is InventoryBallChipSlot)
        {
            return InventorySlotType.BALL_CHIP;
        }
        return slotType;
    }

    private InventorySlot CreateSlot()
    {
        InventorySlot slot = Instantiate(slotPrefab, transform);
        slot.SlotType = GetSlotType(slot);
        slot.InventoryContainerParent = this;
        Slots.Add(slot);
        return slot;
    }
}
