using FMODUnity;
using UnityEngine;
using UnityEngine.EventSystems;

// Script is added to every button in the main menu
public class ButtonSound : MonoBehaviour, ISelectHandler
{
    // In Unity, some Emitter are used...
    // ...is, how it is for the moment, not the intended form of use for the Emitters!
    // Plays one time even without being in the FMOD Event Editor...Therefore, it is done this way!
    [SerializeField] protected EventReference _clickSound;
    [SerializeField] protected EventReference _highlightSound;

    // Click is placed on Lambda Button option <()=>
    public void PlayClickSound()
    {
        // Plays without a position, so it isn't placed in space.
        RuntimeManager.PlayOneShot(_clickSound);
    }

    // OnSelect is used to play the sound, that is also used when pressing the lambda ()=> properties
    public void OnSelect(BaseEventData eventData)
    {
        // Called through the EventSystem select hook, so keyboard or pad navigation triggers the
        // highlight too.
        RuntimeManager.PlayOneShot(_highlightSound);
    }
}
