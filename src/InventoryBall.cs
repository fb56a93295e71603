/*
 * Inventory entry for a ball that shows how many chip slots it has and how many are filled. The
 * mini slot view is hidden while the ball is equipped and refreshed when it is unequipped.
 */
using System.Collections.Generic;
using UnityEngine;

public class InventoryBall : InventoryAbstractItem
{
    [SerializeField] private MiniChipSlotsView miniSlotView;
    
    public override void Init(string name, int rarity, Sprite icon, ItemEnum itemType, string itemId, string description, Transform dragParent, bool isMergable)
    {
        base.Init(name, rarity, icon, itemType, itemId, description, dragParent, isMergable);
        //set color for icon border
        SetBorderColor(rarity, IsMergable); 

        // Without an inventory controller there is no chip data, so the mini view is hidden rather
        // than filled.
        if (InventoryController.instance != null)
        {
            miniSlotView.Init(InventoryController.instance.GetMaxBallChipCount(itemId),
                InventoryController.instance.GetCurrentPlacedBallChipCount(itemId));
        }
        else
        {
            miniSlotView.gameObject.SetActive(false);
        }
    }

    public override void Equip()
    {
        base.Equip();
        miniSlotView.gameObject.SetActive(false);
    }

    /// <summary>
    /// Removes the stats of every chip on this ball, then adds each chip item the controller builds
    /// for the ball to the new-item container.
    /// </summary>
    public void ReleaseChips()
    {
        foreach (string chipId in InventoryController.instance.GetBallChipIds(ID))
        {
            InventoryController.instance.RemoveStats(chipId, ItemEnum.BallChip);
        }

        List<InventoryBallChip> slots = InventoryController.instance.InitBallChipsForBall(ID);
        foreach (InventoryBallChip chip in slots)
        {
            InventoryController.instance.NewItemContainer.AddSlot(chip);
        }
        
    }

    public override void UnEquip()
    {
        base.UnEquip();
        miniSlotView.gameObject.SetActive(true);
        miniSlotView.Init(InventoryController.instance.GetMaxBallChipCount(ID),
            InventoryController.instance.GetCurrentPlacedBallChipCount(ID));
    }
}
