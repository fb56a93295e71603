using FMODUnity;
using UnityEngine;

// Script is added as part of the EnemySoundSystem to dynamically enemy animations like footsteps
public class FMODEnemySoundController : MonoBehaviour
{
    [SerializeField] private EventReference _footstepSound;
    [SerializeField] private StudioEventEmitter _attackEmitter;

    //Accessed in Animation
    public void PlayAttackEvent()
    {
        // Runs until the animation calls StopAttackEvent.
        _attackEmitter.Play();
    }
    //Accessed in Animation
    public void StopAttackEvent()
    {
        _attackEmitter.Stop();
    }
    //Accessed in Animation
    public void PlayFootstepkEvent()
    {
        // Attached so footsteps follow the enemy.
        RuntimeManager.PlayOneShotAttached(_footstepSound, gameObject);
    }
}
