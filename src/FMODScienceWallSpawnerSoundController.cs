/*
 * Plays open, close and two warning one-shots, each at this spawner's position at call time.
 */
using UnityEngine;
using FMODUnity;

public class FMODScienceWallSpawnerSoundController : MonoBehaviour
{
    [SerializeField] EventReference _openSound;
    [SerializeField] EventReference _closeSound;
    [SerializeField] EventReference _warning1Sound;
    [SerializeField] EventReference _warning2Sound;

    public void PlayOpenSound()
    {
        RuntimeManager.PlayOneShot(_openSound, transform.position);
    }

    public void PlayCloseSound()
    {
        RuntimeManager.PlayOneShot(_closeSound, transform.position);
    }

    public void PlayWarning1Sound()
    {
        // The two warnings are separate events, and callers choose which one to trigger.
        RuntimeManager.PlayOneShot(_warning1Sound, transform.position);
    }

    public void PlayWarning2Sound()
    {
        RuntimeManager.PlayOneShot(_warning2Sound, transform.position);
    }
}
