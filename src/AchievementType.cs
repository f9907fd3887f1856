/// <summary>
/// Lists achievement kinds; Invalid sits at -1, below the real kinds that start at zero.
/// </summary>
public enum AchievementType
{
    Invalid = -1,
    MissionComplete = 0,
    EnemiesKilled = 1,
    AllMissionsComplete = 2,
}
