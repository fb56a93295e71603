/*
 * Closes the shop inventory when the game pauses. It subscribes to the scene's PauseManager in
 * Start, then on each pause switches the interactable off and hides the canvas.
 */
using UnityEngine;

public class ShopInventoryMachine : MonoBehaviour
{
    [SerializeField]
    private Interactable interactable;

    [SerializeField]
    private GameObject inventoryCanvas;

    private PauseManager pauseManager;

    private void Start()
    {
        pauseManager = FindObjectOfType<PauseManager>();

        if (!pauseManager)
        {
            Debug.LogWarning("Couldn't find PauseManager Script in Scene!");
            return;
        }

        pauseManager.paused += OnPause;
    }

    private void OnPause() 
    {
        interactable.SwitchState(false);
        inventoryCanvas.SetActive(false);
    }

    private void OnDestroy()
    {
        if (pauseManager)
        {
            // Unsubscribes only if Start found a manager.
            pauseManager.paused -= OnPause;
        }
    }
}
