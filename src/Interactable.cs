/*
 * Lets the player toggle something by interacting inside this trigger. Entering subscribes
 * TriggerInteractable to the player's TriggerInteraction and shows the prompt sprite; leaving
 * unsubscribes and hides it. Each trigger flips state, invoking Off or On according to the old
 * state and then Trigger. The prompt icon follows DeviceManager's control scheme and updates
 * through its change event.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Events;

public class Interactable : MonoBehaviour
{
    public bool Activated = true;

    [SerializeField] Sprite pc_icon;

    [SerializeField] Sprite x_icon;
    [SerializeField] Sprite ps_icon;
    [SerializeField] Sprite sw_icon;
    [SerializeField] Sprite gamepad_icon;

    [SerializeField]
    SpriteRenderer spriteRenderer;

    [SerializeField]
    UnityEvent On;
    [SerializeField]
    UnityEvent Off;
    [SerializeField]
    UnityEvent Trigger;
    [SerializeField]
    UnityEvent EnterZone;
    [SerializeField]
    UnityEvent LeaveZone;

    [SerializeField]
    bool state;
    private void Start()
    {
        // OnEnable runs before Start, hence its null check. Start subscribes once and applies the
        // current scheme.
        DeviceManager.instance.controlSchemaChanged += SetUpDevice;
        SetUpDevice(DeviceManager.instance.currentControlScheme);
    }
    public void TriggerInteractable() 
    {
        if (Activated) 
        {
            // State true means currently on. A trigger then invokes Off and flips state to false,
            // and Trigger fires in either case.
            if (state)
            {
                Off?.Invoke();
            }
            else
            {
                On?.Invoke();
            }

            state = !state;

            Trigger?.Invoke();
        }
    }

    /// <summary>
    /// Sets the state without invoking any events.
    /// </summary>
    public void SwitchState(bool newState) => state = newState;

    void OnTriggerEnter2D(Collider2D col)
    {
        // Deactivating while the player is inside skips the exit events, so the prompt stays
        // visible.
        if (Activated)
        {
            if (col.CompareTag("Player"))
            {
                EnterZone.Invoke();
                col.gameObject.GetComponent<PlayerBehaviour>().TriggerInteraction += TriggerInteractable;
                spriteRenderer.gameObject.SetActive(true);
            }
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        // Unsubscribing happens even while deactivated, so the handler is not left on the player
        // after leaving. Only the events and prompt hiding depend on Activated.
        if (other.CompareTag("Player"))
            other.gameObject.GetComponent<PlayerBehaviour>().TriggerInteraction -= TriggerInteractable;
        if (Activated)
        {
            if (other.CompareTag("Player"))
            {
                LeaveZone.Invoke();
                spriteRenderer.gameObject.SetActive(false);
            }
        }
    }

    void OnTriggerStay2D(Collider2D other)
    {

    }


    private void OnEnable()
    {
        if(DeviceManager.instance != null)
        SetUpDevice(DeviceManager.instance.currentControlScheme);
    }

    public void SetUpDevice(string device) 
    {
        // An unlisted scheme leaves the current sprite unchanged, and names must match exactly.
        switch (device)
        {
            case "Keyboard&Mouse":
                spriteRenderer.sprite = pc_icon;
            break;

            case "Xbox":
                spriteRenderer.sprite = x_icon;
                break;
            case "Playstation":
                spriteRenderer.sprite = ps_icon;
                break;
            case "Switch Pro Controller":
                spriteRenderer.sprite = sw_icon;
                break;
            case "Gamepad":
                spriteRenderer.sprite = gamepad_icon;
                break;
        }
    }

    private void OnDestroy()
    {
        // Removes the handler added in Start.
        DeviceManager.instance.controlSchemaChanged -= SetUpDevice;
    }
}
