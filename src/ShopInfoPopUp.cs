/*
 * Singleton popup that shows a shop item's name, rarity, description and cost at a given position,
 * starting hidden; ShowPopup fills it and activates it, HidePopup deactivates it.
 */
using TMPro;
using UnityEngine;

public class ShopInfoPopUp : MonoBehaviour {
    public static ShopInfoPopUp Instance { get; private set; }

    [SerializeField] private TMP_Text itemNameText;
    [SerializeField] private TMP_Text itemRarityText;
    [SerializeField] private TMP_Text itemDescriptionText;
    [SerializeField] private TMP_Text itemCostText;
    [SerializeField] protected RarityColors rarityColors;

    private void Awake() {
        // A second copy destroys itself, so Instance keeps the first.
        if (Instance != null && Instance != this) {
            Destroy(gameObject);
        } else {
            Instance = this;
        }
        gameObject.SetActive(false);
    }

    public void ShowPopup(string itemName, int itemRarity, string itemDescription, string itemCost, Vector3 position, bool isMergable) {
        transform.position = position;
        itemNameText.text = itemName;
        // Non-mergeable items show rarity -1 and colour index 5; mergeable ones need itemRarity as
        // a valid colors index.
        itemRarityText.text = ShopHandler.RarityToText(isMergable ? itemRarity : -1);
        itemRarityText.color = isMergable ? rarityColors.colors[itemRarity] : rarityColors.colors[5];

        itemDescriptionText.text = itemDescription;
        itemCostText.text = itemCost;

        gameObject.SetActive(true);
    }

    public void HidePopup() {
        gameObject.SetActive(false);
    }
}
