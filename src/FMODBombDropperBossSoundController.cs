using FMODUnity;
using UnityEngine;

// Script is added to the Bomb Dropper
public class FMODBombDropperBossSoundController : MonoBehaviour
{
    [SerializeField] private EventReference _deathExplosionSound, _damageHitSound, _damageBraamSound,
        _startSound, _deathBraamSound, _bombReleaseSound;
    [SerializeField] private StudioEventEmitter _laserChargeSound, _laserAttackLoopSound, _swipeAttackSound;
    [SerializeField] private string _swipeAttackStateParameter = "Swipe_Attack_State";
    #region
    //Open door OneShot - Is actually played by BombDropperAnimationController.cs through AnimationEvents
    //in "BBr_Open" and "BBr_Close"
    #endregion

    // Accessed in SmallExplosion script (when destroyed)
    public void PlayDeathExplosionSounds()
    {
        RuntimeManager.PlayOneShot(_deathExplosionSound, transform.position);
    }

    // Accessed in DeathLedgeController script (when destroyed)
    public void PlayDeathBraamSound()
    {
        RuntimeManager.PlayOneShot(_deathBraamSound, transform.position);
        // Death also stops any laser and swipe sounds, so no loop survives the boss.
        StopLaserSounds();
        StopSwipeLeadupSound();
    }

    // Accessed in MoveAndDamage script (when damaged)
    public void PlayDamageSounds()
    {
        RuntimeManager.PlayOneShotAttached(_damageHitSound, gameObject);
        RuntimeManager.PlayOneShotAttached(_damageBraamSound, gameObject);
    }

    // Accessed in BombDropperLedgeController (start of combat)
    public void PlayStartSound()
    {
        // Attached, so it follows the boss while playing.
        RuntimeManager.PlayOneShotAttached(_startSound, gameObject);
    }

    // Accessed in BombDropper Script
    public void PlayBombReleaseSound()
    {
        RuntimeManager.PlayOneShotAttached(_bombReleaseSound, gameObject);
    }

    // Accessed in BombDropper script (laser attack state)
    public void PlayLaserChargeSound()
    {
        _laserChargeSound.Play();
    }

    // Accessed in BombDropper script (laser attack state)
    public void PlayLaserAttackLoopSound()
    {
        _laserAttackLoopSound.Play();
    }
    // Accessed in BombDropper script (when damaged and destroyed)
    public void StopLaserSounds()
    {
        // Stops both laser stages, whichever one is active.
        _laserAttackLoopSound.Stop();
        _laserChargeSound.Stop();
    }

    // Accessed in BombDropper script (swipe attack state)
    public void PlaySwipeAttackSound()
    {
        _swipeAttackSound.Play();
    }
    // Accessed in BombDropper script (when damaged and destroyed)
    public void StopSwipeLeadupSound()
    {
        _swipeAttackSound.Stop();
    }

    // Accessed in BombDropper script
    public void SetSwipeAttackState(float state)
    {
        // Sets a global parameter, so it applies to every event using this name and not only this
        // boss.
        RuntimeManager.StudioSystem.setParameterByName(_swipeAttackStateParameter, state); // labeled parameter in event set to discreet in the FMOD Event Editor
    }
}
