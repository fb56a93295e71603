using Databox;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;
using System.Linq;
using Steamworks;

/// <summary>
/// Handles the textbox validation for redemption code. 
/// Note: This requires two save file, one is for test (the model holder datatable, or in this case defaultTables) 
/// and on that is for the game save data.
/// </summary>
public class ReedemSystem : MonoBehaviour
{
    [SerializeField] private DataboxObject gameSave;
    [SerializeField] private DataboxObject defaultTables;

    [SerializeField] private TMP_InputField reedemInputfield;
    [SerializeField] TMP_Text promptText; // just for fair feedback
    [SerializeField] private Button backButton;
    [SerializeField] private Button applyButton;

    [Header("Error")]
    [SerializeField] private float shakeDuration = 0.3f;
    [SerializeField] private float shakeStrength = 0.6f;
    [SerializeField] private int shakeVibrato = 20;

    [Header("Available Codes")]
    [SerializeField] private List<string> characterCodes;

    // Cached state
    bool isInitialized = false;
    Sequence promptSequence;

    private void OnEnable()
    {
        // cancel any running animation
        if (promptSequence.IsActive())
        {
            promptSequence.Kill();
        }

        // Codes are read from defaultTables only on the first enable; later changes to that table
        // are not picked up until a new instance.
        if (!isInitialized)
        {
            characterCodes = defaultTables.GetData<StringListType>(DataTable_KEYS.GameProgression.TableName, DataTable_KEYS.GameProgression.ReedemCodes.EntryName, DataTable_KEYS.GameProgression.ReedemCodes._Characters).Value;

            isInitialized = true;
        }
    }

    #region Steam keyboard
    protected Callback<GamepadTextInputDismissed_t> m_GameOverlayActivated;
    bool isWaitingForInput = false;
    string gamePadInputText = "";

    public void OpenSteamKeyBoard()
    {
        // A new callback is created on every call, replacing the previous reference in the field.
        m_GameOverlayActivated = Callback<GamepadTextInputDismissed_t>.Create(WaitingForInput);
        
        Debug.Log("Open Steam KeyBoard");
        // Text input is capped at 50 characters in single-line mode.
        if (SteamUtils.ShowGamepadTextInput(EGamepadTextInputMode.k_EGamepadTextInputModeNormal, EGamepadTextInputLineMode.k_EGamepadTextInputLineModeSingleLine, "Enter redeem code", 50, ""))
        {
            isWaitingForInput = true;
            Debug.Log("Gamepad text input opened.");
        }
        else
        {
            Debug.LogError("Failed to open gamepad text input.");
        }
    }

    void WaitingForInput(GamepadTextInputDismissed_t pCallback)
    {
        if (isWaitingForInput)
        {
            // Check if text is available
            var textLength = SteamUtils.GetEnteredGamepadTextLength();
            // An empty dismiss leaves isWaitingForInput true and the input field unchanged.
            if (textLength > 0)
            {
                // Get the player's input
                SteamUtils.GetEnteredGamepadTextInput(out gamePadInputText, textLength + 1);
                isWaitingForInput = false;

                Debug.Log("Player input received: " + gamePadInputText);
                reedemInputfield.text = gamePadInputText;
                gamePadInputText = "";
                // Focus moves to apply so the gamepad player can submit straight away.
                applyButton.Select();
            }
        }
    }
    #endregion

    private void OnDisable()
    {
        if (promptSequence.IsActive())
        {
            promptSequence.Kill();
        }
    }

    #region Main Methods
    /// <summary>
    /// Called by the key typer keyboard button (backspace and clear) and the apply button. This function will handle the validation of the codes.
    /// </summary>
    public void SubmitCode()
    {
        // Focus moves off the input field before the field is cleared below.
        backButton.Select();
        ApplyCode(reedemInputfield.text);
    }

    /// <summary>
    /// Called by SubmitCode(). The validation for each code resides here.
    /// </summary>
    private void ApplyCode(string code)
    {
        Debug.Log("Apply Code: " + code);

        // Locked means the save still lists the code as locked; available means it is one of the
        // known character codes.
        bool canUnlock = CanUnlock(code);
        bool isAvailable = IsCodeAvailable(code, characterCodes);

        if (canUnlock && isAvailable)
        {
            UnlockCharacter(code);
            gameSave.SaveDatabase();
            // This prompt replaces the "Checking code..." one set in UnlockCharacter, since
            // CreatePrompt kills the earlier sequence.
            CreatePrompt(code + " unlocked!", Color.green);
            reedemInputfield.text = string.Empty;
            return;

        }
        else if (!canUnlock && isAvailable)
        {
            CreatePrompt("Code already used!", Color.yellow, true);
            reedemInputfield.text = string.Empty;
            return;
        }
        else
        {
            // Any code not in the list lands here, even if the save still lists it as locked.
            CreatePrompt("Code not found!", Color.red, true);
            reedemInputfield.text = string.Empty;
        }
    }

    /// <summary>
    /// Called by ApplyCode(), if the code stays, the character will unlock.
    /// </summary>
    void UnlockCharacter(string code)
    {
        
        CreatePrompt("Checking code...", Color.yellow);

        // Removed from locked before adding to unlocked; the save is written by ApplyCode
        // afterwards.
        DataBoxTools.RemoveLockedCharacter(gameSave, code);
        DataBoxTools.AddUnlockedCharacter(gameSave, code);
    }
    #endregion

    #region Sub functions
    /// <summary>
    /// Called by the main method. Just to clean it out a bit.
    /// </summary>
    bool IsCodeAvailable(string code, List<string> codeList)
    {
        for (int i = 0; i < codeList.Count; i++)
        {
            // Exact, case-sensitive comparison, so differently cased input is treated as not
            // found.
            if (codeList[i] == code)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Called by the main method.
    /// </summary>
    bool CanUnlock(string code)
    {
        var saveLocked = DataBoxTools.GetLockedCharacters(gameSave).Value;

        if (saveLocked.Contains(code))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Called by the main method, show prompt for the text in the code, and is an error when it's red.
    /// </summary>
    void CreatePrompt(string text, Color color, bool isError = false)
    {
        promptText.text = text;
        promptText.color = color;
        // Alpha is set to 0 after the colour, since assigning the colour would bring its alpha
        // back to 1.
        promptText.alpha = 0;

        if (promptSequence.IsActive())
        {
            promptSequence.Kill();
        }

        promptSequence = DOTween.Sequence();
        promptSequence.Append(promptText.DOFade(1, 0.2f));
        // Fading from 1 to 1 just holds the text for 2s before the 1s fade-out.
        promptSequence.Append(promptText.DOFade(1, 2f));
        promptSequence.Append(promptText.DOFade(0, 1f));


        if (isError)
        {
            // The shake tween is separate from promptSequence and is not killed on disable.
            reedemInputfield.transform.DOShakePosition(shakeDuration, shakeStrength, shakeVibrato);
        }
    }
    #endregion
}
