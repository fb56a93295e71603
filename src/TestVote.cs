/*
 * Starts a Twitch vote as soon as the component is enabled and logs whichever key wins.
 */
using UnityEngine;

public class TestVote : TwitchVote
{
    private void OnEnable()
    {
        StartVote();
    }

    public override void VoteEndEvent(string winKey)
    {
        Debug.Log("TEST VOTE WINNER IS: " + winKey);
    }
}
