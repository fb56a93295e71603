/*
 * Plays the inherited highlight sound only while the element has been marked active through
 * IsActive; it starts inactive.
 */
using UnityEngine;

public class MapElementButtonSound : ButtonSound
{
    #region Fields

    private bool _isActive = false;

    #endregion

    public void PlayHighlightSound()
    {
        if(_isActive)
            FMODUnity.RuntimeManager.PlayOneShot(_highlightSound);
    }

    public void IsActive(bool isActive)
    {
        _isActive = isActive;
    }
}
