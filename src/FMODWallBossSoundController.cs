/*
 * Wall boss sounds: the start sound is a one-shot at this object's position, while the wall loop
 * and gear sounds run through emitters so each can be stopped on its own.
 */
using UnityEngine;

public class FMODWallBossSoundController : MonoBehaviour
{
    [SerializeField] private FMODUnity.EventReference _startSound;
    [SerializeField] private FMODUnity.StudioEventEmitter _wallLoopSound;
    [SerializeField] private FMODUnity.StudioEventEmitter _gearSound;

    public void PlayStartSound()
    {
        FMODUnity.RuntimeManager.PlayOneShot(_startSound, transform.position);
    }

    public void PlayWallLoopSound()
    {
        _wallLoopSound.Play();
    }

    public void StopWallLoopSound()
    {
        _wallLoopSound.Stop();
    }

    public void PlayGearSound()
    {
        _gearSound.Play();
    }

    public void StopGearSound()
    {
        _gearSound.Stop();
    }
}
