/*
 * Inventory item for a chip; once the shared setup has run, it tints its icon by rarity.
 */
using UnityEngine;

public class InventoryChip : InventoryAbstractItem
{
    public override void Init(string name, int rarity, Sprite icon, ItemEnum itemType, string itemId, string description, Transform dragParent, bool isMergable)
    {
        base.Init(name, rarity, icon, itemType, itemId, description, dragParent, isMergable);
        SetIconColor(rarity);
    }
}
