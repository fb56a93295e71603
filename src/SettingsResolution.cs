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
        // An unset saved index overrides any width and height match with the last entry, then
        // stores it through the save callback.
        if (resolutionIndex == -1)
        {
            //Taking last index cuz it´s the most up to date 
            currentResolutionIndex = Screen.resolutions.Length - 1;
            saveSettings?.Invoke();
        }
        


        resolutionDropdown.AddOptions(options);
        // If nothing matched and the saved index was not -1, the value stays -1.
        resolutionDropdown.value = currentResolutionIndex;
        resolutionDropdown.RefreshShownValue();
    }

    public void SetResolution(int resolutionIndex)
    {
        currentResolutionIndex = resolutionIndex;
        Resolution resolution = availableResolutions[resolutionIndex];
        // Skips SetResolution when the chosen mode already matches the current one, avoiding an
        // extra mode change.
        if (!Screen.currentResolution.Equals(resolution))
        {
            Screen.SetResolution(resolution.width, resolution.height, Screen.fullScreen);
        }
    }
}
