/*
 * Adds a prepare-merge emitter, with start and stop methods, to the ball sounds inherited from
 * FMODBallSoundController.
 */
using UnityEngine;
using FMODUnity;

public class FMODMiniSlimeBallSoundController : FMODBallSoundController
{
    [SerializeField] StudioEventEmitter _prepareMergeSound;
    

    public void PlayPrepareMergeSound()
    {
        _prepareMergeSound.Play();
    }
    
    public void StopPrepareMergeSound()
    {
        _prepareMergeSound.Stop();
    }
}
