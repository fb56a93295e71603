/*
 * Slot in the new-item list that scrolls itself into view when selected and removes itself once
 * its item leaves.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NewItemSlot : InventorySlot
{
    private ScrollViewCenter _scrollviewCenter;

    public ScrollViewCenter ScrollviewCenter
    {
        get
        {
            return _scrollviewCenter;
        }
        set
        {
            _scrollviewCenter = value;
        }
    }

    protected override void SelectEffect()
    {
        base.SelectEffect();
        if (_scrollviewCenter != null)
        {
            _scrollviewCenter.SelectItem(gameObject.GetComponent<RectTransform>());
        }
    }

    public override void SetDepositItem(InventoryAbstractItem newItem)
    {
        // Emptying removes this slot from its parent container's list and destroys it after 0.1
        // seconds. The base update still runs, so the container is told the item left.
        if (newItem == null)
        {
            InventoryController.instance.DelayedSetSelected();
            transform.parent.GetComponent<InventoryContainer>().Slots.Remove(this);
            Destroy(this.gameObject, 0.1f);
        }
        
        base.SetDepositItem(newItem);
    }
    
}
