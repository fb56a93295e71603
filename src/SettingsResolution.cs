using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Lists the resolutions the screen reports and tracks the one chosen; its width and height are
/// what gets saved.
/// </summary>
public class SettingsResolution : MonoBehaviour
{
    [SerializeField]
    private TMP_Dropdown resolutionDropdown;
    /// <summary>
    /// -1 means no resolution is chosen yet; ScreenWidth and ScreenHeight throw while it stays -1.
    /// </summary>
    private int currentResolutionIndex = -1;
    private Resolution[] availableResolutions;

    public int CurrentResolutionIndex => currentResolutionIndex;
    public int ScreenWidth => availableResolutions[currentResolutionIndex].width;
    public int ScreenHeight => availableResolutions[currentResolutionIndex].height;

    public void Init(int resolutionIndex,int width, int height, Action saveSettings)
    {
        availableResolutions = Screen.resolutions;

        resolutionDropdown.ClearOptions();
        List<string> options = new List<string>();
        string option = "";
        currentResolutionIndex = -1;
        

        for (int i = 0; i < availableResolutions.Length; i++)
        {
            option = $"{availableResolutions[i].width} x {availableResolutions[i].height} ({availableResolutions[i].refreshRate}Hz)";
            options.Add(option);

            // When several refresh rates share the saved width and height, the last matching entry
            // wins.
            if (availableResolutions[i].width == width &&
                availableResolutions[i].height == height)
            {
                currentResolutionIndex = i;
            }
        }
        // An unset saved index, or no width and height match, falls back to the last entry, then
        // stores it through the save callback.
        if (resolutionIndex == -1 || currentResolutionIndex == -1)
        {
            //Taking last index cuz it´s the most up to date 
            currentResolutionIndex = Screen.resolutions.Length - 1;
            saveSettings?.Invoke();
        }
        


        resolutionDropdown.AddOptions(options);
        // The value always refers to a listed entry here.
        resolutionDropdown.value = currentResolutionIndex;
        resolutionDropdown.RefreshShownValue();
    }

    public void SetResolution(int resolutionIndex)
    {
        currentResolutionIndex = resolutionIndex;
        Resolution resolution = availableResolutions[resolutionIndex];
        // Skips SetResolution when the screen already has the chosen size, avoiding an
        // extra mode change.
        if (Screen.width != resolution.width || Screen.height != resolution.height)
        {
            Screen.SetResolution(resolution.width, resolution.height, Screen.fullScreen);
        }
    }
}
