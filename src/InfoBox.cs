using TMPro;
using UnityEngine;

/// <summary>
/// Info panel for an inventory item: name, rarity text in the rarity colour, and description.
/// InfoHandler places it and switches it on and off.
/// </summary>
public class InfoBox : MonoBehaviour
{
    /// <summary>
    /// Index of the colour used for items that cannot merge ("unique").
    /// </summary>
    public const int UniqueColorIndex = 5;

    [SerializeField] private TMP_Text itemNameText;
    [SerializeField] private TMP_Text itemRarityText;
    [SerializeField] private TMP_Text itemDescriptionText;

    public void SetContent(string itemName, int rarity, string description, bool isMergable)
    {
        if (itemNameText != null)
        {
            itemNameText.text = itemName;
        }
        if (itemRarityText != null)
        {
            itemRarityText.text = ShopHandler.RarityToText(isMergable ? rarity : -1);
            if (InfoHandler.instance != null)
            {
                itemRarityText.color = InfoHandler.instance.GetRarityColor(isMergable ? rarity : UniqueColorIndex);
            }
        }
        if (itemDescriptionText != null)
        {
            itemDescriptionText.text = description;
        }
    }
}
