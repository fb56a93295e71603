/*
 * Plays and stops a ball's bounce, hit and damage-mode emitters; bounce and hit are virtual so
 * subclasses can set parameters on those emitters after playing them.
 */
using FMODUnity;
using UnityEngine;

// Generic Script to access Ball Sounds of Balls that don't need parameters
public class FMODBallSoundController : MonoBehaviour
{
    [SerializeField] protected StudioEventEmitter _bounceSound;
    [SerializeField] protected StudioEventEmitter _hitSound;
    [SerializeField] protected StudioEventEmitter _damageModeLoopSound;

    public virtual void PlayBounceSound()
    {
        // The ?. operator skips the call when the field holds null.
        _bounceSound?.Play();
    }

    public virtual void PlayHitSound()
    {
        _hitSound?.Play();
    }

    public void PlayDamageModeSound()
    {
        _damageModeLoopSound?.Play();
    }

    public void StopDamageModeSound()
    {
        _damageModeLoopSound?.Stop();
    }
}
