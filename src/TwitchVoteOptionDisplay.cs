/*
 * One option row of the vote display: it shows the option as a chat command with a leading '!' and
 * its vote count, and recolors both texts for active, winner or loser state.
 */
using TMPro;
using UnityEngine;

public class TwitchVoteOptionDisplay : MonoBehaviour
{
	[SerializeField]
	private TMP_Text voteCount;

	[SerializeField]
	private TMP_Text voteOption;

	[SerializeField]
	public CanvasGroup CanvasGroup;

	[SerializeField]
	private Color normalColor;

	[SerializeField]
	private Color winnerColor;

	[SerializeField]
	private Color loserColor;

	private int count;

	public string Option { get; private set; }

	public int Count
	{
		get
		{
			return count;
		}
		set
		{
			// Setting Count also refreshes the visible number.
			count = value;
			voteCount.text = count.ToString();
		}
	}

	public void Init(string option)
	{
		Option = option;
		voteOption.text = "!" + option;
		// Resets the count and color when a row is reused.
		Count = 0;
		SetState(VoteState.Active);
	}

	public void SetState(VoteState state)
	{
		switch (state)
		{
		case VoteState.Active:
			voteCount.color = normalColor;
			voteOption.color = normalColor;
			break;
		case VoteState.Winner:
			voteCount.color = winnerColor;
			voteOption.color = winnerColor;
			break;
		case VoteState.Loser:
			voteCount.color = loserColor;
			voteOption.color = loserColor;
			break;
		}
	}
}
