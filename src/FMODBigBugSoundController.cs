using FMODUnity;
using UnityEngine;

// Script is added to the BigBug Prefab
// It is also inherited by the boss' script
public class FMODBigBugSoundController : MonoBehaviour
{
    [SerializeField] private EventReference _footstepSound;

    //Accessed in Animation
    public void PlayFootstepSound()
    {
        // Subclasses such as the boss reuse this footstep through inheritance.
        RuntimeManager.PlayOneShotAttached(_footstepSound, gameObject);
    }
}
