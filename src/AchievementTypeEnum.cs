using System;
using Databox;

/// <summary>
/// Databox field that stores an achievement category.
/// </summary>
[Serializable]
public class AchievementTypeEnum : DataboxType
{
    public AchievementType Value;
}
