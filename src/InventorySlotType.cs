/// <summary>
/// Lists five inventory slot kinds with default values zero through four.
/// </summary>
public enum InventorySlotType
{
    BALL,
    BALL_CHIP,
    CHIP,
    BACKPACK,
    NEW
}
