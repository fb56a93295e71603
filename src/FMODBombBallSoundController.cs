using FMODUnity;
using UnityEngine;

// Script is added to the Bomb Balls
public class FMODBombBallSoundController : FMODBallSoundController
{
    [SerializeField] private EventReference _explosionSound;

    /// <summary>
    /// Replaces the base hit emitter entirely with a positioned one-shot, so the bomb can sound
    /// even after its object is destroyed.
    /// </summary>
    public override void PlayHitSound()
    {
        RuntimeManager.PlayOneShot(_explosionSound, transform.position);
    }
}
