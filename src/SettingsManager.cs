/*
 * Keeps the player's audio, graphics and language settings in a Databox object and moves them
 * between it and the settings controls. LoadSettings starts a database load; when the load event
 * fires, LoadAll reads each stored value and hands it to the volume sliders, the screen and
 * resolution components, the language dropdown and the active locale. SaveChanges copies the
 * control state back into the same entries and writes the database once. SaveGraphics, which the
 * screen and resolution components receive as a callback, only updates entries in memory.
 * ResetToDefault rebuilds the stored entries from the default tables and loads them again.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Databox;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

public class SettingsManager : MonoBehaviour
{
    /// <summary>
    /// When false, Start loads nothing, and the controls show stored values only after another
    /// caller runs LoadSettings.
    /// </summary>
    [SerializeField]
    private bool loadOnStartup = true;

    [Header("Saves")]
    [SerializeField]
    private DataboxObject settingsSave;

    /// <summary>
    /// Source of the Audio, Graphics and Langauge entries that SetupSettings copies into
    /// settingsSave.
    /// </summary>
    [SerializeField]
    private DataboxObject defaultTabels;

    [Header("Audio")]
    [SerializeField]
    private SettingsVolume masterVolume;

    [SerializeField]
    private SettingsVolume musicVolume;

    [SerializeField]
    private SettingsVolume soundVolume;

    [Header("Graphics")]
    [SerializeField]
    private SettingsResolution resolution;

    [SerializeField]
    private SettingsScreen screen;

    [Header("Language")]
    [SerializeField]
    private TMP_Dropdown languageDropdown;

    private void Start()
    {
        if (loadOnStartup)
        {
            LoadSettings();
        }
    }

    public void LoadSettings()
    {
        // Subscribes before loading so LoadAll is not missed if the event fires during
        // LoadDatabase itself.
        settingsSave.OnDatabaseLoaded += LoadAll;
        settingsSave.LoadDatabase();
    }

    private void LoadAll()
    {
        LoadVolumes(settingsSave);
        LoadGraphics(settingsSave);
        LoadLangauge(settingsSave);
    }

    //Methods used to load the respective parts
    private void LoadVolumes(DataboxObject settingsSave)
    {
        //Load the Master Volume Value
        float masterValue = settingsSave.GetData<FloatType>(
            DataTable_KEYS.Settings.TableName,
            DataTable_KEYS.Settings.Audio.EntryName,
            DataTable_KEYS.Settings.Audio._MasterVolume
            ).Value;
        masterVolume.Init(masterValue);

        //Load the Sound Volume Value
        float soundValue = settingsSave.GetData<FloatType>(
            DataTable_KEYS.Settings.TableName,
            DataTable_KEYS.Settings.Audio.EntryName,
            DataTable_KEYS.Settings.Audio._SoundVolume
            ).Value;
        soundVolume.Init(soundValue);

        //Load the Music Volume Value
        float musicValue = settingsSave.GetData<FloatType>(
            DataTable_KEYS.Settings.TableName,
            DataTable_KEYS.Settings.Audio.EntryName,
            DataTable_KEYS.Settings.Audio._MusicVolume
            ).Value;
        musicVolume.Init(musicValue);
    }

    private void LoadGraphics(DataboxObject settingsSave)
    {
        bool isFullscreen = settingsSave.GetData<BoolType>(
            DataTable_KEYS.Settings.TableName,
            DataTable_KEYS.Settings.Graphics.EntryName,
            DataTable_KEYS.Settings.Graphics._IsFullscreen
            ).Value;
        // The screen is set up first so that, if resolution.Init falls back and calls
        // SaveGraphics, IsFullScreen already holds the loaded flag.
        screen.Init(isFullscreen, SaveGraphics);

        int resolutionIndex = settingsSave.GetData<IntType>(
            DataTable_KEYS.Settings.TableName,
            DataTable_KEYS.Settings.Graphics.EntryName,
            DataTable_KEYS.Settings.Graphics._ResolutionIndex
            ).Value;
        int screenWidth = settingsSave.GetData<IntType>(
            DataTable_KEYS.Settings.TableName,
            DataTable_KEYS.Settings.Graphics.EntryName,
            DataTable_KEYS.Settings.Graphics._ResolutionWidth
            ).Value;
        int screenHeight = settingsSave.GetData<IntType>(
            DataTable_KEYS.Settings.TableName,
            DataTable_KEYS.Settings.Graphics.EntryName,
            DataTable_KEYS.Settings.Graphics._ResolutionHeight
            ).Value;
        // resolution.Init picks its entry by matching width and height against Screen.resolutions.
        // The stored index only counts when it is -1, which forces the last listed resolution.
        resolution.Init(resolutionIndex, screenWidth, screenHeight, SaveGraphics);
    }

    private void LoadLangauge(DataboxObject settingsSave)
    {

        // Clear existing options
        languageDropdown.options.Clear();

        // Add new options based on available locales

        Dictionary<string, int> localeDictionary = new Dictionary<string, int>();

        // Dropdown positions follow the AvailableLocales order, so a dropdown value doubles as a
        // locale index here and in SetLanguageIndex and SaveLanguage.
        int index = 0;
        foreach (UnityEngine.Localization.Locale locale in LocalizationSettings.AvailableLocales.Locales)
        {
            // Dictionary.Add throws if two locales share a LocaleName.
            localeDictionary.Add(locale.LocaleName, index);
            index++;

            TMP_Dropdown.OptionData optionData = new TMP_Dropdown.OptionData(FormatLocaleName(locale.LocaleName));
            languageDropdown.options.Add(optionData);
        }

        int languageID = settingsSave.GetData<IntType>(
            DataTable_KEYS.Settings.TableName,
            DataTable_KEYS.Settings.Langauge.EntryName,
            DataTable_KEYS.Settings.Langauge._LanguageID
            ).Value;
        // -1 marks a language never chosen: the dropdown shows the locale already selected, and
        // SelectedLocale is left as it is.
        if (languageID == -1)
        {
            languageDropdown.value = localeDictionary[LocalizationSettings.SelectedLocale.LocaleName];
            return;
        }
        // A stored ID outside the locale list makes the Locales indexer throw.
        languageDropdown.value = languageID;
        LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.Locales[languageID];
    }

    /// <summary>
    /// Strips the last parenthesized suffix, and the space before it, from a locale name. "English
    /// (United States) (en-US)" becomes "English (United States)", because the lazy first group
    /// grows until the parenthesis that closes at the very end. A name that does not end in ")"
    /// does not match and is returned unchanged.
    /// </summary>
    public string FormatLocaleName(string input)
    {
        // Regular expression to capture the language name and the English name in parentheses
        string pattern = @"^(.*?)\s*\(([^)]+)\)$"; // Matches the full locale name and captures the part inside parentheses

        // Replace the input with the captured part before the parentheses
        string result = Regex.Replace(input, pattern, m => m.Groups[1].Value); // Remove the parentheses and leave the captured group

        return result;
    }

    private void OnDisable()
    {
        // Drops the LoadAll handler so a load finishing while this object is disabled leaves the
        // controls untouched.
        settingsSave.OnDatabaseLoaded -= LoadAll;
    }

    //Here will be the save methods
    public void SaveChanges()
    {
        // These three calls only change entries in memory; SaveDatabase below writes them all at
        // once.
        SaveVolumes();
        SaveGraphics();
        SaveLanguage();
        settingsSave.SaveDatabase();
    }

    private void SaveVolumes()
    {
        //Save the Master Volume Value
        settingsSave.GetData<FloatType>(
            DataTable_KEYS.Settings.TableName,
            DataTable_KEYS.Settings.Audio.EntryName,
            DataTable_KEYS.Settings.Audio._MasterVolume
            ).Value = masterVolume.VolumeValue; ;

        //Save the Sound Volume Value
        settingsSave.GetData<FloatType>(
            DataTable_KEYS.Settings.TableName,
            DataTable_KEYS.Settings.Audio.EntryName,
            DataTable_KEYS.Settings.Audio._SoundVolume
            ).Value = soundVolume.VolumeValue;
        //Save the Music Volume Value
        settingsSave.GetData<FloatType>(
            DataTable_KEYS.Settings.TableName,
            DataTable_KEYS.Settings.Audio.EntryName,
            DataTable_KEYS.Settings.Audio._MusicVolume
            ).Value = musicVolume.VolumeValue;
    }

    /// <summary>
    /// ScreenWidth and ScreenHeight index the resolution list with CurrentResolutionIndex, so
    /// resolution.Init must have run first, whether this is called directly or as the callback.
    /// </summary>
    private void SaveGraphics()
    {
        settingsSave.GetData<BoolType>(
            DataTable_KEYS.Settings.TableName,
            DataTable_KEYS.Settings.Graphics.EntryName,
            DataTable_KEYS.Settings.Graphics._IsFullscreen
            ).Value = screen.IsFullScreen;
        settingsSave.GetData<IntType>(
            DataTable_KEYS.Settings.TableName,
            DataTable_KEYS.Settings.Graphics.EntryName,
            DataTable_KEYS.Settings.Graphics._ResolutionIndex
            ).Value = resolution.CurrentResolutionIndex;
        settingsSave.GetData<IntType>(
            DataTable_KEYS.Settings.TableName,
            DataTable_KEYS.Settings.Graphics.EntryName,
            DataTable_KEYS.Settings.Graphics._ResolutionWidth
            ).Value = resolution.ScreenWidth;
        settingsSave.GetData<IntType>(
            DataTable_KEYS.Settings.TableName,
            DataTable_KEYS.Settings.Graphics.EntryName,
            DataTable_KEYS.Settings.Graphics._ResolutionHeight
            ).Value = resolution.ScreenHeight;
    }

    private void SaveLanguage()
    {
        settingsSave.GetData<IntType>(
            DataTable_KEYS.Settings.TableName,
            DataTable_KEYS.Settings.Langauge.EntryName,
            DataTable_KEYS.Settings.Langauge._LanguageID
            ).Value = languageDropdown.value;
    }

    /// <summary>
    /// SetupSettings rewrites the stored entries from the defaults, then LoadSettings reads them
    /// again and re-initializes every control.
    /// </summary>
    public void ResetToDefault()
    {
        SetupSettings();
        LoadSettings();
    }
    public void SetupSettings()
    {
        //1. Save to Database and clear from Json
        settingsSave.SaveDatabase();

        //2.Load Defaulttabels from Json and Load into Database
        defaultTabels.LoadDatabase();

        //3.Clear Save File
        settingsSave.ClearDatabase();

        //4. Setup settings from default tables
        defaultTabels.RegisterToDatabase(settingsSave, DataTable_KEYS.Settings.TableName, DataTable_KEYS.Settings.Audio.EntryName,DataTable_KEYS.Settings.Audio.EntryName);
        defaultTabels.RegisterToDatabase(settingsSave, DataTable_KEYS.Settings.TableName, DataTable_KEYS.Settings.Graphics.EntryName, DataTable_KEYS.Settings.Graphics.EntryName);
        defaultTabels.RegisterToDatabase(settingsSave, DataTable_KEYS.Settings.TableName, DataTable_KEYS.Settings.Langauge.EntryName, DataTable_KEYS.Settings.Langauge.EntryName);


        // Writes the entries rebuilt from the defaults before any reload.
        settingsSave.SaveDatabase();
    }

    public void SetLanguageIndex(int index)
    {
        // index is a dropdown position and matches the locale order set up in LoadLangauge. An
        // index outside the locale list throws.
        LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.Locales[index];
    }
}
