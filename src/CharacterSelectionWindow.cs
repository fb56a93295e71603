/*
 * Builds a horizontal carousel of character cards from the save's unlocked and locked character
 * lists. The player steps through it with left and right input, and Select stores the centred
 * character as the last chosen one. Start reads the save and the initial data and builds the
 * cards, grouping variant characters under one variant card. It also fills the stats and
 * description lookups, then hands the ordered cards to Init. Init, GoLeft and GoRight move cards
 * between LeftList, midElement and RightList, and each ends in Repositioning, which tweens every
 * card into place and refreshes the stats panel, items and description for the centred card.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Databox;
using DG.Tweening;
using FMODUnity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using StudioEventEmitter = FMODUnity.StudioEventEmitter;

public class CharacterSelectionWindow : MonoBehaviour
{
    [SerializeField] private DataboxObject gameSave;
    [SerializeField] private DataboxObject initial;
    [SerializeField] private UnityEngine.InputSystem.PlayerInput playerInput;
    [SerializeField] private CharacterSelectionCard characterSelectionCardPrefab;
    [SerializeField] private CharacterSelectionCardVariant characterSelectionCardVariantPrefab;
    [SerializeField] private CharacterSelectionItems characterSelectionItems;
    [SerializeField] private CharacterStatInfo characterStatInfo;
    [SerializeField] private TMPro.TMP_Text description;
    [SerializeField] private Toggle tutorialToggle;
    [SerializeField] private Sprite lockedCharSprite;
    [SerializeField] private Button selectBtn;

    /// <summary>
    /// Horizontal gap between the centred card's edge and the first side card; the accumulated side
    /// offsets are added on top of it.
    /// </summary>
    [SerializeField] private float midSpace = 100;
    /// <summary>
    /// Scale lost per step away from the centre: with 0.1 the side cards scale 1, 0.9, 0.8 and so
    /// on, clamped so it never goes below 0.
    /// </summary>
    [SerializeField] private float downScale = 0.1f;
    /// <summary>
    /// Fraction of a side card's scaled width that it adds to the running offset, so a smaller
    /// value packs the cards more tightly.
    /// </summary>
    [SerializeField] private float overLapFactor = 0.3f;
    [SerializeField] private float moveTime = 0.5f;
    [SerializeField] private int lockedChars = 8;

    [Header("Sounds")]
    [SerializeField] private EventReference _moveCardLeftSound;
    [SerializeField] private EventReference _moveCardRightSound;
    [SerializeField] private EventReference _clickSound;
    /// <summary>
    /// Move sound instance created by GoLeft or GoRight, then started and released in
    /// PlayMoveCardSound during the following Repositioning.
    /// </summary>
    private FMOD.Studio.EventInstance _eventInstance;

    /// <summary>
    /// Cards on each side of the centre; index 0 of both lists is the card next to midElement, and
    /// higher indices sit farther out.
    /// </summary>
    private List<RectTransform> LeftList;
    private List<RectTransform> RightList;
    private RectTransform midElement;

    /// <summary>
    /// Keyed by character ID; all locked cards share the single "locked" key.
    /// </summary>
    private Dictionary<string, PlayerStats> playerStatsDict;
    private Dictionary<string, string> playerDecriptionsDict;

    /// <summary>
    /// Gates axis input: false until half a second after enabling, and set back to false by Select.
    /// </summary>
    private bool readyToSwitch = false;
    private Sequence moveSequence;

    private void ReadyChangeCards()
    {
        this.readyToSwitch = true;
    }

    private void OnEnable()
    {
        // Until this delayed call runs, GoOnAxis ignores input; the string must match the method
        // name exactly or the flag is never set.
        Invoke("ReadyChangeCards", 0.5f);
    }


    void Start()
    {
        // The save is loaded here only if no other code has loaded it already.
        if(!this.gameSave.databaseLoaded)
            this.gameSave.LoadDatabase();


        var characters = this.gameSave.GetData<StringListType>(DataTable_KEYS.GameProgression.TableName, DataTable_KEYS.GameProgression.Characters.EntryName, DataTable_KEYS.GameProgression.Characters._Unlocked).Value;
        var lockedCharacters = this.gameSave.GetData<StringListType>(DataTable_KEYS.GameProgression.TableName, DataTable_KEYS.GameProgression.Characters.EntryName, DataTable_KEYS.GameProgression.Characters._Locked).Value;
        // Duplicates are removed and written back to the save first, because the dictionaries
        // below use Add, which throws on a repeated character ID.
        characters = characters.Distinct().ToList();
        this.gameSave.GetData<StringListType>(DataTable_KEYS.GameProgression.TableName, DataTable_KEYS.GameProgression.Characters.EntryName, DataTable_KEYS.GameProgression.Characters._Unlocked).Value = characters;
        this.gameSave.SaveDatabase();

        characterSelectionItems.LoadItems(characters);

        playerStatsDict = new Dictionary<string, PlayerStats>();
        playerDecriptionsDict = new Dictionary<string, string>();
        var CardsList = new List<RectTransform>();
        CharacterSelectionCard card;
        Dictionary<string, CharacterSelectionCardVariant> variantCharacters = new Dictionary<string, CharacterSelectionCardVariant>();

        for (int i = 0; i < characters.Count; i++)
        {
            // Name, description, sprite and variant come from the initial database, not the save,
            // looked up by character ID.
            DataboxObject.DatabaseEntry databaseEntry = initial.GetEntryFromTable(DataTable_KEYS.GameProgression.Characters.EntryName, characters[i]);

            card = Instantiate(characterSelectionCardPrefab, transform);
            string name = (databaseEntry.data[DataTable_KEYS.Character._Name][typeof(StringType)] as StringType).Value;
            string description = (databaseEntry.data[DataTable_KEYS.Character._Description][typeof(StringType)] as StringType).Value;
            Sprite sprite = (databaseEntry.data[DataTable_KEYS.Character._Sprite][typeof(SpriteType)] as SpriteType).Load();
            string variant = (databaseEntry.data[DataTable_KEYS.Character._Variant][typeof(StringType)] as StringType).Value;
            card.SetInfos(sprite, name, characters[i], true);

            // A character with no variant key becomes its own card. Otherwise it joins the variant
            // card for that key, which is created on first use. It is added as the main entry when
            // its ID equals the key and as an alternative otherwise.
            if (string.IsNullOrEmpty(variant))
            {
                CardsList.Add(card.GetComponent<RectTransform>());
            }
            else
            {
                if (!variantCharacters.ContainsKey(variant))
                {
                    var cardVariant = Instantiate(characterSelectionCardVariantPrefab, transform);
                    if (card.charID.Equals(variant))
                    {

                        cardVariant.AddMain(card);
                    }
                    else
                    {

                        cardVariant.AddVariant(card);
                    }
                    variantCharacters.Add(variant, cardVariant);
                }
                else
                {
                    if (card.charID.Equals(variant))
                    {
                        variantCharacters[variant].AddMain(card);
                    }
                    else
                    {

                        variantCharacters[variant].AddVariant(card);
                    }
                }
            }

            // Stats and descriptions are stored for every unlocked character, variants included,
            // so Repositioning can show them when that character is centred.
            playerStatsDict.Add(characters[i], new PlayerStats(initial, characters[i]));
            playerDecriptionsDict.Add(characters[i], description);
        }
        // Walking the keys from last to first and inserting each at index 0 puts the variant cards
        // ahead of the plain cards, in key enumeration order; keys A, B with plain cards X, Y give
        // A, B, X, Y.
        for (int i = variantCharacters.Keys.Count - 1; i >= 0; i--)
        {
            CardsList.Insert(0, variantCharacters[variantCharacters.Keys.ToList()[i]].GetComponent<RectTransform>());
        }

        // Locked characters take only their sprite from the data; every locked card gets the
        // shared "locked" ID and placeholder text and goes to the end of the list.
        for (int i = 0; i < lockedCharacters.Count; i++)
        {
            card = Instantiate(characterSelectionCardPrefab, transform);

            DataboxObject.DatabaseEntry databaseEntry = initial.GetEntryFromTable(DataTable_KEYS.GameProgression.Characters.EntryName, lockedCharacters[i]);
            string name = "Locked";
            string description = "*****************";
            Sprite sprite = (databaseEntry.data[DataTable_KEYS.Character._Sprite][typeof(SpriteType)] as SpriteType).Load();
            card.SetInfos(sprite, name, "locked", false);
            CardsList.Add(card.GetComponent<RectTransform>());

            // Only the first locked card adds the shared empty stats and placeholder description;
            // later ones find the key already present.
            if (!playerStatsDict.ContainsKey("locked"))
            {
                playerStatsDict.Add("locked", new PlayerStats());
            }
            if (!playerDecriptionsDict.ContainsKey("locked"))
            {
                playerDecriptionsDict.Add("locked", description);
            }
        }

        // The toggle is on when IS_SHOW_DEMO is set or the save's play-tutorial flag is false.
        if (StaticSettings.IS_SHOW_DEMO || !gameSave.GetData<BoolType>(DataTable_KEYS.GameProgression.TableName, DataTable_KEYS.GameProgression.Tutorial.EntryName, DataTable_KEYS.GameProgression.Tutorial._PlayTutorial).Value)
            this.tutorialToggle.isOn = true;
        else
            this.tutorialToggle.isOn = false;

        Init(CardsList);

    }
    /// <summary>
    /// The names must match action maps in the PlayerInput's actions asset; true selects "UI",
    /// false selects "Player".
    /// </summary>
    public void SwitchCurrentActionMap(bool isUI)
    {
        if (isUI)
        {
            playerInput.SwitchCurrentActionMap("UI");
        }
        else
        {
            playerInput.SwitchCurrentActionMap("Player");
        }
    }

    /// <summary>
    /// Expects the cards in display order; the first becomes the centred card and the rest start on
    /// the right, so the carousel opens at its left end.
    /// </summary>
    public void Init(List<RectTransform> elements)
    {   
        if (elements == null || elements.Count == 0)
        {
            Debug.Log("No character cards to deal with");
            return;
        }
        this.moveSequence = DOTween.Sequence();
        
        // setting up LeftList and RightList initially
        LeftList = new List<RectTransform>();
        RightList = new List<RectTransform>(elements);

        // setting up the middle element which is the first element of the provided list
        midElement = RightList[0];
        // A variant card's switch button is active only while that card is centred; GoLeft and
        // GoRight turn it off again when it leaves the centre.
        CharacterSelectionCardVariant variantItem = midElement.GetComponent<CharacterSelectionCardVariant>();
        if(variantItem != null)
        {
            variantItem.SetBtnActive(true);
        }
        
        // removing the middle element of the RightList from the list
        RightList.RemoveAt(0);

        Repositioning();
    }

    /// <summary>
    /// Lays out the whole carousel from the current lists, then refreshes the info panels for the
    /// centred card; every change of the centred card ends here.
    /// </summary>
    private void Repositioning()
    {
        // Killing the old sequence first stops a half-finished move from fighting the new tweens
        // when input comes faster than moveTime.
        this.moveSequence.Kill();
        // initializing the move animation
        moveSequence = DOTween.Sequence();

        // Sibling order sets draw order: the centred card is drawn last, on top. Each side card is
        // then moved to the front in turn, so cards farther out end up behind nearer ones.
        midElement.SetAsLastSibling();

        // moving the middle element to the center
        moveSequence.Join(midElement.DOMoveX(transform.position.x, moveTime));
        moveSequence.Join(midElement.DOScale(2, moveTime));

        // arranging the elemnts to the right..
        RectTransform element;
        // width is a running offset from the centre, starting at half the centred card's width.
        // With midSpace 100, downScale 0.1, overLapFactor 0.3 and 200-wide cards, the first right
        // card gets scale 1 and offset 160, so x = centre+260. The second gets scale 0.9 and
        // offset 214, so x = centre+314.
        float width = midElement.rect.width / 2;
        float scaleFactor = 1;
        float add = 0;
        for (int i = 0; i < RightList.Count; i++)
        {
            element = RightList[i];
            element.SetAsFirstSibling();
            scaleFactor = MathF.Max(1 - (i * downScale), 0);
            add = element.rect.width * overLapFactor * scaleFactor;
            width += add;

            moveSequence.Join(element.DOMoveX(transform.position.x + midSpace + width, moveTime));
            moveSequence.Join(element.DOScale(scaleFactor, moveTime));

        }

        // .. and to the left
        width = -midElement.rect.width / 2;
        // The left side mirrors the right, starting at minus half the centred width and
        // subtracting each card's share.
        for (int i = 0; i < LeftList.Count; i++)
        {
            element = LeftList[i];
            element.SetAsFirstSibling();
            scaleFactor = MathF.Max(1 - (i * downScale), 0);
            add = element.rect.width * overLapFactor * scaleFactor;
            width -= add;

            moveSequence.Join(element.DOMoveX(transform.position.x - midSpace + width, moveTime));
            moveSequence.Join(element.DOScale(scaleFactor, moveTime));
        }

        // play the animation
        moveSequence.Play();

        // Plays the click and starts the move sound instance that GoLeft or GoRight created before
        // calling this.
        PlayMoveCardSound();

        // A locked card uses RemoveStats instead of a stats entry and leaves the item panel
        // unchanged; only the shared placeholder description is shown.
        string cardID = midElement.GetComponent<CharacterSelectionCard>().charID;
        if (cardID != "locked")
        {
            characterStatInfo.SetPlayerStats(playerStatsDict[cardID]);

            characterSelectionItems.SetSelectedCharacter(cardID);
            this.description.text = playerDecriptionsDict[cardID];
        }
        else
        {
            characterStatInfo.RemoveStats();
            this.description.text = playerDecriptionsDict[cardID];
        }
    }

    /// <summary>
    /// Steps one card left: the centred card becomes RightList[0] and LeftList[0] becomes the
    /// centre. Does nothing at the left end.
    /// </summary>
    public void GoLeft()
    {
        if (LeftList == null || LeftList.Count == 0)
            return;

        // Created here so that the following Repositioning call can start and release it.
        _eventInstance = RuntimeManager.CreateInstance(_moveCardLeftSound);
        CharacterSelectionCardVariant variantItem = midElement.GetComponent<CharacterSelectionCardVariant>();
        if (variantItem != null)
        {
            variantItem.SetBtnActive(false);
        }
        
        // The outgoing character's items are hidden here; the incoming character's items are
        // selected later in Repositioning.
        characterSelectionItems.HideItems(midElement.GetComponent<CharacterSelectionCard>().charID);

        // moves the middle element to the right as the new first elem
        RightList.Insert(0, midElement);
        // the first left one is new middle
        midElement = LeftList[0];
        // removing the middle element of the LeftList from the list
        LeftList.RemoveAt(0);

        // The select button is disabled on locked cards; on other cards it is enabled and given
        // focus, so the next submit selects the centred character.
        if (midElement.GetComponent<CharacterSelectionCard>().charID == "locked")
        {
            selectBtn.interactable = false;
        }
        else
        {
            selectBtn.interactable = true;
            EventSystem.current.SetSelectedGameObject(selectBtn.gameObject);
        }
        variantItem = midElement.GetComponent<CharacterSelectionCardVariant>();
        if (variantItem != null)
        {
            variantItem.SetBtnActive(true);
        }
        
        Repositioning();
    }

    /// <summary>
    /// Mirror of GoLeft: the centred card moves to LeftList[0] and RightList[0] becomes the centre.
    /// Does nothing at the right end.
    /// </summary>
    public void GoRight()
    {
        if (RightList == null || RightList.Count == 0)
            return;

        _eventInstance = RuntimeManager.CreateInstance(_moveCardRightSound);
        characterSelectionItems.HideItems(midElement.GetComponent<CharacterSelectionCard>().charID);

        CharacterSelectionCardVariant variantItem = midElement.GetComponent<CharacterSelectionCardVariant>();
        if (variantItem != null)
        {
            variantItem.SetBtnActive(false);
        }
        LeftList.Insert(0, midElement);
        midElement = RightList[0];
        RightList.RemoveAt(0);
        if (midElement.GetComponent<CharacterSelectionCard>().charID == "locked")
        {
            selectBtn.interactable = false;
        }
        else
        {
            selectBtn.interactable = true;
            EventSystem.current.SetSelectedGameObject(selectBtn.gameObject);
        }
        variantItem = midElement.GetComponent<CharacterSelectionCardVariant>();
        if (variantItem != null)
        {
            variantItem.SetBtnActive(true);
        }

        Repositioning();
    }

    /// <summary>
    /// Only the started phase counts, so holding the axis steps one card per press. Positive values
    /// step right, negative values step left, and zero is ignored.
    /// </summary>
    public void GoOnAxis(InputAction.CallbackContext inp)
    {
        if (readyToSwitch && inp.started)
        {
            float dir = inp.ReadValue<float>();
            if (dir == 0)
                return;
            if (dir > 0)
                GoRight();
            else
                GoLeft();
        }
    }

    /// <summary>
    /// Blocks further axis moves, then writes the centred card's ID to the save's last-game entry
    /// and saves at once.
    /// </summary>
    public void Select()
    {
        readyToSwitch = false;
        this.gameSave.SetData<StringType>(DataTable_KEYS.GameProgression.TableName, DataTable_KEYS.GameProgression.LastGame.EntryName, DataTable_KEYS.GameProgression.LastGame._LastCharacterID, new StringType(midElement.GetComponent<CharacterSelectionCard>().charID));
        this.gameSave.SaveDatabase();
        Debug.Log("Chosen Char: " + midElement.GetComponent<CharacterSelectionCard>().charID);
    }

    /// <summary>
    /// The click plays on every reposition; the move instance is started and then released, so FMOD
    /// frees it once it has finished playing.
    /// </summary>
    private void PlayMoveCardSound()
    {
        RuntimeManager.PlayOneShot(_clickSound, default);
        _eventInstance.start();
        _eventInstance.release();
    }
}
