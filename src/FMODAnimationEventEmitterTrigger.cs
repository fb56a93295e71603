using FMODUnity;
using UnityEngine;

// Plays a sound by triggering an Emitter via an Animation event
public class FMODAnimationEventEmitterTrigger : MonoBehaviour
{
    [SerializeField] private StudioEventEmitter _emitter;

    // Triggering Event
    public void PlaySound()
    {
        // Called by animation events; the emitter setup decides whether a replay restarts it.
        _emitter.Play();
    }

    // Triggering Event
    public void StopSound()
    {
        _emitter.Stop();
    }
}
