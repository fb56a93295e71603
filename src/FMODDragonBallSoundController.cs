using FMODUnity;
using UnityEngine;

// Script is added to the Dragon Ball Prefab
public class FMODDragonBallSoundController : FMODBallSoundController
{
    [SerializeField] private EventReference _cooldownEndSound, _petrifySound;
    [SerializeField] private string _isBallStoneParameter = "Is_Ball_Stone";

    private bool _isBallCooldown;

    // All these methods are accessed like the regular Ball Sounds in the Player Script or the DragonBossAnimationController

    public void DragonSpawn()
    {
        // Cooldown is on from spawn, so sounds use the stone variant until CooldownEnd.
        _isBallCooldown = true;
    }

    public void CooldownEnd()
    {
        _isBallCooldown = false;
        RuntimeManager.PlayOneShotAttached(_cooldownEndSound, gameObject);
    }

    public void PetrifyBall()
    {
        RuntimeManager.PlayOneShotAttached(_petrifySound, gameObject);
    }
    // Bounces and Hits can be done in 2 states, so the stone parameter is set after the base class implementation.
    public override void PlayBounceSound()
    {
        base.PlayBounceSound();
        // Set after Play: 1 while in cooldown (stone), 0 otherwise.
        _bounceSound.SetParameter(_isBallStoneParameter, (_isBallCooldown ? 1 : 0));
    }

    public override void PlayHitSound()
    {
        base.PlayHitSound();
        // Hit uses the same stone flag as bounces.
        _hitSound.SetParameter(_isBallStoneParameter, (_isBallCooldown ? 1 : 0));
    }
}
