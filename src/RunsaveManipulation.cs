/*
 * Debug input handling: one performed action turns on a flag, and from then on each performed
 * press of the other action adds five items through InventoryController. Nothing in the class
 * turns the flag off.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class RunsaveManipulation : MonoBehaviour
{
    private bool _cheatMode = false;

    public void CheatmodeOn(InputAction.CallbackContext context)
    {
        if (context.performed)
        {
            _cheatMode = true;
            Debug.Log("Cheatmode <color=green>ON!</color>");
        }
    }

    public void AddItem(InputAction.CallbackContext context)
    {
        if (context.performed && _cheatMode)
        {
            Debug.Log("<color=yellow>Item added</color>");
            InventoryController.instance.AddSomeItems(5);
        }
    }
}
