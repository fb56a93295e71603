/*
 * Shows one character's portrait and name on the selection screen, and keeps that character's ID
 * and unlock state for the code that reads the selection.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CharacterSelectionCard : MonoBehaviour
{
    [SerializeField] Image characterImage;

    [SerializeField] TMP_Text nameTextField;

    /// <summary>
    /// Virtual so that the variant card can report the ID of whichever variant it is currently
    /// showing.
    /// </summary>
    public virtual string charID { get; private set; }
    public bool charUnlocked { get; private set; }

    public void SetInfos(Sprite characterIcon, string charName, string id, bool unlocked)
    {
        characterImage.sprite = characterIcon;
        // Locked characters show as a black silhouette of their sprite.
        if (!unlocked)
        {
            characterImage.color = Color.black;
        }
        nameTextField.text = charName;
        charID = id;
        charUnlocked = unlocked;
    }
}
