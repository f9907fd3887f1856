using System.Linq;
using UnityEngine;

/// <summary>
/// How hard a mission is for the player's gear at a difficulty. A mission recommends a weapon power
/// and a suit level (MissionData.power, suit), raised at the harder difficulties as the enemies get
/// tougher (Missions_Options healthMods). The power is compared by ratio: the borders of
/// Missions_Options powerRatios at or above 1 split the missions that ask more than the player's
/// weapon has (up to the first: Easy, then Normal, Hard, VeryHard). The suit is compared by levels:
/// each level short is one grade harder. Above Normal the player is advised to upgrade.
/// </summary>
public class MissionRecommendations
{
	public enum Difficulty { Easy, Normal, Hard, VeryHard }

	public static float PowerDelta(MissionData mission, Mission.Difficulty difficulty)
	{
		return mission.power * (Mission.DifficultyValue(MissionOption.healthMods, difficulty, 1f) - 1f);
	}

	public static float SuitDelta(MissionData mission, Mission.Difficulty difficulty)
	{
		return Mathf.Round(mission.suit * (Mission.DifficultyValue(MissionOption.healthMods, difficulty, 1f) - 1f));
	}

	public static Difficulty DifficultyPower(MissionData mission, Mission.Difficulty difficulty)
	{
		float need = mission.power + PowerDelta(mission, difficulty);
		WeaponData weapon = Singleton.playerInfo.weapons.GetEquippedWeaponData();
		float have = weapon != null ? weapon.power : 0f;
		if (need <= have)
			return Difficulty.Easy;
		float ratio = have > 0f ? need / have : float.PositiveInfinity;
		int grade = MissionOption.powerRatios != null ? MissionOption.powerRatios.Count(r => r >= 1f && ratio > r) : 0;
		return Grade(grade);
	}

	public static Difficulty DifficultySuit(MissionData mission, Mission.Difficulty difficulty)
	{
		float need = mission.suit + SuitDelta(mission, difficulty);
		int have = Singleton.playerInfo.upgrades.GetSuitUpgradesLevel();
		return Grade(Mathf.CeilToInt(need - have));
	}

	static Difficulty Grade(int grade)
	{
		return (Difficulty)Mathf.Clamp(grade, (int)Difficulty.Easy, (int)Difficulty.VeryHard);
	}
}
