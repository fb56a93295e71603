/*
 * Plays a footstep one-shot attached to this object, so it follows the object while it sounds.
 */
using UnityEngine;
using FMODUnity;

public class FMODLizardSoundController : MonoBehaviour
{
    [SerializeField] private EventReference _footstepSound;

    public void PlayFootstepSound()
    {
        RuntimeManager.PlayOneShotAttached(_footstepSound, gameObject);
    }
}
