/// <summary>
/// Gum coin pickup: adds to the gum coins of the game save.
/// </summary>
public class GumCoinDropItem : AbstractDrop
{
    protected override void Collect()
    {
        (AbstractStageController.Instance as StageController)?.AddGumCoins(value);
    }
}
