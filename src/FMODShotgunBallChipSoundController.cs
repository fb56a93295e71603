/*
 * Maps a kick count of 1 to 3 to three successive shotgun events: chamber, reload and shoot. A
 * separate hit sound plays at a caller-given position.
 */
using UnityEngine;
using FMODUnity;

public class FMODShotgunBallChipSoundController : MonoBehaviour
{
    [SerializeField] EventReference _shotgunChamberSound;
    [SerializeField] EventReference _shotgunReloadSound;
    [SerializeField] EventReference _shotgunShootSound;
    [SerializeField] EventReference _shotgunHitSound;

    [SerializeField] string _shotgunKickCountParameter = "Ball_Chip_Shotgun_Kick";

    public void PlayShotgunKickSound(int kickCount)
    {
        // Count 1 plays the chamber and count 2 the reload, both attached. Count 3 fires the shot
        // fixed where it was taken. Any other count, such as 0 or 4, plays nothing.
        if(kickCount == 1)
        {
            RuntimeManager.PlayOneShotAttached(_shotgunChamberSound, gameObject);
        }
        else if(kickCount == 2)
        {
            RuntimeManager.PlayOneShotAttached(_shotgunReloadSound, gameObject);
        }
        else if(kickCount == 3)
        {
            RuntimeManager.PlayOneShot(_shotgunShootSound, transform.position);
        }
    }

    public void PlayShotgunHitSound(Vector2 hitPosition)
    {
        // The Vector2 converts to a Vector3 with z set to 0.
        RuntimeManager.PlayOneShot(_shotgunHitSound, hitPosition);
    }
}
