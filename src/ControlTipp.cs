/*
 * Shows exactly one controller-hint icon for the active control scheme, choosing at start between
 * the last stored scheme and the device manager's current one, then switching whenever the device
 * manager raises its scheme-changed event.
 */
using UnityEngine;

public class ControlTipp : MonoBehaviour
{
    [SerializeField] GameObject pc_icon, x_icon, ps_icon, sw_icon, gamepad_icon;
    // Start is called before the first frame update
    void Start()
    {
        // Subscribing before the first SetUpDevice call means any later scheme change also updates
        // the icons.
        DeviceManager.instance.controlSchemaChanged += SetUpDevice;

        // A scheme stored in StaticSettings takes priority; only when it is null or empty does the
        // device manager's current scheme decide.
        if (string.IsNullOrEmpty(StaticSettings.LAST_CONTROL_SCHEMA))
        {
            SetUpDevice(DeviceManager.instance.currentControlScheme);
        }
        else
        {
            SetUpDevice(StaticSettings.LAST_CONTROL_SCHEMA);
        }

    }

    public void SetUpDevice(string device)
    {
        // Each known scheme name turns on its own icon and hides the other four; a name matching
        // no case changes nothing, so the previous icon stays visible.
        switch (device)
        {
            case "Keyboard&Mouse":
                {
                    pc_icon.SetActive(true);
                    x_icon.SetActive(false);
                    ps_icon.SetActive(false);
                    sw_icon.SetActive(false);
                    gamepad_icon.SetActive(false);
                    break;
                }
            case "Xbox":
                {
                    pc_icon.SetActive(false);
                    x_icon.SetActive(true);
                    ps_icon.SetActive(false);
                    sw_icon.SetActive(false);
                    gamepad_icon.SetActive(false);
                    break;
                }
            case "Playstation":
                {
                    pc_icon.SetActive(false);
                    x_icon.SetActive(false);
                    ps_icon.SetActive(true);
                    sw_icon.SetActive(false);
                    gamepad_icon.SetActive(false);
                    break;
                }
            case "Switch Pro Controller":
                {
                    pc_icon.SetActive(false);
                    x_icon.SetActive(false);
                    ps_icon.SetActive(false);
                    sw_icon.SetActive(true);
                    gamepad_icon.SetActive(false);
                    break;
                }
            // "Gamepad" shows the generic gamepad icon rather than one of the brand icons.
            case "Gamepad":
                {
                    pc_icon.SetActive(false);
                    x_icon.SetActive(false);
                    ps_icon.SetActive(false);
                    sw_icon.SetActive(false);
                    gamepad_icon.SetActive(true);
                    break;
                }

        }
    }
}
