/*
 * Container for new items; after the base Init it hands each of the first slotCount slots the
 * shared scroll centering helper.
 */
using UnityEngine;

public class NewItemContainer : InventoryContainer
{
    
    [SerializeField] private ScrollViewCenter scrollviewCenter;

    public override void Init(int slotCount)
    {
        base.Init(slotCount);
        for (int i = 0; i < slotCount; i++)
        {
            Slots[i].GetComponent<NewItemSlot>().ScrollviewCenter = scrollviewCenter;
        }
    }
}
