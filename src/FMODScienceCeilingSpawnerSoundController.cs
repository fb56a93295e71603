/*
 * Plays an open and a close one-shot at this spawner's position at call time.
 */
using UnityEngine;
using FMODUnity;

public class FMODScienceCeilingSpawnerSoundController : MonoBehaviour
{
    [SerializeField] EventReference _openSound;
    [SerializeField] EventReference _closeSound;

    public void PlayOpenSound()
    {
        RuntimeManager.PlayOneShot(_openSound, transform.position);
    }

    public void PlayCloseSound()
    {
        RuntimeManager.PlayOneShot(_closeSound, transform.position);
    }
}
