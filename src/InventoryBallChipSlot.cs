/// <summary>
/// Slot for a chip on a ball; Ball tells the save which ball's chip list the slot stands for.
/// </summary>
public class InventoryBallChipSlot : InventorySlot
{
    public InventoryAbstractItem Ball { get; set; }

    private void Awake()
    {
        SlotType = InventorySlotType.BALL_CHIP;
    }
}
