/*
 * Player level row: XP needed for the next level, plus rewards.
 */
using UnityEngine;

public class LevelData : BaseData
{
    public int level;
    public int nextLevelXP;
    public int rewardSoft;
    public int rewardHard;
    public int rewardRp;
}
