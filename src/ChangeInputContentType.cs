/*
 * Switches a TMP input field between two content types, such as masked and plain text, from a
 * toggle button, and swaps the button's label to match.
 */
using TMPro;
using UnityEngine;

public class ChangeInputContentType : MonoBehaviour
{
    [SerializeField] TMP_InputField inputField;
    [SerializeField] TMP_Text buttonText;
    [SerializeField] string startButtonText = "Show";
    [SerializeField] string otherButtonText = "Hide";
    [Space(10)]
    [SerializeField] TMP_InputField.InputType startType;
    [SerializeField] TMP_InputField.InputType otherType;

    private void OnEnable()
    {
        // Re-enabling the field resets it to startType; the button text is left unchanged.
        inputField.inputType = startType;
    }

    public void Toggle()
    {
        // Any type other than startType counts as the "other" state, so the next toggle returns to
        // startType.
        if (inputField.inputType == startType)
        {
            inputField.inputType = otherType;
            buttonText.text = otherButtonText;
        }
        else
        {
            inputField.inputType = startType;
            buttonText.text = startButtonText;
        }

        // Refreshes the displayed text so the new masking shows right away.
        inputField.ForceLabelUpdate();
    }
}
