using FMODUnity;
using UnityEngine;

// Script is added to the Bomb Dropper
public class FMODBombDropperSoundController : MonoBehaviour
{
    /// <summary>
    /// Only hatch one-shots; the boss doors are handled by animation events elsewhere.
    /// </summary>
    [SerializeField] private EventReference _hatchOpenSound, _hatchCloseSound;

    // Accessed in Animation Event
    public void PlayOpenSound()
    {
        RuntimeManager.PlayOneShotAttached(_hatchOpenSound, gameObject);
    }

    // Accessed in Animation Event
    public void PlayCloseSound()
    {
        RuntimeManager.PlayOneShotAttached(_hatchCloseSound, gameObject);
    }
}
