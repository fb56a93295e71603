/*
 * Drives one shop slot: it displays the item for sale, shows and hides its info popup, and buys
 * the item with stage coins. Shortly after Start it passes itself to ShopHandler.GiveMeAItem.
 * SetSellingItem loads an item into the slot: it stores the item's data, tints and sizes the
 * sprite by rarity and kind, and animates it rising to its rest position before a looping float.
 * BuyItem spends the cost, hands the item to ShopHandler and the inventory, saves, then requests a
 * replacement for this same slot and refreshes the popup.
 */
using DG.Tweening;
using FMODUnity;
using UnityEngine;

public class VendingMachine : MonoBehaviour
{
    [SerializeField]
    private SpriteRenderer spriteRenderer;

    [SerializeField]
    private SpriteRenderer chipBack;

    [SerializeField]
    private SpriteRenderer ballChipBack;

    [SerializeField]
    protected RarityColors rarityColors;

    [SerializeField]
    private EventReference _changeInventorySound;

    [SerializeField]
    private EventReference _buyItemSound;

    [SerializeField]
    private EventReference _notEnoughMoneySound;

    //Private variables for item info
    private string _itemDescription;
    private string _itemId;
    private string _itemName;
    private int _itemCost;
    private int _itemRarity;
    private bool _isMergable;
    private Sprite _itemSprite;
    private ItemEnum _itemEnum;

    [SerializeField]
    private Vector3 popupOffset;

    [SerializeField]
    private Vector3 floatDestination;

    private Vector3 previousPosition;

    private void Start()
    {
        // The sprite's starting world position is the rest point each new item rises back to. It
        // is captured before any tween runs, so float offsets do not build up.
        previousPosition = spriteRenderer.transform.position;
        // The first item request runs 0.2 s later instead of during Start.
        Invoke("DelayedShopfill", 0.2f);
    }

    private void DelayedShopfill()
    {
        ShopHandler.instance.GiveMeAItem(this);
    }

    public void SetSellingItem(string itemName, int rarity, int cost, Sprite icon, string description, string id, ItemEnum itemEnum, bool isMergable)
    {
        RuntimeManager.PlayOneShot(_changeInventorySound, transform.position);
        _itemRarity = rarity;

        _itemName = itemName;
        _itemCost = cost;
        _itemSprite = icon;
        _itemDescription = description;
        _itemId = id;
        _itemEnum = itemEnum;
        _isMergable = isMergable;

        spriteRenderer.sprite = _itemSprite;
        // rarity indexes rarityColors.colors, so it must lie inside that array; ball items
        // override this tint with white below.
        spriteRenderer.color = rarityColors.colors[rarity];

        // Each new item drops one unit and tweens back to previousPosition over 0.5 s. DOKill
        // first stops the previous float loop and any rise still running, so the tweens do not
        // fight over the position.
        spriteRenderer.transform.position = spriteRenderer.transform.position - Vector3.up;

        spriteRenderer.transform.DOKill();
        spriteRenderer.transform.DOMove(previousPosition, 0.5f).OnComplete(DoFloating);

        // Balls are shown untinted, with no backing, at full size. Ball chips and chips each show
        // their own backing and shrink to 0.75. Any other kind has no backing and stays at full
        // size.
        switch (itemEnum)
        {
            case ItemEnum.Ball:
                spriteRenderer.color = Color.white;
                chipBack.gameObject.SetActive(false);
                ballChipBack.gameObject.SetActive(false);
                SetItemScale(1f);
                break;
            case ItemEnum.BallChip:
                chipBack.gameObject.SetActive(false);
                ballChipBack.gameObject.SetActive(true);
                SetItemScale(0.75f);
                break;
            case ItemEnum.Chip:
                chipBack.gameObject.SetActive(true);
                ballChipBack.gameObject.SetActive(false);
                SetItemScale(0.75f);
                break;
            default:
                chipBack.gameObject.SetActive(false);
                ballChipBack.gameObject.SetActive(false);
                SetItemScale(1f);
                break;
        }
    }

    private void SetItemScale(float scale)
    {
        Vector3 sc = Vector3.one * scale;
        spriteRenderer.transform.localScale = sc;
    }

    private void DoFloating()
    {
        // Loops forever (-1) in local space between the rest position and floatDestination, 2 s
        // each way, until the next DOKill in SetSellingItem.
        spriteRenderer.transform.DOLocalMove(floatDestination, 2f).SetLoops(-1, LoopType.Yoyo);
    }

    public void ShowInfo()
    {
        // The cost is passed as text, and the popup is placed at popupOffset from the machine
        // rather than from the sprite.
        ShopInfoPopUp.Instance.ShowPopup(_itemName, _itemRarity, _itemDescription, _itemCost.ToString(), transform.position + popupOffset, _isMergable);
    }

    public void HideInfo()
    {
        ShopInfoPopUp.Instance.HidePopup();
    }

    public void BuyItem()
    {
        // Coins must cover the full cost. With 10 coins, an item costing 10 is bought; one costing
        // 11 only plays the not-enough-money sound.
        if (((StageController)AbstractStageController.Instance).Coins >= _itemCost)
        {
            RuntimeManager.PlayOneShot(_buyItemSound, transform.position);
            ((StageController)AbstractStageController.Instance).AddCoins(-_itemCost);
            ShopHandler.instance.PutItemToNewItems(_itemId, _itemEnum);
            InventoryController.instance.LoadNewItems();
            ((StageController)AbstractStageController.Instance).Save();
            ShopHandler.instance.GiveMeAItem(this);
            ShowInfo();
        }
        else
        {
            RuntimeManager.PlayOneShot(_notEnoughMoneySound, transform.position);
        }
    }
}
