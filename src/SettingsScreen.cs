/*
 * Mirrors the fullscreen toggle. Init stores the state and sets the toggle without firing its
 * listeners. SetFullscreen applies exclusive fullscreen or windowed mode, then calls the save
 * callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SettingsScreen : MonoBehaviour
{
    [SerializeField]
    private Toggle toggle;

    private bool isFullScreen;
    public bool IsFullScreen => isFullScreen;

    private Action save;
    public void Init(bool isActive, Action saveSettings)
    {
        save = saveSettings;
        isFullScreen = isActive;
        toggle.SetIsOnWithoutNotify(isActive);
    }

    public void SetFullscreen(bool isActive) 
    {
        isFullScreen = isActive;
        Screen.fullScreen = isFullScreen;
        if (isActive)
        {
            Screen.fullScreenMode = FullScreenMode.ExclusiveFullScreen;
        }
        else
        {
            Screen.fullScreenMode = FullScreenMode.Windowed;
        }
        save?.Invoke();

    }
}
