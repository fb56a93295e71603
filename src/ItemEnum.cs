/// <summary>
/// Item kinds. The scripts use several spellings for the same kind, so those are aliases that share
/// the value stored in saves and serialized fields.
/// </summary>
public enum ItemEnum
{
    None = 0,
    Ball = 1,
    BallChip = 2,
    CharacterChip = 3,
    Character = 4,

    NONE = None,
    BALL = Ball, Balls = Ball, ball = Ball, KeyBlade = Ball,
    BALLCHIP = BallChip, BallChips = BallChip, Ballchip = BallChip,
    Chip = CharacterChip, CHIP = CharacterChip, Chips = CharacterChip, Charchip = CharacterChip, chip = CharacterChip,
}
