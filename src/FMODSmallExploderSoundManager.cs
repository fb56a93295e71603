/*
 * Sound hooks for the small exploder: spawn and hide are fire-and-forget one-shots at the object's
 * current position, while the explosion plays through a placed emitter.
 */
using UnityEngine;

public class FMODSmallExploderSoundManager : MonoBehaviour
{
    [SerializeField] private FMODUnity.EventReference _spawnSound;
    [SerializeField] private FMODUnity.EventReference _hideSound;
    [SerializeField] private FMODUnity.StudioEventEmitter _explodeSound;

    public void PlaySpawnSound()
    {
        FMODUnity.RuntimeManager.PlayOneShot(_spawnSound, transform.position);
    }

    public void PlayHideSound()
    {
        FMODUnity.RuntimeManager.PlayOneShot(_hideSound, transform.position);
    }

    public void PlayExplodeSound()
    {
        _explodeSound.Play();
    }
}
