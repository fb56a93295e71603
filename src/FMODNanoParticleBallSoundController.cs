/*
 * Extends the inherited ball sounds with shatter and particle-return one-shots. A flag is set on
 * shatter and cleared on return. Bounce and hit pass that flag to their emitters as a 0 or 1
 * parameter.
 */
using UnityEngine;
using FMODUnity;

public class FMODNanoParticleBallSoundController : FMODBallSoundController
{
    [SerializeField] EventReference _shatterSound;
    [SerializeField] EventReference _particleReturnSound;

    [SerializeField] string _isBallShatteredParameter = "Is_Ball_Shattered";

    /// <summary>
    /// True between ShatterBall and ParticlesReturn, and false before any shatter.
    /// </summary>
    private bool _isBallCooldown;

    public void ShatterBall()
    {
        RuntimeManager.PlayOneShot(_shatterSound, transform.position);
        _isBallCooldown = true;
    }

    public void ParticlesReturn()
    {
        RuntimeManager.PlayOneShotAttached(_particleReturnSound, gameObject);
        _isBallCooldown = false;
    }
    public override void PlayBounceSound()
    {
        base.PlayBounceSound();
        // Set after the base method runs, so the shattered state is written to the bounce emitter
        // each time it plays. For example, after ShatterBall it sends 1.
        _bounceSound.SetParameter(_isBallShatteredParameter, _isBallCooldown ? 1 : 0);
    }
    
    public override void PlayHitSound()
    {
        base.PlayHitSound();
        // Same as for bounce: the 0 or 1 follows the current shatter state.
        _hitSound.SetParameter(_isBallShatteredParameter, _isBallCooldown ? 1 : 0);
    }
}
