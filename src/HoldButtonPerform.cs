/*
 * Forwards an input action callback to a serialized UnityEvent, firing it only in the performed
 * phase and ignoring the started and canceled phases.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

public class HoldButtonPerform : MonoBehaviour
{
    [SerializeField]
    private UnityEvent buttonEvent;

    public void EventForward(InputAction.CallbackContext context)
    {
        if (context.performed)
        {
            buttonEvent?.Invoke();
        }
    }
}
