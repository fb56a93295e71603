/// <summary>
/// Tags waypoints; on arrival the head shoots at Shoot nodes and otherwise moves on.
/// </summary>
public enum WaypointNodeType
{
    Shoot,
    Transition
}
