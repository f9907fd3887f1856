using System.Linq;
using UnityEngine;

/// <summary>
/// The flow between missions: which mission runs or ran last, how it ended, and the way into a
/// mission's level, which spends the mission's energy.
/// </summary>
public class Game : MonoBehaviour
{
	public bool isGameScene { get; set; }
	public MissionData lastMission { get; private set; }
	public Mission.Difficulty lastMissionDifficulty { get; private set; }
	public Mission.ExitReason lastMissionResult { get; set; }
	public MissionReward lastMissionReward { get; set; }
	public bool missionFailPopupWasShown { get; set; }
	public int countMissionsPLayed { get; private set; }

	/// <summary>
	/// The first story mission, which the tutorial's first state plays.
	/// </summary>
	public MissionData TutorialMission()
	{
		return Singleton.data.MissionsOfClass("story").First();
	}

	/// <summary>
	/// Refused while a level loads, for a mission without a level, and when the energy is short
	/// (the not-enough-energy popup opens instead).
	/// </summary>
	public bool TryGoToGameLevel(MissionData mission, Mission.Difficulty difficulty)
	{
		if (Singleton.loader.IsLoading() || string.IsNullOrEmpty(mission.scene))
			return false;

		StatsSave.Controller stats = Singleton.playerInfo.stats;
		if (stats.energy < mission.energy)
		{
			NotEnoughEnergyPopup.Open();
			return false;
		}

		stats.energy -= mission.energy;
		lastMission = mission;
		lastMissionDifficulty = difficulty;
		missionFailPopupWasShown = false;
		countMissionsPLayed++;
		Singleton.playerInfo.Save();
		Singleton.loader.LoadGameLevel(mission.scene);
		return true;
	}
}
