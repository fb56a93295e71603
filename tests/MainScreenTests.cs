/*
 * Tests the main screen's panels, each built from components in code: settings with their stored
 * copy, the slider sound, localised strings and fonts, the character selection cards and stats,
 * redeem codes, the password field toggle and the control scheme. The constructor registers an
 * English and a German locale and clears what RuntimeManager has recorded; Dispose removes the
 * locales again because LocalizationSettings is static. Each region's Build method wires widgets
 * to their components as the scene would, then advances frames so the start code runs. Tests then
 * change widgets and check both the live effect and, through Stored, the database written at the
 * save path.
 */
using System.Collections.Generic;
using System.Linq;
using Databox;
using DG.Tweening;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The other jobs of the main screen: settings and localisation, character selection, redeem codes and the control scheme.
/// </summary>
public class MainScreenTests : GameTest
{
    /// <summary>
    /// Registration order makes English index 0 and German index 1; the language dropdown values in
    /// the tests rely on it.
    /// </summary>
    private readonly Locale English = MakeLocale("English (en)"), German = MakeLocale("Deutsch (German)");

    public MainScreenTests()
    {
        // Clears the VCA volumes and event instances recorded by earlier tests, since the
        // assertions read them directly.
        RuntimeManager.ResetRecord();
        LocalizationSettings.AvailableLocales.Locales.AddRange(new[] { English, German });
        LocalizationSettings.SelectedLocale = English;
    }

    public override void Dispose()
    {
        base.Dispose();
        // Without this the next test would start with these locales and this selection still in
        // the static settings.
        LocalizationSettings.AvailableLocales.Locales.Clear();
        LocalizationSettings.SelectedLocale = null;
    }

    private static Locale MakeLocale(string name)
    {
        var locale = ScriptableObject.CreateInstance<Locale>();
        locale.LocaleName = name;
        return locale;
    }

