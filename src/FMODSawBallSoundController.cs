using FMOD.Studio;
using FMODUnity;
using UnityEngine;

// Script is added to the Saw Balls
public class FMODSawBallSoundController : FMODBallSoundController
{
    [SerializeField] private StudioEventEmitter _hitLoopSound;

    // Emitter has to be released twice to reset playback state
    // Probably to the issue that the emitter is set to fadeout (some states have time to fadeout an additional state is needed to end loop)
    private PLAYBACK_STATE _playbackState;

    public void PlayHitLoopSound()
    {
        // A playing loop is left alone unless it is fading out.
        if (_hitLoopSound.IsPlaying())
        {
            _hitLoopSound.EventInstance.getPlaybackState(out _playbackState);
            if (_playbackState == PLAYBACK_STATE.STOPPING)
            {
                // A loop still in its STOPPING fade is cut off at once so Play starts a fresh
                // instance.
                _hitLoopSound.EventInstance.stop(STOP_MODE.IMMEDIATE);
            }
            else return;
        }

        _hitLoopSound.Play();
    }

    public void StopHitLoopSound()
    {
        _hitLoopSound.Stop();
    }

    /// <summary>
    /// Stops the loop so it does not outlive the destroyed ball.
    /// </summary>
    private void OnDestroy()
    {
        _hitLoopSound.Stop();
    }
}
