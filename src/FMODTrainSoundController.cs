using FMODUnity;
using UnityEngine;

// Script is added to the Train
public class FMODTrainSoundController : MonoBehaviour
{
    [SerializeField] private EventReference _openDoorSound;
    [SerializeField] private StudioEventEmitter _arriveEmitter, _leaveEmitter, _loopEmitter;

    // Accessed in Train script
    public void PlayArriveSound()
    {
        // The loop starts together with arrival and is never stopped in this class.
        _arriveEmitter.Play();
        _loopEmitter.Play();
    }

    // Accessed in Train script
    public void PlayLeaveSound()
    {
        _leaveEmitter.Play();
    }

    // Accessed in Train script
    public void PlayOpenDoorSound()
    {
        // Fired at the train's position at call time, not attached to it.
        RuntimeManager.PlayOneShot(_openDoorSound, transform.position);
    }
}
