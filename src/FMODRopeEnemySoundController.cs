/*
 * Sounds for the rope enemy. Movement, fall and bounce are one-shots attached to this object.
 * Climbing is a looping emitter started by PlayClimpSound and stopped by StopClimbSound.
 */
using UnityEngine;
using FMODUnity;

public class FMODRopeEnemySoundController : MonoBehaviour
{
    [SerializeField] EventReference _movementSound;
    [SerializeField] EventReference _fallSound;
    [SerializeField] EventReference _bounceSound;
    [SerializeField] StudioEventEmitter _climbSound;
    
    public void PlayMovementSound()
    {
        RuntimeManager.PlayOneShotAttached(_movementSound, gameObject);
    }

    public void PlayFallSound()
    {
        RuntimeManager.PlayOneShotAttached(_fallSound, gameObject);
    }

    public void PlayBounceSound()
    {
        RuntimeManager.PlayOneShotAttached(_bounceSound, gameObject);
    }

    public void PlayClimpSound()
    {
        // No IsPlaying check. The loop runs until StopClimbSound is called.
        _climbSound.Play();
    }

    public void StopClimbSound()
    {
        _climbSound.Stop();
    }
}
