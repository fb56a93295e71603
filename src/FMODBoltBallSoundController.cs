using FMODUnity;
using UnityEngine;

// Script is added to the Bolt Ball Prefab
public class FMODBoltBallSoundController : FMODBallSoundController
{
    [SerializeField] private StudioEventEmitter _hoverLoopSound;
    [SerializeField] private EventReference _kickSound, _ultraHitSound;

    // Accessed in Player Script - SLash methods
    public void PlayHitSound(bool UltraHit)
    {
        // Ultra hits use a separate one-shot in place of the normal hit emitter, never both.
        if (UltraHit)
        {
            RuntimeManager.PlayOneShotAttached(_ultraHitSound, gameObject);
        }
        else
        {
            base.PlayHitSound();
        }
    }

    // Accessed in BoltBallWchAdvanecedMovementController Script
    public void PlayHoverSound()
    {
        // Hover loop keeps running until StopHoverSound.
        _hoverLoopSound.Play();
    }
    // Accessed in BoltBallWchAdvanecedMovementController Script
    public void StopHoverSound()
    {
        _hoverLoopSound.Stop();
    }

    // Accessed in BoltBallWchAdvanecedMovementController Script
    public void PlayKickSound()
    {
        RuntimeManager.PlayOneShotAttached(_kickSound, gameObject);
    }
}
