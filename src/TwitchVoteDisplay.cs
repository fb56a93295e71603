/*
 * Shows a vote on a fading canvas: StartVote sets the title and countdown and fades in one option
 * row per command, reusing rows created earlier; UpdateVote refreshes the countdown and per-row
 * counts; EndVote colors the top option as winner and schedules Hide, which fades the panel out
 * after stayDuration seconds and deactivates the rows.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;

public class TwitchVoteDisplay : MonoBehaviour
{
	[SerializeField]
	private CanvasGroup canvasGroup;

	[SerializeField]
	private TMP_Text titleText;

	[Header("Vote Display")]
	[SerializeField]
	private TwitchVoteOptionDisplay optionTemplate;

	[SerializeField]
	private Transform optionsRoot;

	private List<TwitchVoteOptionDisplay> optionDisplays;

	[Header("Countdown")]
	[SerializeField]
	private TMP_Text countdownText;

	[SerializeField]
	private float stayDuration = 2f;

	[SerializeField]
	private float displayFadeIn = 0.3f;

	[SerializeField]
	private float displayFadeDelay = 0.1f;

	[SerializeField]
	private Color cntdNormalColor;

	[SerializeField]
	private Color cntdRedColor;

	public void StartVote(string title, TwitchCommand[] commands, int duration)
	{
		// Stops any running fade and pending Hide from a previous vote so the panel stays visible.
		canvasGroup.DOKill();
		CancelInvoke("Hide");
		titleText.text = title;
		countdownText.text = duration.ToString();
		canvasGroup.alpha = 1f;
		if (optionDisplays == null)
		{
			optionDisplays = new List<TwitchVoteOptionDisplay>();
		}
		// Rows are only added, never removed; with 3 rows and 5 commands, 2 more are created.
		if (!optionDisplays.Any() || commands.Length > optionDisplays.Count)
		{
			int num = commands.Length - optionDisplays.Count;
			for (int i = 0; i < num; i++)
			{
				TwitchVoteOptionDisplay twitchVoteOptionDisplay = Object.Instantiate(optionTemplate, optionsRoot);
				twitchVoteOptionDisplay.gameObject.SetActive(value: false);
				optionDisplays.Add(twitchVoteOptionDisplay);
			}
		}
		for (int j = 0; j < commands.Length; j++)
		{
			optionDisplays[j].Init(commands[j].command);
			optionDisplays[j].CanvasGroup.alpha = 0f;
			optionDisplays[j].gameObject.SetActive(value: true);
		}
		Sequence sequence = DOTween.Sequence();
		for (int k = 0; k < optionDisplays.Count; k++)
		{
			// Rows fade in one after another, each starting displayFadeDelay seconds after the
			// previous.
			sequence.Insert(displayFadeDelay * k, optionDisplays[k].CanvasGroup.DOFade(1f, displayFadeIn));
		}
	}

	public void UpdateVote(Dictionary<string, int> voteCounts, int currentDuration)
	{
		// Values below 3 turn the countdown red and pulse its scale to 1.2 and back.
		if (currentDuration < 3)
		{
			countdownText.color = cntdRedColor;
			Sequence sequence = DOTween.Sequence();
			sequence.Append(countdownText.rectTransform.DOScale(1.2f, 0.15f));
			sequence.Append(countdownText.rectTransform.DOScale(1f, 0.15f));
		}
		else
		{
			countdownText.color = cntdNormalColor;
		}
		countdownText.text = currentDuration.ToString();
		int num = 0;
		// Counts are matched to rows by position in the dictionary's enumeration order, not by
		// option name.
		foreach (int value in voteCounts.Values)
		{
			optionDisplays[num].Count = value;
			num++;
		}
	}

	public void EndVote(Dictionary<string, int> voteCounts)
	{
		// With no positive count FirstOrDefault gives an empty pair, so every row is marked Loser.
		KeyValuePair<string, int> keyValuePair = (from kvp in voteCounts
		where kvp.Value > 0
		orderby kvp.Value descending
		select kvp).FirstOrDefault();
		countdownText.text = "0";
		foreach (TwitchVoteOptionDisplay optionDisplay in optionDisplays)
		{
			if (optionDisplay.Option == keyValuePair.Key && keyValuePair.Value > 0)
			{
				optionDisplay.SetState(VoteState.Winner);
			}
			else
			{
				optionDisplay.SetState(VoteState.Loser);
			}
		}
		Invoke("Hide", stayDuration);
	}

	private void Hide()
	{
		canvasGroup.DOFade(0f, displayFadeIn).OnComplete(delegate
		{
			foreach (TwitchVoteOptionDisplay optionDisplay in optionDisplays)
			{
				optionDisplay.gameObject.SetActive(value: false);
			}
		});
	}
}
