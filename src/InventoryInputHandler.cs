/*
 * Turns inventory input actions into selecting, carrying, merging and quick-equipping items, and
 * keeps the on-screen button prompts in step. SetSelectedSlot runs as the cursor lands on a slot
 * and caches that slot, its item, a merge candidate and a quick-equip slot, which the button
 * handlers later read. MoveButton switches between picking up the selected item and dropping the
 * carried one on the selected item or slot; itemOnMove and movingItem track the carried item and
 * are cleared by CancelMovement, DeselectAll and ControlsChanged. Every handler returns early
 * while blockInputs is set, and movingItemChanged gets the item on pickup and null when MoveButton
 * drops it or CancelMovement puts it back.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Settings;


public class InventoryInputHandler : MonoBehaviour
{
    /// <summary>
    /// Added to the carried item's position so it sits apart from the slot under it, both on pickup
    /// and each time the selection moves.
    /// </summary>
    [SerializeField] private Vector3 movingItemOffset;
    
    public Vector2 MousePosition { get; private set; }

    /// <summary>
    /// Set in Awake only when still null, so the first instance keeps the reference and later ones
    /// never replace it.
    /// </summary>
    public static InventoryInputHandler instance;

    /// <summary>
    /// selectedItem is the item in the selected slot and is null on an empty slot; movingItem is
    /// set only while a move is active.
    /// </summary>
    public InventoryAbstractItem selectedItem, movingItem;
    private InventorySlot selectedSlot;

    public bool itemOnMove;
    /// <summary>
    /// Read by InsertButton; set when the selection is an unequipped KeyBlade, or while a KeyBlade
    /// is being carried.
    /// </summary>
    public bool canOpenInsertWindow;

    public Action<InventoryAbstractItem> movingItemChanged;

    public bool blockInputs;

    /// <summary>
    /// Both are cached by SetSelectedSlot and used later by the merge and quick-equip handlers.
    /// </summary>
    private InventoryAbstractItem mergableItem;
    private InventorySlot quickEquipSlot;

    [SerializeField]
    private MenuTapController menuTapController;

    private void Awake()
    {
        if (instance == null)
            instance = this;
    }

    private void Start()
    {
        // Subscribing in Start needs DeviceManager.instance to exist by then; any device change
        // then aborts a move through ControlsChanged.
        DeviceManager.instance.controlSchemaChanged += ControlsChanged;
    }

    public void SetBlockInputs(bool value)
    {
        blockInputs = value;
    }

    public void SetSelectedSlot(InventorySlot slot)
    {
        selectedSlot = slot;
        selectedItem = slot.DepositItem;
        if (movingItem)
        {
            // While carrying, the item follows the selection: it is placed at the new slot plus
            // the offset, so an offset of (0, 10, 0) puts it 10 units above the slot.
            movingItem.transform.position = selectedSlot.transform.position + movingItemOffset;
            movingItem.UpdateInfoboxes();
            // The null-conditional makes an empty slot count as not a KeyBlade, so the Insert
            // prompt shows only when hovering an unequipped KeyBlade or carrying any KeyBlade.
            if ((selectedItem?.ItemType == ItemEnum.KeyBlade && !selectedItem.IsEquipped) || movingItem?.ItemType == ItemEnum.KeyBlade)
                canOpenInsertWindow = true;
            else
                canOpenInsertWindow = false;

            ButtonSuggestionHandler.instance.ActivateInsert(canOpenInsertWindow);
        }
        else if (selectedItem != null)
        {
            selectedItem.SetInfoboxes();
            if (selectedItem.ItemType == ItemEnum.KeyBlade && !selectedItem.IsEquipped)
                canOpenInsertWindow = true;
            else
                canOpenInsertWindow = false;

            ButtonSuggestionHandler.instance.ActivateExtrude(canOpenInsertWindow);

            // This reduces to canOpenInsertWindow or a closed insert window, so the merge and
            // quick-equip prompts keep their old state only when the window is open and the item
            // is not an insertable KeyBlade.
            if (canOpenInsertWindow || (!canOpenInsertWindow && !InsertWindow.instance.GetOpen()))
            {
                mergableItem = InventoryController.instance.FindMergable(selectedItem);
                // No merge is offered when the search returns no item or the selected item itself,
                // or when its rarity is 4.
                ButtonSuggestionHandler.instance.ActivateQuickMerge(mergableItem != null && mergableItem != selectedItem && selectedItem.Rarity != 4);

                if (!itemOnMove)
                {
                    quickEquipSlot = InventoryController.instance.FindQuickEquipSlot(selectedItem);
                    ButtonSuggestionHandler.instance.ActivateQuickEquip(quickEquipSlot != null);
                }
            }
        }
        else
        {
            // Empty slot: the highlight and info routine stop, and the extrude and quick-equip
            // prompts are turned off.
            InventoryController.instance.TurnHighlightOff();
            InfoHandler.instance.StopInfoRoutine();
            canOpenInsertWindow = false;
            ButtonSuggestionHandler.instance.ActivateExtrude(false);
            ButtonSuggestionHandler.instance.ActivateQuickEquip(false);
        }
    }

    public void MousePositionInput(InputAction.CallbackContext context)
    {
        if (blockInputs) return;
        MousePosition = context.ReadValue<Vector2>();
    }

    public void MoveButton(InputAction.CallbackContext context)
    {
        if (blockInputs) return;

        // Checking performed makes each press act once, not again on the started or canceled
        // phases.
        if(context.performed)
        {
            // Pickup: the prompts switch to accept/cancel, and subscribers are told of the item
            // before it starts moving and is offset.
            if (!itemOnMove && selectedItem != null)
            {
                ButtonSuggestionHandler.instance.AcceptCancel(true);
                ButtonSuggestionHandler.instance.ActivateExtrude(false);
                ButtonSuggestionHandler.instance.MoveRemove(false);
                itemOnMove = true;
                movingItem = selectedItem;
                movingItemChanged?.Invoke(movingItem);
                movingItem.StartMoving();
                movingItem.transform.position += movingItemOffset;
            }
            else if (itemOnMove)
            {
                if (selectedItem != null)
                {
                    // Dropping back on itself just stops the move.
                    if (selectedItem == movingItem)
                    {
                        movingItem.StopMoving();
                    }
                    else if (movingItem.IsMergable && movingItem.ItemName.Equals(selectedItem.ItemName) &&
                        movingItem.Rarity == selectedItem.Rarity && selectedItem.Rarity < 4 && movingItem.ItemType == selectedItem.ItemType)
                    {
                        // Merge case: same name, rarity and type, with rarity below 4, so two
                        // rarity-2 items qualify but rarity-4 items never do; StopMoving is not
                        // called here.
                        selectedItem.PlaceItemOnThis(movingItem);
                    }
                    else
                    {
                        // Any other item: the carried item is placed on it and then stopped.
                        selectedItem.PlaceItemOnThis(movingItem);
                        movingItem.StopMoving();
                    }
                    movingItem.ResetPrimaryInfobox();
                }
                else if(selectedSlot != null)
                {
                    // Empty slot: the carried item is deposited there.
                    selectedSlot.DepositItemOnSlot(movingItem);
                    movingItem.StopMoving();
                    movingItem.ResetPrimaryInfobox();
                }
                // An equipped carried item closes the insert window.
                if (movingItem.IsEquipped) InsertWindow.instance.SetWindow(false);

                movingItemChanged?.Invoke(null);

                movingItem = null;
                itemOnMove = false;
                ButtonSuggestionHandler.instance.AcceptCancel(false);
                ButtonSuggestionHandler.instance.ActivateInsert(false);
                ButtonSuggestionHandler.instance.MoveRemove(true);
                // The selection is re-read from the slot after the drop, and the next line reads
                // its ItemType without a null check, so the slot is expected to hold an item.
                selectedItem = selectedSlot.DepositItem;
                // Here the extrude prompt checks IsBallEquiped by ID instead of the item's
                // IsEquipped flag.
                bool condition = selectedItem.ItemType == ItemEnum.KeyBlade && !InventoryController.instance.IsBallEquiped(selectedItem.ID);
                ButtonSuggestionHandler.instance.ActivateExtrude(condition);
                canOpenInsertWindow = condition;
                quickEquipSlot = InventoryController.instance.FindQuickEquipSlot(selectedItem);
                // Quick equip is offered unless the slot found for the item is the one it already
                // sits in.
                condition = quickEquipSlot != selectedItem.InventorySlot;
                ButtonSuggestionHandler.instance.ActivateQuickEquip(condition);
            }
        }
    }

    public void RemoveButton(InputAction.CallbackContext context)
    {
        if (blockInputs) return;

        if (context.performed && !itemOnMove)
        {
            InventoryController.instance.Remove(selectedItem, true, true);
        }
    }

    public void AcceptButton(InputAction.CallbackContext context)
    {
        if (blockInputs) return;

        if (context.performed)
        {
            
        }
    }

    public void InsertButton(InputAction.CallbackContext context)
    {
        if (blockInputs) return;

        if(context.performed)
        {
            // The window opens only for an unequipped selection, and the insert and extrude
            // prompts are hidden while it is open.
            if(canOpenInsertWindow && selectedItem != null && !selectedItem.IsEquipped)
            {
                InsertWindow.instance.SetWindow(true);
                ButtonSuggestionHandler.instance.ActivateInsert(false);
                ButtonSuggestionHandler.instance.ActivateExtrude(false);
            }
        }
    }

    public void QuickMergeButton(InputAction.CallbackContext context)
    {
        // Merging is refused while an item is carried.
        if (blockInputs || movingItem != null) return;

        if (context.performed)
        {
            InsertWindow.instance.SetWindow(false);
            CancelMovement();
            // These are the same conditions that turned the prompt on in SetSelectedSlot, checked
            // again now.
            if (selectedItem != null && selectedItem.Rarity != 4 && mergableItem != null && mergableItem != selectedItem && !InsertWindow.instance.GetOpen())
            {
                // The selected item is unequipped before it is placed on the merge target.
                selectedItem.UnEquip();
                mergableItem?.PlaceItemOnThis(selectedItem);
            }
            else
            {
                InventoryController.instance.SetSelectedItem();
            }
            // The candidate is cleared and the database is saved on both branches.
            mergableItem = null;
            InventoryController.instance.SaveDataBase();
        }
    }

    public void QuickEquipButton(InputAction.CallbackContext context)
    {
        if (blockInputs) return;

        if (context.performed)
        {
            // A free target slot gets the item right away; an occupied one starts a move instead.
            if (!itemOnMove && selectedItem != null && !selectedItem.IsEquipped && quickEquipSlot != null)
            {
                if (quickEquipSlot.DepositItem == null)
                {
                    if (selectedItem != null && !InsertWindow.instance.GetOpen())
                    {
                        quickEquipSlot.DepositItemOnSlot(selectedItem);
                        selectedItem.Equip();
                    }
                    // The slot is searched again after equipping, so the prompt stays on only when
                    // the item is not already in the slot found.
                    quickEquipSlot = InventoryController.instance.FindQuickEquipSlot(selectedItem);
                    if (quickEquipSlot != selectedItem.InventorySlot)
                    {
                        ButtonSuggestionHandler.instance.ActivateQuickEquip(true);
                    }
                    else
                    {
                        ButtonSuggestionHandler.instance.ActivateQuickEquip(false);
                    }

                    InventoryController.instance.SaveDataBase();
                }
                else
                {
                    if (selectedItem != null && !InsertWindow.instance.GetOpen())
                    {
                        ButtonSuggestionHandler.instance.AcceptCancel(true);
                        ButtonSuggestionHandler.instance.ActivateExtrude(false);
                        ButtonSuggestionHandler.instance.MoveRemove(false);
                        itemOnMove = true;
                        movingItem = selectedItem;
                        movingItemChanged?.Invoke(movingItem);
                        movingItem.StartMoving();
                        // The move starts with the item in hand and the target slot selected,
                        // leaving the drop to a later MoveButton press.
                        quickEquipSlot.Select();
                    }
                }
            }
        }
    }

    public void RightClickQuickEquip(InputAction.CallbackContext context)
    {
        if (blockInputs) return;

        if (context.performed)
        {
            // Only the free-slot path is handled here; an occupied target slot leads to no action.
            if(!itemOnMove && selectedItem != null && !selectedItem.IsEquipped && quickEquipSlot != null && quickEquipSlot.DepositItem == null)
            {
                if (selectedItem != null && !InsertWindow.instance.GetOpen())
                {
                    quickEquipSlot.DepositItemOnSlot(selectedItem);
                    selectedItem.Equip();
                }
                quickEquipSlot = InventoryController.instance.FindQuickEquipSlot(selectedItem);
                if (quickEquipSlot != selectedItem.InventorySlot)
                {
                    ButtonSuggestionHandler.instance.ActivateQuickEquip(true);
                }
                else
                {
                    ButtonSuggestionHandler.instance.ActivateQuickEquip(false);
                }

                InventoryController.instance.SaveDataBase();
            }
        }
    }

    /// <summary>
    /// A carried item is put back first, so no move is left without its item.
    /// </summary>
    public void DeselectAll()
    {
        CancelMovement();
        selectedSlot = null;
        selectedItem = null;
        movingItem = null;
    }

    public void CancelMovement()
    {
        // Does nothing unless a move is active; otherwise the item is stopped, the prompts are
        // restored and subscribers get null.
        if(itemOnMove)
        {
            movingItem.StopMoving();
            itemOnMove = false;
            movingItem = null;
            ButtonSuggestionHandler.instance.AcceptCancel(false);
            ButtonSuggestionHandler.instance.MoveRemove(true);
            movingItemChanged?.Invoke(null);
        }
    }

    public void CancelButton(InputAction.CallbackContext context)
    {
        if (blockInputs) return;

        if (context.performed)
        {
            // The insert window is closed and any carried item is put back before the controller
            // picks the selection again.
            InsertWindow.instance.SetWindow(false);
            CancelMovement();
            InventoryController.instance.SetSelectedItem();
        }
    }

    public void TapSelect(InputAction.CallbackContext context)
    {
    }

    public void ControlsChanged(string device)
    {
        // A carried item is stopped and the info handler leaves mouse mode; movingItemChanged is
        // not raised on this path.
        if (movingItem != null)
        {
            movingItem.StopMoving();
            InfoHandler.instance.StopInfoRoutine();
            movingItem = null;
            InfoHandler.instance.useMouse = false;

        }
        // Both flags are cleared whether or not an item was carried.
        itemOnMove = false;
        movingItem = null;

        // The prompts are reset only when a ButtonSuggestionHandler instance exists.
        if(ButtonSuggestionHandler.instance != null)
        {
            ButtonSuggestionHandler.instance.AcceptCancel(false);
            ButtonSuggestionHandler.instance.MoveRemove(true);
        }
        
    }
    

}
