/*
 * Plays an open and a close one-shot at this object's position as it is when each method is
 * called.
 */
using UnityEngine;
using FMODUnity;

public class FMODLavaGroundSpawnerSoundManager : MonoBehaviour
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
