/*
 * Adds split and merge one-shots to the inherited ball sounds. The split plays at this ball's
 * position, and the merge plays at a position given by the caller.
 */
using UnityEngine;
using FMODUnity;

public class FMODSlimeBallSoundController : FMODBallSoundController
{
    [SerializeField] EventReference _splitSound;
    [SerializeField] EventReference _mergeSound;


    public void PlaySplitSound()
    {
        RuntimeManager.PlayOneShot(_splitSound, transform.position);
    }

    public void PlayMergeSound(Vector2 position)
    {
        // The Vector2 converts to a Vector3 with z set to 0.
        RuntimeManager.PlayOneShot(_mergeSound, position);
    }
}
