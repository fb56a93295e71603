/*
 * Sounds for one shell of the nut boss, driven individually and through the lists in
 * FMODNutBossSoundController. The ball impact is built as an instance so it can carry the ball's
 * speed and a reflection flag. The other one-shots are attached to this object. Three emitters
 * give looping sounds, and only the scrape loop checks IsPlaying.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;

public class FMODNutBossShellSoundController : MonoBehaviour
{
    [SerializeField] private EventReference _ballImpactSound;
    [SerializeField] private EventReference _shellImpactSound;
    [SerializeField] private EventReference _shellIdleSound;
    [SerializeField] private string _otherBallSpeedParameter = "Other_Ball_Speed";
    [SerializeField] private string _isReflectingBallParameter = "Is_Reflecting_Ball";


    [SerializeField] private StudioEventEmitter _shellScrapeEmitter;
    [SerializeField] private StudioEventEmitter _soloAttackRetreatEmitter;
    [SerializeField] private StudioEventEmitter _shellDeathWiggleEmitter;
    
    /// <summary>
    /// Both parameters are set before start, so the event begins with them. For example, speed 12
    /// with reflection true sends Other_Ball_Speed 12 and Is_Reflecting_Ball 1, and reflection
    /// false would send 0.
    /// </summary>
    public void PlayBallImpactSound(float BallSpeed, bool BallReflection)
    {
        EventInstance eventInstance = RuntimeManager.CreateInstance(_ballImpactSound);
        eventInstance.setParameterByName(_otherBallSpeedParameter, BallSpeed);
        eventInstance.setParameterByName(_isReflectingBallParameter, BallReflection ? 1 : 0);
        RuntimeManager.AttachInstanceToGameObject(eventInstance, gameObject.transform);
        eventInstance.start();
        // After release the handle is not used again, and FMOD frees the instance when it stops.
        eventInstance.release();
    }

    public void PlayShellImpactSound()
    {
        RuntimeManager.PlayOneShotAttached(_shellImpactSound, gameObject);
    }

    public void PlayShellIdleSound()
    {
        // A one-shot, not a loop, so each call plays the idle sound again.
        RuntimeManager.PlayOneShotAttached(_shellIdleSound, gameObject);
    }

    public void PlayShellScrapeSound()
    {
        // Only starts a stopped emitter, so the boss controller can call this repeatedly without
        // disturbing a running scrape.
        if(!_shellScrapeEmitter.IsPlaying())
        {
            _shellScrapeEmitter.Play();
        }
    }

    public void StopShellScrapeSound()
    {
        // Stops only while playing, matching the guard on the play side.
        if(_shellScrapeEmitter.IsPlaying())
        {
            _shellScrapeEmitter.Stop();
        }
    }

    public void PlaySoloAttackRetreatSound()
    {
        // No IsPlaying check here, unlike the scrape methods.
        _soloAttackRetreatEmitter.Play();
    }

    public void StopSoloAttackRetreatSound()
    {
        _soloAttackRetreatEmitter.Stop();
    }

    public void PlayShellDeathWiggleSound()
    {
        // Started for every shell together by FMODNutBossSoundController.PlayDeathWiggleSounds.
        _shellDeathWiggleEmitter.Play();
    }

    public void StopShellDeathWiggleSound()
    {
        _shellDeathWiggleEmitter.Stop();
    }
}
