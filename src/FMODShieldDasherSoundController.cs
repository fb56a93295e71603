/*
 * Sounds for the shield dasher. The stop sound is an attached one-shot. The shield impact is built
 * as an instance carrying the hitting ball's speed. Movement and attack are looping emitters, and
 * IsMovementSoundPlaying lets callers avoid calling Play on movement while it already runs.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;

public class FMODShieldDasherSoundController : MonoBehaviour
{
    [SerializeField] private EventReference _stopSound;
    [SerializeField] private EventReference _shieldImpactSound;

    [SerializeField] private StudioEventEmitter _movementSound;
    [SerializeField] private StudioEventEmitter _attackSound;
    
    public void PlayStopSound()
    {
        RuntimeManager.PlayOneShotAttached(_stopSound, gameObject);
    }

    public void PlayShieldImpactSound(float speed)
    {
        EventInstance eventInstance = RuntimeManager.CreateInstance(_shieldImpactSound);
        // The parameter name is written here, unlike the nut boss shell, which keeps it in a
        // serialized field. It is set before start, so the event begins with this speed.
        eventInstance.setParameterByName("Other_Ball_Speed", speed);
        RuntimeManager.AttachInstanceToGameObject(eventInstance, gameObject.transform);
        eventInstance.start();
        // FMOD frees the instance once it finishes, and the handle is not used afterward.
        eventInstance.release();
    }

    public void PlayMovementSound()
    {
        _movementSound.Play();
    }

    public bool IsMovementSoundPlaying()
    {
        // Play has no check of its own, so callers use this to guard it.
        return _movementSound.IsPlaying();
    }

    public void StopMovementSound()
    {
        _movementSound.Stop();
    }

    public void PlayAttackSound()
    {
        _attackSound.Play();
    }

    public void StopAttackSound()
    {
        _attackSound.Stop();
    }
}
