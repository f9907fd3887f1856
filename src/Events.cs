using System;

/// <summary>
/// The game's event hub (Singleton.events). Each event is a delegate field that anyone may raise
/// by calling it; it starts with an empty handler, so raising it with no listener is safe.
/// </summary>
public class Events
{
	/// <summary>
	/// Parts of the game that get a short introduction the first time the player meets them.
	/// </summary>
	public enum GameFeature
	{
		BreakthroughPopup,
		EasyChallengeMission,
		MediumChallengeMission,
		HardChallengeMission,
		DailyMission,
		HostageMission,
		OnslaughtMission,
		SurvivalMission
	}

	// Missions and their parts.
	public Action<MissionData> onMissionStarted = delegate { };
	public Action<Mission.ExitReason, MissionData, Mission.Difficulty> onMissionFinished = delegate { };
	public Action<int> onStageStarted = delegate { };
	public Action<int> onStageCompleted = delegate { };
	public Action<Task> onTaskChanged = delegate { };
	public Action<Task> onTaskCompleted = delegate { };

	// Fighting: killer, victim and the blow; the shooter and the weapon.
	public Action<Character, Character, DamageInfo> onKill = delegate { };
	public Action<Character, Weapon> onWeaponShot = delegate { };
	public Action<Player, Consumable> onConsumed = delegate { };
	// Scan mode: the real seconds it has run (0 when it starts).
	public Action<float> onScanModeStarted = delegate { };
	public Action<float> onScanModeStopped = delegate { };

	// The player's stats, before and after.
	public Action<int, int> onSoftCurrencyChanged = delegate { };
	public Action<int, int> onHardCurrencyChanged = delegate { };
	public Action<int, int> onRpChanged = delegate { };
	public Action<float, float> onEnergyChanged = delegate { };

	// Purchases: hard currency or not, the amount and the price; a shop item by id; an upgrade
	// of an entity (a weapon or costume id).
	public Action<bool, int, decimal> onIapPurchased = delegate { };
	public Action<string> onItemPurchased = delegate { };
	public Action<string, UpgradesSave.Upgrade> onUpgradeCompleted = delegate { };

	public Action<GameFeature> onGameFeatureAppeared = delegate { };
}
