/// <summary>
/// Gives three vote outcomes: still active, winner or loser.
/// </summary>
public enum VoteState
{
    Active,
    Winner,
    Loser
}
