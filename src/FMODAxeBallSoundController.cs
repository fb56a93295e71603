using FMODUnity;
using UnityEngine;

// Script is added to the Axe Balls
public class FMODAxeBallSoundController : FMODBallSoundController
{
    [SerializeField] private EventReference _returnHitSound;
    [SerializeField] private EventReference _unsheatheSound;
    [SerializeField] private string _isBallStuckParameter = "Is_Ball_Stuck";

    // Should be a loop Emitter....
    // ...really don't know why but if done like this it functions better than setting it to a one shot emitter as the rest!
    [SerializeField] private StudioEventEmitter _returnLoopEmitter;

    private bool _isBallStuck;  // on a wall and not following the player?

    // Accessed in Player script
    public void PlayReturnHitSound()
    {
        // Attached, so the sound follows the ball while it plays.
        RuntimeManager.PlayOneShotAttached(_returnHitSound, gameObject);
    }

    // Accessed in Player script
    public void PlayUnsheatheSound()
    {
        RuntimeManager.PlayOneShotAttached(_unsheatheSound, gameObject);
    }

    // Accessed in Player script
    public void IsBallStuck(bool isBallStuck)
    {
        _isBallStuck = isBallStuck;
        // The parameter is only pushed to a bounce that is playing; otherwise PlayBounceSound
        // applies it on the next bounce.
        if (_bounceSound.IsPlaying())
        {
            _bounceSound.SetParameter(_isBallStuckParameter, (_isBallStuck ? 1 : 0));
        }

    }

    // Bounce sound uses also another sound!
    public override void PlayBounceSound()
    {
        base.PlayBounceSound();
        // Set after Play so the new bounce instance gets the stuck state, 1 for stuck and 0 for
        // free.
        _bounceSound.SetParameter(_isBallStuckParameter, (_isBallStuck ? 1 : 0));
    }

    // Accessed in Player script
    public void PlayReturnLoopSound()
    {
        // Has to be stopped with StopReturnLoopSound, nothing here ends it.
        _returnLoopEmitter.Play();
    }

    // Accessed in Player script
    public void StopReturnLoopSound()
    {
        _returnLoopEmitter.Stop();
    }
}
