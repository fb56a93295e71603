/// <summary>
/// Chooses between two selection orders: round-robin or random.
/// </summary>
public enum SegmentSelectionMode
{
    RoundRobin,
    Random
}