    private static GameObject Ui(string name, Transform parent = null)
    {
        var go = new GameObject(name, typeof(RectTransform));
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>
    /// Registers the component's GameObject as a prefab with the engine host and returns the same
    /// component, so the call can sit inside a Set argument.
    /// </summary>
    private static T Prefab<T>(T component) where T : Component
    {
        EngineHost.MakePrefab(component.gameObject);
        return component;
    }

    /// <summary>
    /// Alpha is left out of colour comparisons; the redeem tests check the prompt's alpha on its
    /// own.
    /// </summary>
    private static (float r, float g, float b) Rgb(Color c) => (c.r, c.g, c.b);

    /// <summary>
    /// Opens a second database object at the save's path and loads it, so assertions see what was
    /// written, not the values still in memory.
    /// </summary>
    private DataboxObject Stored(DataboxObject save)
    {
        var stored = Db(save.savePath, true);
        stored.LoadDatabase();
        return stored;
    }

    #region Settings
    private Slider master, music;
    private TMP_Dropdown resolution, language;
    private Toggle fullscreen;
    private SettingsManager settings;

    /// <summary>The settings panel; the widgets' change events call the setters, as wired in the scene.</summary>
    private void BuildSettings()
    {
        // Each volume gets a slider whose change event calls SetVolume for its VCA path; the sound
        // slider is not kept by the tests.
        SettingsVolume Volume(string vca, out Slider slider)
        {
            slider = Add<Slider>();
            var volume = Add<SettingsVolume>(("VCAPath", vca), ("slider", slider));
            slider.onValueChanged.AddListener(volume.SetVolume);
            return volume;
        }
        resolution = Add<TMP_Dropdown>();
        var res = Add<SettingsResolution>(("resolutionDropdown", resolution));
        resolution.onValueChanged.AddListener(res.SetResolution);
        fullscreen = Add<Toggle>();
        var screen = Add<SettingsScreen>(("toggle", fullscreen));
        fullscreen.onValueChanged.AddListener(screen.SetFullscreen);
        language = Add<TMP_Dropdown>();
        settings = Add<SettingsManager>(("settingsSave", SettingsSave), ("defaultTabels", DefaultTables), ("masterVolume", Volume("vca:/Master", out master)),
            ("musicVolume", Volume("vca:/Music", out music)), ("soundVolume", Volume("vca:/Sound", out _)), ("resolution", res), ("screen", screen), ("languageDropdown", language));
        // Hooked up after the manager exists, because the listener is the manager's own setter.
        language.onValueChanged.AddListener(settings.SetLanguageIndex);
        // One frame lets the manager read the save into the widgets and apply it.
        EngineHost.Frame();
    }

    [Fact]
    public void SettingsAreAppliedStoredAndAppliedAgainOnNextStart()
    {
        BootSaves();
        BuildSettings();
        Assert.Equal(1f, RuntimeManager.VcaVolumes["vca:/Master"]);
        // Dropdown options drop the bracketed part of each locale name: "English (en)" becomes
        // "English", "Deutsch (German)" becomes "Deutsch".
        Assert.Equal(new[] { "English", "Deutsch" }, language.options.Select(o => o.text));

        master.value = 0.4f;
        music.value = 0.2f;
        // Index 0 is 1280 x 720; the theory below shows index 1 is 1920 wide.
        resolution.value = 0;
        fullscreen.isOn = false;
        language.value = 1;
        Assert.Equal(0.4f, RuntimeManager.VcaVolumes["vca:/Master"]);
        Assert.Equal((1280, 720), (Screen.currentResolution.width, Screen.currentResolution.height));
        Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
        Assert.Same(German, LocalizationSettings.SelectedLocale);

        settings.SaveChanges();
        var stored = Stored(SettingsSave);
        Assert.Equal(0.4f, stored.GetData<FloatType>("Settings", "Audio", "MasterVolume").Value);
        Assert.Equal(1280, stored.GetData<IntType>("Settings", "Graphics", "ResolutionWidth").Value);
        Assert.False(stored.GetData<BoolType>("Settings", "Graphics", "IsFullscreen").Value);
        Assert.Equal(1, stored.GetData<IntType>("Settings", "Language", "LanguageID").Value);

        // Next start: the stored values come back into the widgets, the VCAs and the locale.
        EngineHost.Reset();
        RuntimeManager.ResetRecord();
        LocalizationSettings.SelectedLocale = English;
        BootSaves();
        BuildSettings();
        Assert.Equal((0.4f, 0.2f), (master.value, music.value));
        Assert.Equal((0.4f, 0.2f), (RuntimeManager.VcaVolumes["vca:/Master"], RuntimeManager.VcaVolumes["vca:/Music"]));
        Assert.Equal((0, false), (resolution.value, fullscreen.isOn));
        Assert.Same(German, LocalizationSettings.SelectedLocale);
    }

    [Fact]
    public void ResetRestoresTheDefaults()
    {
        BootSaves();
        BuildSettings();
        master.value = 0.3f;
        fullscreen.isOn = false;
        language.value = 1;
        settings.SaveChanges();

        // Reset must both restore the widgets and VCAs to 1, fullscreen and English, and write
        // those defaults to the stored save.
        settings.ResetToDefault();
        Assert.Equal((1f, 1f), (master.value, RuntimeManager.VcaVolumes["vca:/Master"]));
        Assert.True(fullscreen.isOn);
        Assert.Equal((0, English), (language.value, LocalizationSettings.SelectedLocale));
        var stored = Stored(SettingsSave);
        Assert.Equal(1f, stored.GetData<FloatType>("Settings", "Audio", "MasterVolume").Value);
        Assert.True(stored.GetData<BoolType>("Settings", "Graphics", "IsFullscreen").Value);
        Assert.Equal(0, stored.GetData<IntType>("Settings", "Language", "LanguageID").Value);
    }

    [Theory]
    [InlineData(-1, 1280, 720)]
    [InlineData(0, 2560, 1440)] // saved on another monitor: a size the screen does not list
    public void UnsetLanguageKeepsTheActiveLocaleAndUnsetOrUnlistedResolutionTakesTheLastOne(int index, int width, int height)
    {
        BootSaves();
        // LanguageID -1 means no language chosen, so the German locale active beforehand must stay
        // and the dropdown must show index 1.
        SettingsSave.GetData<IntType>("Settings", "Language", "LanguageID").Value = -1;
        SettingsSave.GetData<IntType>("Settings", "Graphics", "ResolutionIndex").Value = index;
        SettingsSave.GetData<IntType>("Settings", "Graphics", "ResolutionWidth").Value = width;
        SettingsSave.GetData<IntType>("Settings", "Graphics", "ResolutionHeight").Value = height;
        // Saved before the panel is built, so the stored database holds these values too.
        SettingsSave.SaveDatabase();
        LocalizationSettings.SelectedLocale = German;

        BuildSettings();
        Assert.Equal((1, German), (language.value, LocalizationSettings.SelectedLocale));
        Assert.Equal(1, resolution.value);
        Assert.Equal(1, SettingsSave.GetData<IntType>("Settings", "Graphics", "ResolutionIndex").Value);
        Assert.Equal(1920, SettingsSave.GetData<IntType>("Settings", "Graphics", "ResolutionWidth").Value);
    }

    [Fact]
    public void SliderSoundSnapsToTenthsAndPlaysOncePerStep()
    {
        var slider = Add<Slider>();
        var sound = Add<FMODPlaySliderSound>(("_slider", slider), ("_sliderSound", EventReference.Find("event:/UI/Slider")),
            ("_highlightSound", EventReference.Find("event:/UI/Highlight")));
        slider.onValueChanged.AddListener(_ => sound.PlayEventWithSliderValue());
        EngineHost.Frame();

        // Values snap to tenths: 0.46 and 0.54 both become 0.5, 0.61 becomes 0.6. Only a change of
        // step plays the sound, so two slider events are expected, with parameter 5 and then 6
        // (tenths times ten).
        slider.value = 0.46f;
        slider.value = 0.54f;
        slider.value = 0.61f;
        // Selecting the slider starts the highlight sound exactly once.
        sound.OnSelect(null);
        Assert.Equal(0.6f, slider.value, 4);
        var steps = RuntimeManager.Instances.Where(i => i.Path == "event:/UI/Slider").Select(i => i.Parameters["UI_Slider_Value"]).ToList();
        // Parameters are rounded to three places so float error in the tenths does not fail the
        // comparison.
        Assert.Equal(new[] { 5f, 6f }, steps.Select(s => (float)System.Math.Round(s, 3)));
        Assert.Single(RuntimeManager.Instances, i => i.Path == "event:/UI/Highlight" && i.Started);
    }

    [Fact]
    public void LanguageChoiceSwitchesLocalizedStringsAndFonts()
    {
        var fontEn = ScriptableObject.CreateInstance<TMP_FontAsset>();
        var fontDe = ScriptableObject.CreateInstance<TMP_FontAsset>();
        LocalizationSettings.AddEntry("Fonts", "Main", fontEn, English);
        LocalizationSettings.AddEntry("Fonts", "Main", fontDe, German);
        LocalizationSettings.AddEntry("Balls", "b_basic", "Basic ball", English);
        LocalizationSettings.AddEntry("Balls", "b_basic", "Grundball", German);
        var text = Add<TextMeshProUGUI>();
        // The font event looks up the "Main" entry of the "Fonts" table for the selected locale,
        // puts it on the text and reports it through OnUpdateAsset.
        var fontEvent = text.gameObject.AddComponent<LocalizeTMPFontEvent>();
        fontEvent.AssetReference.TableReference = "Fonts";
        fontEvent.AssetReference.TableEntryReference = "Main";
        TMP_FontAsset heard = null;
        fontEvent.OnUpdateAsset.AddListener(f => heard = f);
        BootSaves();
        BuildSettings();
        Assert.Same(fontEn, text.font);
        Assert.Equal("Basic ball", LocalizeString.GetBallsLocalization("b_basic"));

        // Choosing German must swap both the font and the ball names returned by LocalizeString.
        language.value = 1;
        Assert.Same(fontDe, text.font);
        Assert.Same(fontDe, heard);
        Assert.Equal("Grundball", LocalizeString.GetBallsLocalization("b_basic"));
    }
    #endregion

    #region Character selection
    private CharacterSelectionWindow window;
    private TMP_Text description, hpText, critText;
    private Image[] hpPoints;
    private Button selectButton;
    private InventoryContainer itemSlots;
    private UnityEngine.InputSystem.PlayerInput playerInput;
    private readonly Sprite light = new Sprite(), dark = new Sprite(), pinkDark = new Sprite(), pinkLight = new Sprite();

    /// <summary>
    /// Each id is moved from the locked to the unlocked list, then the game save is written.
    /// </summary>
    private void Unlock(params string[] ids)
    {
        foreach (var id in ids)
        {
            DataBoxTools.RemoveLockedCharacter(GameSave, id);
            DataBoxTools.AddUnlockedCharacter(GameSave, id);
        }
        GameSave.SaveDatabase();
    }

    /// <summary>
    /// A stat line with a name and a value text; when point images are given, a points view with
    /// the light, dark, pinkDark and pinkLight sprites is attached as well.
    /// </summary>
    private StatLine Line(out TMP_Text value, Image[] points = null)
    {
        value = Add<TextMeshProUGUI>();
        var line = Add<StatLine>(("nameText", Add<TextMeshProUGUI>()), ("valueText", value));
        if (points != null)
        {
            Set(line, ("statLinePoints", Add<StatLinePoints>(("pointImages", points), ("sLight", light), ("sDark", dark), ("pinkDark", pinkDark), ("pinkLight", pinkLight))));
        }
        return line;
    }

    private static T Card<T>() where T : CharacterSelectionCard
    {
        var go = Ui(typeof(T).Name);
        var card = Set(go.AddComponent<T>(), ("characterImage", go.AddComponent<Image>()), ("nameTextField", Ui("Name", go.transform).AddComponent<TextMeshProUGUI>()));
        // Only the variant card gets the switch button that cycles its variants.
        if (card is CharacterSelectionCardVariant)
        {
            Set(card, ("switchButton", Ui("Switch", go.transform).AddComponent<Button>()));
        }
        return Prefab(card);
    }

    /// <summary>The character selection panel of the main screen: cards, stat lines, loadout preview and buttons.</summary>
    private void BuildSelection()
    {
        // An EventSystem is needed because the window moves UI focus to the select button.
        new GameObject("EventSystem").AddComponent<EventSystem>();
        Add<ItemDescriptionCreator>(("positiveColor", Color.green), ("negativeColor", Color.red));
        playerInput = Add<UnityEngine.InputSystem.PlayerInput>();
        var ball = Ui("Ball");
        var ballPrefab = Prefab(Set(ball.AddComponent<InventoryBall>(), ("miniSlotView", Ui("Mini", ball.transform).AddComponent<MiniChipSlotsView>())));
        var chipPrefab = Prefab(Ui("Chip").AddComponent<InventoryChip>());
        var slotPrefab = Prefab(Ui("Slot").AddComponent<InventorySlot>());
        itemSlots = Set(Ui("Items").AddComponent<InventoryContainer>(), ("slotPrefab", slotPrefab));
        var items = Add<CharacterSelectionItems>(("itemContainer", itemSlots), ("initial", Initial), ("inventoryBallPrefab", ballPrefab), ("inventoryChipPrefab", chipPrefab));
        // Five HP point images: at 5 HP all are light, at 7 HP the first two are pinkDark and the
        // rest light, on a locked card all are dark.
        hpPoints = Enumerable.Range(0, 5).Select(_ => Add<Image>()).ToArray();
        var stats = Add<CharacterStatInfo>(("hp", Line(out hpText, hpPoints)), ("critChance", Line(out critText)));
        description = Add<TextMeshProUGUI>();
        selectButton = Add<Button>();
        window = Set(Ui("Cards").AddComponent<CharacterSelectionWindow>(), ("gameSave", GameSave), ("initial", Initial), ("playerInput", playerInput),
            ("characterSelectionCardPrefab", Card<CharacterSelectionCard>()), ("characterSelectionCardVariantPrefab", Card<CharacterSelectionCardVariant>()),
            ("characterSelectionItems", items), ("characterStatInfo", stats), ("description", description), ("tutorialToggle", Add<Toggle>()), ("selectBtn", selectButton));
        EngineHost.Frames(2);
    }

    /// <summary>
    /// ID of the item in the given preview slot, or null when the slot is empty.
    /// </summary>
    private string PreviewItem(int slot) => itemSlots.Slots[slot].DepositItem?.ID;

    private string StoredLastCharacter() => Stored(GameSave).GetData<StringType>("GameProgression", "LastGame", "LastCharacterID").Value;

    [Fact]
    public void LeftAndRightMoveThroughTheCharactersAndSelectStoresTheMiddleCard()
    {
        BootSaves();
        Unlock("GoalieGina");
        BuildSelection();
        // The panel opens on StrikerSteve, with a description key, 5 HP, 5 % crit and a b_basic
        // ball and c_shield chip in the preview.
        Assert.Equal(("StrikerSteve_desc", "5", "5 %"), (description.text, hpText.text, critText.text));
        Assert.Equal(new[] { "b_basic", "c_shield", null, null }, Enumerable.Range(0, 4).Select(PreviewItem));
        Assert.All(hpPoints, p => Assert.Same(light, p.sprite));

        window.GoRight();
        Assert.Equal(("GoalieGina_desc", "7"), (description.text, hpText.text));
        Assert.Equal(new[] { "b_heavy", "c_shield" }, Enumerable.Range(0, 2).Select(PreviewItem));
        Assert.Equal(new[] { pinkDark, pinkDark, light, light, light }, hpPoints.Select(p => p.sprite));

        // The locked character: black card, zero stats, no select.
        window.GoRight();
        var locked = Object.FindObjectsOfType<CharacterSelectionCard>().Single(c => c.charID == "locked");
        Assert.Equal(Color.black, EngineHost.GetField<Image>(locked, "characterImage").color);
        Assert.Equal(("*****************", "0", "0 %"), (description.text, hpText.text, critText.text));
        Assert.All(hpPoints, p => Assert.Same(dark, p.sprite));
        Assert.False(selectButton.interactable);
        window.GoRight();
        Assert.Equal("0", hpText.text);

        // Going back to an unlocked card re-enables select and gives it focus; Select writes the
        // middle card's id to the stored game save.
        window.GoLeft();
        Assert.Equal("GoalieGina_desc", description.text);
        Assert.True(selectButton.interactable);
        Assert.Same(selectButton.gameObject, EventSystem.current.currentSelectedGameObject);
        window.Select();
        Assert.Equal("GoalieGina", StoredLastCharacter());
    }

    [Fact]
    public void VariantsShareOneCardAheadOfTheOthersAndSelectTakesTheShownVariant()
    {
        BootSaves();
        Unlock("DribbleDan", "GoalieGina");
        // Giving both characters the same Variant value puts them on one variant card, which
        // appears ahead of StrikerSteve and shows one member at a time.
        Initial.GetData<StringType>("Characters", "GoalieGina", "Variant").Value = "GoalieGina";
        Initial.GetData<StringType>("Characters", "DribbleDan", "Variant").Value = "GoalieGina";
        BuildSelection();
        var group = Object.FindObjectOfType<CharacterSelectionCardVariant>();
        Assert.Equal(("GoalieGina", "GoalieGina_desc"), (group.charID, description.text));
        string[] Shown() => group.GetComponentsInChildren<CharacterSelectionCard>(true).Where(c => c != group && c.gameObject.activeSelf).Select(c => c.charID).ToArray();
        Assert.Equal(new[] { "GoalieGina" }, Shown());

        // NextVariant swaps the shown member and the card's charID, and Select takes that shown
        // member.
        group.NextVariant();
        Assert.Equal("DribbleDan", group.charID);
        Assert.Equal(new[] { "DribbleDan" }, Shown());
        window.Select();
        Assert.Equal("DribbleDan", StoredLastCharacter());
        window.GoRight();
        Assert.Equal("StrikerSteve_desc", description.text);
        // Both characters were unlocked, so no locked character remains to add a locked card.
        Assert.Empty(DataBoxTools.GetLockedCharacters(GameSave).Value);
    }

    [Fact]
    public void AxisMovesOneCardPerPressOnlyAfterHalfASecond()
    {
        BootSaves();
        Unlock("GoalieGina");
        BuildSelection();
        var actions = ScriptableObject.CreateInstance<InputActionAsset>();
        var axis = actions.AddActionMap("UI").AddAction("SwitchCharacter");
        actions.AddActionMap("Player");
        playerInput.actions = actions;
        axis.started += window.GoOnAxis;
        axis.performed += window.GoOnAxis;
        // Called with true before the presses below.
        window.SwitchCurrentActionMap(true);

        // A press right after the panel opens does nothing; after half a second one press moves
        // one card.
        axis.Press(1f);
        Assert.Equal("StrikerSteve_desc", description.text);
        EngineHost.Run(0.5f);
        axis.Press(1f);
        Assert.Equal("GoalieGina_desc", description.text);
        // Releasing to 0 and pressing -1 counts as a new press and moves back one card.
        axis.Press(0f);
        axis.Press(-1f);
        Assert.Equal("StrikerSteve_desc", description.text);
        window.Select();
        // After Select, axis presses no longer move the cards.
        axis.Press(1f);
        Assert.Equal("StrikerSteve_desc", description.text);
    }

    [Fact]
    public void StatWindowShowsTheRunCharacterAndFollowsItsChanges()
    {
        BootSaves();
        // Copies GoalieGina's character entry into the run save's Game table as its Character
        // entry.
        Initial.RegisterToDatabase(RunSave, "Characters", "GoalieGina", "Game", "Character");
        RunSave.SaveDatabase();
        Add<CharacterStatWindow>(("runSave", RunSave), ("hp", Line(out hpText)), ("critChance", Line(out critText)));
        EngineHost.Frame();
        Assert.Equal(("7", "5 %"), (hpText.text, critText.text));

        // The window must follow changes to the run save without a frame passing: 9 HP and 12 %
        // crit show at once.
        RunSave.GetData<IntType>("Game", "Character", "MaxHealth").Value = 9;
        RunSave.GetData<IntType>("Game", "Character", "Crit Chance").Value = 12;
        Assert.Equal(("9", "12 %"), (hpText.text, critText.text));
    }
    #endregion

    #region Redeem codes
    private TMP_InputField codeField;
    private TMP_Text prompt;

    private ReedemSystem BuildRedeem()
    {
        BootSaves();
        // Adds GoalieGina to the list of codes that unlock characters.
        DefaultTables.GetData<StringListType>("GameProgression", "ReedemCodes", "Characters").Value.Add("GoalieGina");
        new GameObject("EventSystem").AddComponent<EventSystem>();
        codeField = Add<TMP_InputField>();
        prompt = Add<TextMeshProUGUI>();
        var redeem = Add<ReedemSystem>(("gameSave", GameSave), ("defaultTables", DefaultTables), ("reedemInputfield", codeField), ("promptText", prompt),
            ("backButton", Add<Button>()), ("applyButton", Add<Button>()));
        EngineHost.Frame();
        return redeem;
    }

    [Fact]
    public void ListedCodeUnlocksItsCharacterOnceThenCountsAsUsed()
    {
        var redeem = BuildRedeem();
        codeField.text = "GoalieGina";
        redeem.SubmitCode();
        // A listed code shows a green message naming the character, clears the field and stores
        // the unlock.
        Assert.Equal(("GoalieGina unlocked!", Rgb(Color.green), ""), (prompt.text, Rgb(prompt.color), codeField.text));
        var stored = Stored(GameSave);
        Assert.Contains("GoalieGina", DataBoxTools.GetUnlockedCharacters(stored).Value);
        Assert.DoesNotContain("GoalieGina", DataBoxTools.GetLockedCharacters(stored).Value);
        EngineHost.Run(1f);
        // One second later the prompt is still fully visible.
        Assert.Equal(1f, prompt.alpha);

        codeField.text = "GoalieGina";
        redeem.SubmitCode();
        // The same code a second time gives a yellow "already used" message and adds no second
        // GoalieGina entry.
        Assert.Equal(("Code already used!", Rgb(Color.yellow)), (prompt.text, Rgb(prompt.color)));
        Assert.Single(DataBoxTools.GetUnlockedCharacters(GameSave).Value, "GoalieGina");
    }

    [Theory]
    [InlineData("")]
    [InlineData("DribbleDan")] // locked, but not on the list
    public void CodeNotOnTheListIsRefused(string code)
    {
        var redeem = BuildRedeem();
        var lockedBefore = DataBoxTools.GetLockedCharacters(GameSave).Value.ToList();
        codeField.text = code;
        redeem.SubmitCode();
        Assert.Equal(("Code not found!", Rgb(Color.red), ""), (prompt.text, Rgb(prompt.color), codeField.text));
        Assert.True(DOTween.TweenCount(codeField.transform) > 0);
        Assert.Equal(lockedBefore, DataBoxTools.GetLockedCharacters(GameSave).Value);
    }

    [Fact]
    public void ShowHideButtonSwitchesTheCodeFieldBetweenMaskedAndPlain()
    {
        var field = Add<TMP_InputField>();
        var label = Add<TextMeshProUGUI>();
        var toggle = Add<ChangeInputContentType>(("inputField", field), ("buttonText", label),
            ("startType", TMP_InputField.InputType.Password), ("otherType", TMP_InputField.InputType.Standard));
        EngineHost.Frame();
        Assert.Equal(TMP_InputField.InputType.Password, field.inputType);
        // Each Toggle switches between the two input types; the button reads Hide while the code
        // is plain and Show while it is masked.
        toggle.Toggle();
        Assert.Equal((TMP_InputField.InputType.Standard, "Hide"), (field.inputType, label.text));
        toggle.Toggle();
        Assert.Equal((TMP_InputField.InputType.Password, "Show"), (field.inputType, label.text));
    }
    #endregion

    [Fact]
    public void ControlSchemeChangeIsStoredReportedAndGivenToTheNextScene()
    {
        var input = Add<UnityEngine.InputSystem.PlayerInput>();
        input.SwitchCurrentControlScheme("Keyboard&Mouse");
        var devices = Add<DeviceManager>(("playerInput", input));
        EngineHost.Frame();
        var reported = new List<string>();
        devices.controlSchemaChanged += reported.Add;
        // On start the manager copies the input's scheme into the static setting.
        Assert.Equal("Keyboard&Mouse", StaticSettings.LAST_CONTROL_SCHEMA);

        // A change of scheme updates the static setting and the manager's current scheme, and is
        // reported once through controlSchemaChanged.
        input.SwitchCurrentControlScheme("Gamepad", new InputDevice { description = "pad" });
        Assert.Equal(("Gamepad", "Gamepad"), (StaticSettings.LAST_CONTROL_SCHEMA, devices.currentControlScheme));
        Assert.Equal(new[] { "Gamepad" }, reported);

        // The static setting survives the engine reset, so the new manager switches its fresh
        // Keyboard&Mouse input to the stored Gamepad scheme.
        EngineHost.Reset();
        input = Add<UnityEngine.InputSystem.PlayerInput>();
        input.SwitchCurrentControlScheme("Keyboard&Mouse");
        devices = Add<DeviceManager>(("playerInput", input));
        EngineHost.Frame();
        Assert.Equal(("Gamepad", "Gamepad"), (input.currentControlScheme, devices.currentControlScheme));
    }
}
