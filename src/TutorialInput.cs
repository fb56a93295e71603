/*
 * Shows the input icon for the current control scheme on a child SpriteRenderer. The icon is set
 * on enable and again whenever DeviceManager reports a scheme change.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialInput : MonoBehaviour
{
    [SerializeField] private Sprite pc_icon;
    [SerializeField] private Sprite x_icon;
    [SerializeField] private Sprite ps_icon;
    [SerializeField] private Sprite sw_icon;
    [SerializeField] private Sprite gamepad_icon;

    private SpriteRenderer sr;

    private void Start()
    {
        // Subscribes to later scheme changes and applies the current scheme once.
        DeviceManager.instance.controlSchemaChanged += SetUpDevice;
        SetUpDevice(DeviceManager.instance.currentControlScheme);
    }

    /// <summary>
    /// OnEnable runs before Start, so sr is cached before Start's first SetUpDevice call. The
    /// DeviceManager null check covers being enabled before DeviceManager exists.
    /// </summary>
    void OnEnable()
    {
        if (sr == null)
        {
            sr = GetComponentInChildren<SpriteRenderer>();
        }

        if (DeviceManager.instance != null)
        {
            SetUpDevice(DeviceManager.instance.currentControlScheme);
        }
    }

    public void SetUpDevice(string device)
    {
        // A scheme name not listed here leaves the current sprite unchanged.
        switch (device)
        {
            case "Keyboard&Mouse":
                sr.sprite = pc_icon;
                break;
            case "Xbox": 
                sr.sprite = x_icon;
                break;
            case "Playstation":
                sr.sprite = ps_icon;
                break;
            case "Switch Pro Controller":
                sr.sprite = sw_icon;
                break;
            case "Gamepad":
                sr.sprite = gamepad_icon;
                break;
            default:
                break;
        }
    }
}
