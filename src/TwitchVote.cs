/*
 * Base for a timed chat vote: StartVote connects through TwitchManager, StartVoting resets the
 * tallies and subscribes ProcessCommand to chat commands, and a one-second countdown coroutine
 * refreshes the shared TwitchVoteDisplay until StopVote unsubscribes, picks the winner and passes
 * it to the subclass's VoteEndEvent. Each user holds one vote, and voteLock guards the tallies
 * shared by the command handler, the countdown and StopVote.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public abstract class TwitchVote : MonoBehaviour
{
	[TextArea(3, 10)]
	[SerializeField]
	protected string title;

	[SerializeField]
	protected TwitchCommand[] commands;

	[SerializeField]
	protected int duration;

	[SerializeField]
	protected bool isBlockInput;

	/// <summary>
	/// Maps each user to the main command they last voted for.
	/// </summary>
	protected Dictionary<string, string> userVotes;

	protected Dictionary<string, int> voteCounts;

	protected EventSystem cachedEventSystem;

	private readonly object voteLock = new object();

	protected virtual void OnDisable()
	{
		// Stops the countdown, so a disabled vote never reaches StopVote on its own.
		StopAllCoroutines();
	}

	public async virtual void StartVote()
	{
		if (IsStandbyTwitch())
		{
			if (isBlockInput)
			{
				// The current EventSystem is cached on first use so the same one is re-enabled
				// later.
				if (cachedEventSystem == null)
				{
					cachedEventSystem = EventSystem.current;
				}
				cachedEventSystem.enabled = false;
			}
			await TwitchManager.Instance.Connect(StartVoting, CancelVoting);
		}
	}

	protected virtual void StartVoting()
	{
		userVotes = new Dictionary<string, string>();
		voteCounts = new Dictionary<string, int>();
		foreach (TwitchCommand twitchCommand in commands)
		{
			voteCounts.Add(twitchCommand.command, 0);
		}
		Debug.Log("Vote started!");
		TwitchManager.Instance.TwitchVoteDisplay.StartVote(title, commands, duration);
		TwitchManager.Instance.OnUserCommand += ProcessCommand;
		StartCoroutine(VoteCountdown());
	}

	protected virtual void CancelVoting()
	{
		if (isBlockInput)
		{
			cachedEventSystem.enabled = true;
		}
		Debug.Log("Vote canceled!");
	}

	public virtual void StopVote()
	{
		if (TwitchManager.Instance != null)
		{
			if (isBlockInput)
			{
				cachedEventSystem.enabled = true;
			}
			Debug.Log("Vote ended!");
			string winKey;
			lock (voteLock)
			{
				TwitchManager.Instance.TwitchVoteDisplay.EndVote(voteCounts);
				TwitchManager.Instance.OnUserCommand -= ProcessCommand;
				winKey = EvaluateVote();
			}
			VoteEndEvent(winKey);
			TwitchManager.Instance.Disconnect();
		}
	}

	public abstract void VoteEndEvent(string winKey);

	protected void ProcessCommand(UserCommand userCommandData)
	{
		string text = GetMainCommand(userCommandData.command);
		if (!IsUserCommandInCommands(text))
		{
			Debug.Log("Invalid Vote " + text);
			return;
		}
		lock (voteLock)
		{
			if (userVotes.ContainsKey(userCommandData.user))
			{
				// A changed vote moves one count from the old option to the new one.
				voteCounts[userVotes[userCommandData.user]]--;
				userVotes[userCommandData.user] = text;
				voteCounts[text]++;
				return;
			}
			userVotes.Add(userCommandData.user, text);
			voteCounts[text]++;
		}
	}

	protected bool IsUserCommandInCommands(string command)
	{
		foreach (TwitchCommand twitchCommand in commands)
		{
			if (twitchCommand.IsCommandOrAlias(command))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Resolves an alias to its main command name, the key used in voteCounts.
	/// </summary>
	protected string GetMainCommand(string command)
	{
		foreach (TwitchCommand twitchCommand in commands)
		{
			if (twitchCommand.IsCommandOrAlias(command))
			{
				return twitchCommand.command;
			}
		}
		Debug.LogError("Command not found!");
		return null;
	}

	protected System.Collections.IEnumerator VoteCountdown()
	{
		// With duration 5 the display shows 5, 4, 3, 2, 1 at one-second steps, then the vote
		// stops.
		for (int i = 0; i < duration; i++)
		{
			lock (voteLock)
			{
				TwitchManager.Instance.TwitchVoteDisplay.UpdateVote(voteCounts, duration - i);
			}
			yield return new WaitForSeconds(1f);
		}
		StopVote();
		lock (voteLock)
		{
			Debug.Log(EvaluateVote());
		}
	}

	protected string EvaluateVote()
	{
		// No votes, or every tally at zero, yields an empty key.
		if (voteCounts.Count == 0 || voteCounts.All(kvp => kvp.Value <= 0))
		{
			return string.Empty;
		}
		// OrderByDescending is stable, so a tie goes to the option enumerated first; counts {a:2,
		// b:2} give a.
		KeyValuePair<string, int> keyValuePair = voteCounts.OrderByDescending(kvp => kvp.Value).First();
		if (keyValuePair.Value <= 0)
		{
			return string.Empty;
		}
		return keyValuePair.Key;
	}

	protected bool IsStandbyTwitch()
	{
		if (TwitchManager.Instance != null)
		{
			return TwitchManager.Instance.IsStandby;
		}
		return false;
	}
}
