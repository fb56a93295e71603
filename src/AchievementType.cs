/// <summary>
/// Achievement categories. An AchievementSystem spawns observers of its own category, of every
/// category (All) or of none.
/// </summary>
public enum AchievementType
{
    None = 0,
    All = 1,
    Progress = 2,
    Single = 3,
}
