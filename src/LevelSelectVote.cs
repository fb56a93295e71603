/*
 * Runs a Twitch chat vote over the map's selectable stages and clicks the winning stage's button
 * when the vote ends. OnEnable hooks StartVote to the map visualization event. StartVote passes
 * through several gates, optionally turns off the UI event system, and connects through
 * TwitchManager, which then calls StartVoting or CancelVoting. StartVoting numbers the buttons,
 * builds one "lvN" command per button with the bare number as its alias, and puts a number label
 * on each button. VoteEndEvent maps the winning key back to its button through mapElementDict.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using Databox;

public class LevelSelectVote : TwitchVote
{
    [Header("Level Select")]
    [SerializeField]
    private DataboxObject runSave;

    [SerializeField]
    private Transform stageElementsContainer;

    [SerializeField]
    private GameObject voteTextPrefab;

    private System.Collections.Generic.Dictionary<int, MapElementButton> mapElementDict;

    private MapVisualization mv;

    private System.Collections.Generic.List<GameObject> infoTexts;

    [SerializeField]
    private UnityEngine.UI.Button[] levelButtons;

    private void OnEnable()
    {
        mv = FindObjectOfType<MapVisualization>(true);
        if(mv != null)
        {
            mv.OnMapVisualized += StartVote;
        }
    }

    /// <summary>
    /// Returns early unless Twitch standby is on, the run save marks the stage finished, and at
    /// least two buttons are interactable, since a single choice needs no vote.
    /// </summary>
    public async override void StartVote()
    {
        if(!IsStandbyTwitch())
        {
            return;
        }

        if(DataBoxTools.GetStageFinished(runSave) == false)
        {
            return;
        }

        levelButtons = stageElementsContainer.GetComponentsInChildren<UnityEngine.UI.Button>()
            .Where((b) => b.interactable).ToArray();

        if (levelButtons.Length <= 1)
        {
            return;
        }

        // Turning off the current EventSystem stops local UI input while chat decides.
        if (isBlockInput)
        {
            if (cachedEventSystem == null)
            {
                cachedEventSystem = UnityEngine.EventSystems.EventSystem.current;
            }
            cachedEventSystem.enabled = false;
        }

        await TwitchManager.Instance.Connect(StartVoting, CancelVoting);
    }

    protected override void StartVoting()
    {
        mapElementDict = new System.Collections.Generic.Dictionary<int, MapElementButton>();
        TwitchCommand[] commands = new TwitchCommand[levelButtons.Length];

        int j = 0;
        int value = 1;

        infoTexts = new System.Collections.Generic.List<GameObject>();

        for (int i = 0; i < levelButtons.Length; i++)
        {
            // Numbers run in reverse of button order. With three buttons, index 0 gets 3, index 1
            // gets 2 and index 2 gets 1, and commands[j] stores each one so that lvN sits at index
            // N-1.
            j = levelButtons.Length - 1 - i;
            value = j + 1;
            mapElementDict.Add(value, levelButtons[i].GetComponent<MapElementButton>());
            commands[j] = new TwitchCommand($"lv{value}", new string[] { value.ToString() });
            // The label is parented to the button's transform so it appears on that stage element.
            var text = Instantiate(voteTextPrefab, mapElementDict[value].transform);
            text.GetComponentInChildren<TMP_Text>().text = value.ToString();
            infoTexts.Add(text);
        }

        this.commands = commands;
        base.StartVoting();
    }

    protected override void CancelVoting()
    {
        base.CancelVoting();
        // Labels are only hidden, not destroyed; each StartVoting call creates a new list and new
        // label instances.
        if(infoTexts != null && infoTexts.Count > 0)
        {
            foreach (var item in infoTexts)
            {
                item.SetActive(false);
            }
        }
    }

    protected override void OnDisable()
    {
        if(mv != null)
        {
            mv.OnMapVisualized -= StartVote;
        }

        base.OnDisable();
    }

    public override void VoteEndEvent(string winKey)
    {
        // An empty key is skipped. Any other key must be "lv" followed by a number registered in
        // mapElementDict, or int.Parse or the dictionary lookup throws.
        if(winKey == string.Empty)
        {
            return;
        }
        int level = int.Parse(RemovePrefix(winKey, "lv"));
        mapElementDict[level].Clicked();
        Debug.Log(winKey + " " + level);
    }

    /// <summary>
    /// The prefix is stripped only when it is present; any other key is returned unchanged.
    /// </summary>
    private string RemovePrefix(string winKey, string prefix)
    {
        if(!string.IsNullOrEmpty(winKey) && winKey.StartsWith(prefix))
        {
            return winKey.Substring(prefix.Length);
        }

        return winKey;
    }
}
