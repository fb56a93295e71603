using UnityEngine;

/// <summary>
/// Gives a camera-space or world-space canvas the main camera at start.
/// </summary>
public class AddMainCameraToCanvas : MonoBehaviour
{
    /// <summary>
    /// Camera.main is read only once here, so a camera swapped in later is not picked up.
    /// </summary>
    private void Start()
    {
        // Find the main camera
        Camera mainCamera = Camera.main;

        if (mainCamera != null)
        {
            // Get the Canvas component on the game object
            Canvas canvas = GetComponent<Canvas>();

            if (canvas != null)
            {
                // Add the main camera to the canvas
                canvas.worldCamera = mainCamera;
            }
            else
            {
                Debug.LogWarning("Canvas component not found on the game object.");
            }
        }
        else
        {
            Debug.LogWarning("Main camera not found in the scene.");
        }
    }
}
