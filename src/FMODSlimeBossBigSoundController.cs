/*
 * Sounds for the big slime boss. Transform is an attached one-shot, impact plays at the boss's
 * position, and movement is a looping emitter. The split sound is limited by a flag so it plays
 * only once.
 */
using UnityEngine;
using FMODUnity;

public class FMODSlimeBossBigSoundController : MonoBehaviour
{
    [SerializeField] private EventReference _splitSound;
    [SerializeField] private EventReference _transformSound;
    [SerializeField] private EventReference _impactSound;

    [SerializeField] private StudioEventEmitter _movementSound;

    /// <summary>
    /// Set by the first PlaySplitSound and never cleared here, so the split sound plays at most
    /// once for this component's lifetime.
    /// </summary>
    private bool _isPlaying;
    
    public void PlaySplitSound()
    {
        if(!_isPlaying)
        {
            RuntimeManager.PlayOneShot(_splitSound, transform.position);
            _isPlaying = true;
        }
    }

    public void PlayTransformSound()
    {
        RuntimeManager.PlayOneShotAttached(_transformSound, gameObject);
    }

    public void PlayImpactSound()
    {
        // Fixed at the boss's position when called.
        RuntimeManager.PlayOneShot(_impactSound, transform.position);
    }

    public void PlayMovementSound()
    {
        _movementSound.Play();
    }

    public void StopMovementSound()
    {
        _movementSound.Stop();
    }
}
