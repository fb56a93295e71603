/*
 * Sound hooks for the spore boss core: eye and scream sounds play through inspector-assigned
 * emitters, while death sounds fire as one-shots at _soundPosition rather than at this object's
 * own position.
 */
using UnityEngine;

public class FMODSporeBossCoreSoundController : MonoBehaviour
{
    [SerializeField] private FMODUnity.StudioEventEmitter _openEyesEmitter;
    [SerializeField] private FMODUnity.StudioEventEmitter _closeEyesEmitter;
    [SerializeField] private FMODUnity.StudioEventEmitter _narrowEyesEmitter;
    [SerializeField] private FMODUnity.StudioEventEmitter _startScreamEmitter;
    [SerializeField] private FMODUnity.EventReference _deathBuildupSound;
    [SerializeField] private FMODUnity.EventReference _deathBurstSound;
    [SerializeField] private Transform _soundPosition;

    private bool _start = true;

    public void PlayOpenEyesSound()
    {
        _openEyesEmitter.Play();
    }

    public void PlayCloseEyesSound()
    {
        _closeEyesEmitter.Play();
    }

    public void PlayNarrowEyesSound()
    {
        _narrowEyesEmitter.Play();
    }

    public void PlayStartSounds()
    {
        // The scream plays only on the first call in this component's lifetime, because nothing
        // sets _start back to true.
        if (!_start)
            return;

        _startScreamEmitter.Play();

        _start = false;
    }

    public void PlayDeathBuildupSound()
    {
        FMODUnity.RuntimeManager.PlayOneShot(_deathBuildupSound, _soundPosition.position);
    }

    public void PlayDeathBurstSound()
    {
        FMODUnity.RuntimeManager.PlayOneShot(_deathBurstSound, _soundPosition.position);
    }
}
