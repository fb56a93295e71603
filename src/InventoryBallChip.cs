/*
 * Inventory item for a ball chip; after the shared setup it tints its icon by rarity.
 */
using UnityEngine;
using UnityEngine.UI;

public class InventoryBallChip : InventoryAbstractItem
{
    public override void Init(string name, int rarity, Sprite icon, ItemEnum itemType, string itemId, string description, Transform dragParent, bool isMergable)
    {
        base.Init(name, rarity, icon, itemType, itemId, description, dragParent, isMergable);
        SetIconColor(rarity);
    }
}
