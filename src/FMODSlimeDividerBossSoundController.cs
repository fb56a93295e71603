/*
 * Plays the slime-divider boss's jump, land and prepare-merge sounds, each through its own Studio
 * event emitter set in the inspector, so each sound comes from that emitter's object.
 */
using UnityEngine;

public class FMODSlimeDividerBossSoundController : MonoBehaviour
{
    [SerializeField] private FMODUnity.StudioEventEmitter _jumpEmitter;
    [SerializeField] private FMODUnity.StudioEventEmitter _landEmitter;
    [SerializeField] private FMODUnity.StudioEventEmitter _prepareMergeEmitter;

    public void PlayJumpSound()
    {
        _jumpEmitter.Play();
    }

    public void PlayLandSound()
    {
        _landEmitter.Play();
    }

    public void PlayPrepareMergeSound()
    {
        _prepareMergeEmitter.Play();
    }
}
