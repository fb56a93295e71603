using System;
using UnityEngine;

/// <summary>
/// Handle the visual shake of gum machine item and the player entering trigger. 
/// Once triggered, the capsule is frozen, unable to be interacted (given a trigger) and the gum pop-up is played.
/// </summary>
[SelectionBase]
public class GumMachineCapsule : MonoBehaviour
{
    [SerializeField] private string unlockEntry;
    [SerializeField] private ItemEnum itemType;
    [SerializeField] private SpriteRenderer itemRenderer;
    [SerializeField] private SpriteRenderer bottomCapsuleRenderer;

    [SerializeField] private GameObject ballChipBackground;
    [SerializeField] private GameObject chipBackground;
    [SerializeField] private GameObject interactable;

    // caches
    Rigidbody2D rb;

    // actions
    public Action<GumMachineCapsule> OnPickup;

    public string UnlockEntry
    {
        get => unlockEntry;
    }

    public ItemEnum ItemType
    {
        get => itemType;
    }

    public SpriteRenderer ItemRenderer
    {
        get => itemRenderer;
    }

    public SpriteRenderer BottomCapsuleRenderer
    {
        get => bottomCapsuleRenderer;
    }

    #region Main Methods
    /// <summary>
    /// Setup the capsule data and visuals. This will also enable the item type background
    /// </summary>
    public void Init(Sprite itemSprite, Sprite bottomSprite, string entry, ItemEnum itemType)
    {
        // setup data
        itemRenderer.sprite = itemSprite;
        bottomCapsuleRenderer.sprite = bottomSprite;
        unlockEntry = entry;
        this.itemType = itemType;

        // setup background based on item type
        switch (itemType)
        {
            case ItemEnum.BallChips:
                // Only BallChips and Chips get a background, and nothing here turns one off, so a
                // reused capsule keeps any background enabled by an earlier Init.
                ballChipBackground.SetActive(true);
                break;
            case ItemEnum.Chips:
                chipBackground.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// Add force and torque to visually make the gum capsule shake happily.
    /// </summary>
    public void AddShake(Vector2 force, float torque)
    {
        // tries to cache once
        if (rb == null)
        {
            // Cached on first shake, so ReleaseCapsule relies on AddShake having run at least
            // once; otherwise rb is still null there.
            rb = GetComponent<Rigidbody2D>();
        }

        // Impulse mode applies the whole force in one step, so calling this every physics step (as
        // SwirlForce does) keeps adding upward kicks.
        rb.AddForce(force, ForceMode2D.Impulse);
        rb.AddTorque(torque, ForceMode2D.Impulse);
    }

    /// <summary>
    /// This is called by the capsule itself after the animation to signify that the capsule has detached and popped out.
    /// Capsule is moved to the front visually, stopped physically and invoke a toggling call to allow the player to interact.
    /// </summary>
    public void ReleaseCapsule()
    {
        // stop moving
        rb.velocity = Vector2.zero;

        // straighten back angle visually
        transform.localEulerAngles = Vector3.zero;

        // bring all visuals to the front
        SpriteRenderer[] sprites = GetComponentsInChildren<SpriteRenderer>();
        foreach (var sprite in sprites)
        {
            // Raising by 5 draws the released capsule above the capsules still in the machine;
            // calling this twice raises it by 10.
            sprite.sortingOrder += 5;
            // Dropping mask interaction lets the capsule show outside the machine's sprite mask
            // once it has popped out.
            sprite.maskInteraction = SpriteMaskInteraction.None;
        }

        // don't shake, actively stay still and press the button to interact
        gameObject.layer = LayerMask.NameToLayer("Default");
        // Moving off its old layer is what lets it stop receiving the swirl shake, and frozen
        // rotation keeps it upright when pushed.
        rb.constraints = RigidbodyConstraints2D.FreezeRotation;

        // invoke interactable for a bit so the player can see the contents inside the capsule.
        Invoke(nameof(ActivateInteractable), 0.75f);
    }

    /// <summary>
    /// Activate the trigger and allow the player to push this gum machine capsule.
    /// </summary>
    private void ActivateInteractable()
    {
        interactable.SetActive(true);
    }

    /// <summary>
    /// Called to fire the OnPickup action and disable the trigger. This is only called when the player wishes to interact with it.
    /// </summary>
    public void OpenPopup()
    {
        SpriteRenderer[] sprites = GetComponentsInChildren<SpriteRenderer>();
        foreach (var sprite in sprites)
        {
            // Moving every child sprite to the UI sorting layer keeps the capsule above the world
            // while the popup plays.
            sprite.sortingLayerName = "UI";
        }

        interactable.SetActive(false);
        // The trigger is turned off before the callback, so a second overlap cannot fire OnPickup
        // again for the same capsule.
        OnPickup?.Invoke(this);
    }
    #endregion
}
