/// <summary>
/// Slime minion: crawls along surfaces once it has landed.
/// </summary>
public class Slime : SlopeWalk
{
}
