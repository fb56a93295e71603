/// <summary>
/// Heart pickup: heals the player.
/// </summary>
public class HealthDropItem : AbstractDrop
{
    protected override void Collect()
    {
        PlayerBehaviour.Instance.Health.IncreaseHealth(value);
    }
}
