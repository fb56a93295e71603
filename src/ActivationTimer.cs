using System.Collections;
using UnityEngine;

/// <summary>
/// Activates an object once a fixed delay has passed after Start.
/// </summary>
public class ActivationTimer : MonoBehaviour
{
    // Assign this in the Unity Inspector
    public GameObject objectToActivate;

    // Duration to wait before activating the object (e.g., 5 seconds)
    public float activationTime = 5f;

    void Start()
    {
        StartCoroutine(ActivateAfterTime());
    }

    /// <summary>
    /// Counts scaled time, so pausing with a time scale of 0 delays activation.
    /// </summary>
    private IEnumerator ActivateAfterTime()
    {
        // Wait for the specified duration
        yield return new WaitForSeconds(activationTime);

        // Activate the object
        objectToActivate.SetActive(true);
    }

}
