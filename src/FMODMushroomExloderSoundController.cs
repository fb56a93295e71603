/*
 * Plays jump and land one-shots attached to this object, so both follow it as it moves.
 */
using UnityEngine;
using FMODUnity;

public class FMODMushroomExloderSoundController : MonoBehaviour
{
    [SerializeField] EventReference _jumpSound;
    [SerializeField] EventReference _landSound;
    
    public void PlayJumpSound()
    {
        RuntimeManager.PlayOneShotAttached(_jumpSound, gameObject);
    }

    public void PlayLandSound()
    {
        RuntimeManager.PlayOneShotAttached(_landSound, gameObject);
    }
}
