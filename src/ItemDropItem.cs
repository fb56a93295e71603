/// <summary>
/// Item pickup: adds a new item for the inventory between stages.
/// </summary>
public class ItemDropItem : AbstractDrop
{
    protected override void Collect()
    {
        (AbstractStageController.Instance as StageController)?.AddItem();
    }
}
