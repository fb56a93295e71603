/// <summary>
/// Holds three enums for game state, stage type and biotope; each pins explicit values, with None
/// at -1 and the others counting up from 0.
/// </summary>
public static class GameStates
{
    public enum GameState {
        None = -1,
        MainMenu = 0,
        Stage = 1,
        Inventory = 2,
        Pause = 3,
        Credits = 4,
        Loading = 5,
    };

    public enum Stagetype {
        None = -1,
        Normal = 0,
        MiniBoss = 1,
        Boss = 2,
        Shop = 3,
        Special = 4,
        Tutorial = 5,
        Homebase = 6
    };

    // Can be expanded
    public enum Biotope {
        None = -1,

        Under = 0,
        Water = 1,
        Lava = 2,
        Science = 3,
        Jungle =4
    }
}
