using UnityEngine;

public class AchievementData : BaseData
{
    public string gcId; //hash
    public string param;
    public string name;
    public string description;
    /// <summary>
    /// Invalid is the default when the type cell is empty or cannot be parsed.
    /// </summary>
    public AchievementType type = AchievementType.Invalid; //Data gate (invalid - for merging with other types)
    public int maxValue = 1;
    public bool isBinary = true;//no max value otherwise
}
