using UnityEngine;

/// <summary>
/// The backpack: its slots stand for the saved storage list.
/// </summary>
public class InventoryBackPackContainer : InventoryContainer
{
    /// <summary>
    /// Builds maxItemCount slots, or usedCount when the save holds more items than that, so every
    /// saved item gets a slot.
    /// </summary>
    public void Init(int maxItemCount, int usedCount)
    {
        Init(Mathf.Max(maxItemCount, usedCount));
    }

    protected override InventorySlotType GetSlotType(InventorySlot slot)
    {
        return InventorySlotType.BACKPACK;
    }
}
