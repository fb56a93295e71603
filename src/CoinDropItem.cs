/// <summary>
/// Coin pickup: adds to the run's money.
/// </summary>
public class CoinDropItem : AbstractDrop
{
    protected override void Collect()
    {
        (AbstractStageController.Instance as StageController)?.AddCoins(value);
    }
}
