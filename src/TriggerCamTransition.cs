using System;
using UnityEngine;

public class TriggerCamTransition : MonoBehaviour
{
    // Save reference of triggered transformation object
    [Header("Transition")]
    [SerializeField] protected Transform cameraLookPoint; // Target to change cam to

    /// <summary>
    /// Static, so one subscription hears every trigger in the scene.
    /// </summary>
    public static event Action<Transform> OnCameraTransitionTriggered; // Announce all cam control

    // Detect the player's entry
    void OnTriggerEnter2D(Collider2D collision)
    {
        HandleCollision(collision);
    }

    /// <summary>
    /// Virtual so subclasses can change which collisions count.
    /// </summary>
    public virtual void HandleCollision(Collider2D collision)
    {
        if (collision.CompareTag("Player")) // Check for player 
        {
            OnCameraTransitionTriggered?.Invoke(cameraLookPoint);
        }
    }
}
