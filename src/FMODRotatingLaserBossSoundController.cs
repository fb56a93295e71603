/*
 * Sounds for the rotating laser boss. Most one-shots play at the boss's position at call time, and
 * the cannon shot plays at a position supplied by the caller. Three looping emitters have
 * unguarded Play and Stop pairs.
 */
using UnityEngine;
using FMODUnity;

public class FMODRotatingLaserBossSoundController : MonoBehaviour
{
    [SerializeField] private EventReference _startSound;
    [SerializeField] private EventReference _openCoverSound;
    [SerializeField] private EventReference _closeCoverSound;
    
    [SerializeField] private EventReference _cannonShootSound;
    
    [SerializeField] private EventReference _deathSound;
    [SerializeField] private EventReference _deathExplosionSound;
    
    [SerializeField] private EventReference _damageHitSound;
    
    [SerializeField] private StudioEventEmitter _turnWeaponsSound;
    [SerializeField] private StudioEventEmitter _fastRotationSound;
    
    [SerializeField] private StudioEventEmitter _coreLoopSound;
    
    public void PlayStartSound()
    {
        RuntimeManager.PlayOneShot(_startSound, transform.position);
    }

    public void PlayOpenCoverSound()
    {
        RuntimeManager.PlayOneShot(_openCoverSound, transform.position);
    }

    public void PlayCloseCoverSound()
    {
        RuntimeManager.PlayOneShot(_closeCoverSound, transform.position);
    }

    public void PlayCannonShootSound(Vector3 cannonPosition)
    {
        // The caller supplies the position, so the shot sounds from the firing cannon and not from
        // the boss's own transform.
        RuntimeManager.PlayOneShot(_cannonShootSound, cannonPosition);
    }

    public void PlayDeathSound()
    {
        RuntimeManager.PlayOneShot(_deathSound, transform.position);
    }

    public void PlayDeathExplosionSound()
    {
        // A separate event from PlayDeathSound, so callers can time the explosion on its own.
        RuntimeManager.PlayOneShot(_deathExplosionSound, transform.position);
    }

    public void PlayDamageSounds()
    {
        // Plays a single event despite the plural name.
        RuntimeManager.PlayOneShot(_damageHitSound, transform.position);
    }

    public void PlayTurnWeaponsSound()
    {
        _turnWeaponsSound.Play();
    }

    public void StopTurnWeaponsSound()
    {
        _turnWeaponsSound.Stop();
    }

    public void PlayFastRotationSound()
    {
        _fastRotationSound.Play();
    }

    public void StopFastRotationSound()
    {
        _fastRotationSound.Stop();
    }

    public void PlayCoreLoopSound()
    {
        // The core loop runs until StopCoreLoopSound is called.
        _coreLoopSound.Play();
    }

    public void StopCoreLoopSound()
    {
        _coreLoopSound.Stop();
    }
}
