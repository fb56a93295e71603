/*
 * Attaches the antenna extend and retract one-shots to this object, and drives two looping
 * emitters. The laser emitter starts and stops on every call. The movement emitter checks
 * IsPlaying first, so repeated calls do not touch an emitter already in the requested state.
 */
using UnityEngine;
using FMODUnity;

public class FMODLaserlurkSoundController : MonoBehaviour
{
    [SerializeField] private EventReference _antennaExtendSound;
    [SerializeField] private EventReference _antennaRetractSound;
    
    [SerializeField] private StudioEventEmitter _laserSound;
    [SerializeField] private StudioEventEmitter _movementSound;
    
    public void PlayAntennaExtendSound()
    {
        RuntimeManager.PlayOneShotAttached(_antennaExtendSound, gameObject);
    }

    public void PlayAntennaRetractSound()
    {
        RuntimeManager.PlayOneShotAttached(_antennaRetractSound, gameObject);
    }

    public void PlayLaserSound()
    {
        // Unlike the movement methods, this has no IsPlaying check.
        _laserSound.Play();
    }

    public void StopLaserSound()
    {
        _laserSound.Stop();
    }

    public void PlayMovementSound()
    {
        // Only starts a stopped emitter, so callers can call this every frame without disturbing a
        // running loop.
        if(!_movementSound.IsPlaying())
        {
            _movementSound.Play();
        }
    }

    public void StopMovementSound()
    {
        // Stopping happens only while playing, mirroring PlayMovementSound.
        if(_movementSound.IsPlaying())
        {
            _movementSound.Stop();
        }
    }
}
