/*
 * Gathers the large exploder boss's sounds behind methods for other code to call. PlayOneShot
 * sounds stay at the object's position at call time, while PlayOneShotAttached sounds follow their
 * object. Looping sounds come from emitters with Play and Stop pairs. The gears sound is handed to
 * an FMODTriggerMultipleEventEmitter, and the laser state is a global Studio parameter.
 */
using UnityEngine;
using FMODUnity;

public class FMODLargeExploderBossSoundController : MonoBehaviour
{
    [SerializeField] private EventReference _startSound;
    
    [SerializeField] private EventReference _openMouthSound;
    [SerializeField] private EventReference _closeMouthSound;
    [SerializeField] private EventReference _crunchSound;
    [SerializeField] private EventReference _deathSound;
    [SerializeField] private EventReference _ballReleaseSound;
    [SerializeField] private EventReference _damageHitSound;
    [SerializeField] private EventReference _damageBraamSound;
    
    [SerializeField] private StudioEventEmitter _inhaleSound;
    [SerializeField] private StudioEventEmitter _laserChargeSound;
    
    [SerializeField] private FMODTriggerMultipleEventEmitter _gearsMultiTrigger;

    [SerializeField] private string _laserParameterName = "Lasertime";

    public void PlayStartSound()
    {
        // Fixed at the current position; the sound does not follow the boss if it moves.
        RuntimeManager.PlayOneShot(_startSound, transform.position);
    }

    public void PlayOpenMouthSound()
    {
        // Attached, so the open-mouth sound moves with the boss.
        RuntimeManager.PlayOneShotAttached(_openMouthSound, gameObject);
    }

    public void PlayCloseMouthSound()
    {
        RuntimeManager.PlayOneShot(_closeMouthSound, transform.position);
    }

    public void PlayCrunchSound()
    {
        RuntimeManager.PlayOneShot(_crunchSound, transform.position);
    }

    public void PlayDeathSound()
    {
        RuntimeManager.PlayOneShot(_deathSound, transform.position);
    }

    /// <summary>
    /// Attaches to the object passed in, not to the boss, so the sound follows that object.
    /// </summary>
    public void PlayBallReleaseSound(GameObject gameobject)
    {
        RuntimeManager.PlayOneShotAttached(_ballReleaseSound, gameobject);
    }

    public void PlayDamageSound()
    {
        // Each damage call fires two events together at the boss's position.
        RuntimeManager.PlayOneShot(_damageHitSound, transform.position);
        RuntimeManager.PlayOneShot(_damageBraamSound, transform.position);
    }
    
    public void PlayInhaleSound()
    {
        // The inhale loop keeps playing until StopInhaleSound is called.
        _inhaleSound.Play();
    }

    public void StopInhaleSound()
    {
        _inhaleSound.Stop();
    }

    public void PlayGearsSound()
    {
        // All gear playback is handled by the multi-trigger component.
        _gearsMultiTrigger.TriggerSounds();
    }

    public void PlayLaserChargeSound()
    {
        _laserChargeSound.Play();
    }

    public void StopLaserChargeSound()
    {
        _laserChargeSound.Stop();
    }

    public void SetLaserParameter(float laserState)
    {
        // Sets a global parameter on the Studio system rather than on one instance, so every event
        // that reads it is affected.
        RuntimeManager.StudioSystem.setParameterByName(_laserParameterName, laserState);
    }
}
