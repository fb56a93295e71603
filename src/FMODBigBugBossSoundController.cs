using FMODUnity;
using UnityEngine;

// Script is added to the BigBugBoss Prefab
public class FMODBigBugBossSoundController : FMODBigBugSoundController
{
    [SerializeField] private EventReference _damageHitSound, _damageScreamSound, _startScreamSound,  _wallCrashSound;
    [SerializeField] private StudioEventEmitter _attackEmitter;
    //Accessed in Animation
    public void PlayDamageSound()
    {
        // Hit and scream start together as two attached one-shots.
        RuntimeManager.PlayOneShotAttached(_damageHitSound, gameObject);
        RuntimeManager.PlayOneShotAttached(_damageScreamSound, gameObject);

    }
    //Accessed in Animation
    public void PlayStartScreamSound()
    {
        RuntimeManager.PlayOneShotAttached(_startScreamSound, gameObject);

    }
    //Accessed in Animation
    public void PlayAttackSound()
    {
        // Runs until StopAttackSound; the animation must call both.
        _attackEmitter.Play();
    }
    //Accessed in Animation
    public void StopAttackSound()
    {
        _attackEmitter.Stop();
    }
    //Accessed in Animation
    public void PlayCrashSound()
    {
        // Placed at the crash position, not attached to the boss.
        RuntimeManager.PlayOneShot(_wallCrashSound, transform.position);
    }
}
