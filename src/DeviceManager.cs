/*
 * Tracks which PlayerInput control scheme is active and keeps it across scenes in
 * StaticSettings.LAST_CONTROL_SCHEMA. Awake hooks the controls-changed event, then restores the
 * stored scheme or, when none is stored, records the current one. OnControlsChanged updates the
 * cached name and the static value, then tells subscribers.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

public class DeviceManager : MonoBehaviour
{
    /// <summary>
    /// Set only by the first instance to wake, but every instance still subscribes to its own
    /// PlayerInput.
    /// </summary>
    public static DeviceManager instance;
    [SerializeField] private UnityEngine.InputSystem.PlayerInput playerInput;

    /// <summary>
    /// Receives the new scheme name, and only when the scheme itself changes.
    /// </summary>
    public Action<string> controlSchemaChanged;
    
    public string currentControlScheme;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        
        playerInput.controlsChangedEvent.AddListener(OnControlsChanged); 


        // An empty stored value means no scheme has been recorded yet, so the scheme PlayerInput
        // already picked is adopted and stored.
        if (string.IsNullOrEmpty(StaticSettings.LAST_CONTROL_SCHEMA))
        {
            currentControlScheme = playerInput.currentControlScheme;
            StaticSettings.LAST_CONTROL_SCHEMA = currentControlScheme;
            playerInput.SwitchCurrentControlScheme(StaticSettings.LAST_CONTROL_SCHEMA);
        }
        else
        {
            currentControlScheme = StaticSettings.LAST_CONTROL_SCHEMA;
            playerInput.SwitchCurrentControlScheme(StaticSettings.LAST_CONTROL_SCHEMA);
        }

        Debug.Log("CurrentControlScheme:" + currentControlScheme);
    }

    public void OnControlsChanged(UnityEngine.InputSystem.PlayerInput input)
    {
        // The event is raised on every device change; a device change within the same scheme is
        // ignored.
        if (playerInput.currentControlScheme != currentControlScheme)
        {
            Debug.Log("CurrentControlScheme:" + currentControlScheme);
            foreach (var i in playerInput.devices)
            {
                Debug.Log(i.description);
            }
            
            currentControlScheme = playerInput.currentControlScheme;
            Debug.Log("NewControlScheme:"+ currentControlScheme);
            StaticSettings.LAST_CONTROL_SCHEMA = currentControlScheme;

            controlSchemaChanged?.Invoke(currentControlScheme);
        }
    }
}
