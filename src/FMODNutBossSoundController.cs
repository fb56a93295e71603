/*
 * Drives the nut boss core's sounds and fans group calls out to each shell's controller and to
 * every connector stretch emitter. Single events are one-shots, either fixed at the current
 * position or attached to the core. The solo shoot sound is attached to a shell passed in. Looping
 * sounds have Play and Stop pairs. StopAllSounds covers only the connector, retreat and scrape
 * loops.
 */
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;

public class FMODNutBossSoundController : MonoBehaviour
{
    [SerializeField] private EventReference _shellImpactFull;
    [SerializeField] private EventReference _attackChargeFull;
    [SerializeField] private EventReference _attackFullRetreat;
    [SerializeField] private EventReference _soloAttackShoot;
    [SerializeField] private EventReference _soloAttackRotate;
    [SerializeField] private EventReference _damageHit;

    [SerializeField] private StudioEventEmitter _coreWiggleEmitter;
    [SerializeField] private StudioEventEmitter _introductionEmitter;
    /// <summary>
    /// Filled in the inspector. An empty list makes the connector methods do nothing, and every
    /// entry must be assigned or the loop fails on it.
    /// </summary>
    [SerializeField] private List<StudioEventEmitter> _connectorStretchEmitters;
    /// <summary>
    /// Each call below is forwarded to every shell in this list, in list order.
    /// </summary>
    [SerializeField] private List<FMODNutBossShellSoundController> _shellSoundControllers;

    public void PlayShellImpactFullSound()
    {
        // Fixed at the core's position when called.
        RuntimeManager.PlayOneShot(_shellImpactFull, transform.position);
    }

    public void PlayAttackChargeFullSound()
    {
        RuntimeManager.PlayOneShotAttached(_attackChargeFull, gameObject);
    }

    public void PlayAttackFullRetreatSound()
    {
        RuntimeManager.PlayOneShotAttached(_attackFullRetreat, gameObject);
    }

    public void PlaySoloAttackShootSound(GameObject shell)
    {
        // Attached to the given shell rather than the core, so the shot sound follows that shell.
        RuntimeManager.PlayOneShotAttached(_soloAttackShoot, shell);
    }

    public void PlaySoloAttackRotateSound()
    {
        // Fixed at the core's position, although the shoot sound is attached to a shell.
        RuntimeManager.PlayOneShot(_soloAttackRotate, transform.position);
    }

    public void PlayDamageHitSound()
    {
        RuntimeManager.PlayOneShotAttached(_damageHit, gameObject);
    }

    public void PlayIntroductionSound()
    {
        // The introduction keeps playing until StopIntroductionSound is called.
        _introductionEmitter.Play();
    }

    public void StopIntroductionSound()
    {
        _introductionEmitter.Stop();
    }

    /// <summary>
    /// The core wiggle and the death wiggle of every listed shell start together.
    /// </summary>
    public void PlayDeathWiggleSounds()
    {
        _coreWiggleEmitter.Play();
        foreach(var _shellSoundController in _shellSoundControllers)
        {
            _shellSoundController.PlayShellDeathWiggleSound();
        }
    }

    /// <summary>
    /// Stops the core wiggle and then each shell's wiggle. StopAllSounds does not call this.
    /// </summary>
    public void StopDeathWiggleSounds()
    {
        _coreWiggleEmitter.Stop();
        foreach(var _shellSoundController in _shellSoundControllers)
        {
            _shellSoundController.StopShellDeathWiggleSound();
        }
    }

    public void PlayConnectorStretchSounds()
    {
        // Each connector emitter starts with no IsPlaying check.
        foreach(var _connectorStretchEmitter in _connectorStretchEmitters)
        {
            _connectorStretchEmitter.Play();
        }
    }

    public void StopConnectorStretchSounds()
    {
        foreach(var _connectorStretchEmitter in _connectorStretchEmitters)
        {
            _connectorStretchEmitter.Stop();
        }
    }

    public void PlaySoloAttackRetreatSounds()
    {
        // Each shell starts its own retreat emitter, with no IsPlaying check.
        foreach(var _shellSoundController in _shellSoundControllers)
        {
            _shellSoundController.PlaySoloAttackRetreatSound();
        }
    }

    public void StopSoloAttackRetreatSounds()
    {
        foreach(var _shellSoundController in _shellSoundControllers)
        {
            _shellSoundController.StopSoloAttackRetreatSound();
        }
    }

    public void PlayShellScrapeSounds()
    {
        // Each shell skips starting if its scrape is already playing, so this can be called
        // repeatedly.
        foreach(var _shellSoundController in _shellSoundControllers)
        {
            _shellSoundController.PlayShellScrapeSound();
        }
    }

    public void StopShellScrapeSounds()
    {
        foreach(var _shellSoundController in _shellSoundControllers)
        {
            // Each shell stops only if its scrape is playing.
            _shellSoundController.StopShellScrapeSound();
        }
    }

    /// <summary>
    /// Stops connectors, retreats and scrapes. The introduction and the death wiggles keep playing
    /// until their own Stop methods are called.
    /// </summary>
    public void StopAllSounds()
    {
        StopConnectorStretchSounds();
        StopSoloAttackRetreatSounds();
        StopShellScrapeSounds();
    }
}
