/*
 * Groups several character cards into one slot and shows one of them at a time. The switch button
 * cycles through them, and charID reports the ID of the card currently shown.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CharacterSelectionCardVariant : CharacterSelectionCard
{
    
    [SerializeField] Button switchButton;

    List<CharacterSelectionCard> variants = new List<CharacterSelectionCard>();

    int index = 0;
    
    /// <summary>
    /// Returns the shown variant's ID, not the ID given to this card through SetInfos.
    /// </summary>
    public override string charID { get { return variants[index].charID; } }
    public void SetBtnActive(bool value)
    {
        switchButton.enabled = value;
    }

    private void OnEnable()
    {
        // The switch button's component is disabled each time the card is enabled, until
        // SetBtnActive turns it on.
        switchButton.enabled = false;
    }

    private void Start()
    {
        // At least one card must have been added before Start runs, or indexing variants[0]
        // throws.
        foreach(CharacterSelectionCard card in variants)
        {
            card.gameObject.SetActive(false);
        }
        variants[index].gameObject.SetActive(true);
    }

    public void AddVariant(CharacterSelectionCard card)
    {
        variants.Add(card);
        card.transform.SetParent(this.transform);
        card.transform.localPosition = Vector3.zero;
    }

    public void AddMain(CharacterSelectionCard card)
    {
        // The main card is inserted at index 0, so Start shows it first.
        variants.Insert(0,card);
        card.transform.SetParent(this.transform);
        card.transform.localPosition = Vector3.zero;
    }


    public void NextVariant()
    {
        variants[index].gameObject.SetActive(false);
        // Wraps around: with 3 variants, index 2 advances to 0.
        index = (index + 1) % variants.Count;
        variants[index].gameObject.SetActive(true);
    }
}
