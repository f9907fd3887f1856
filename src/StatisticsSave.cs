using System;
using Zenmetor.Shortcuts;

/// <summary>
/// The player's statistics: the career counters (saved) and the running mission's (not saved).
/// The controller keeps both up to date from the game's events.
/// </summary>
public class StatisticsSave : BaseSave<StatisticsSave, StatisticsSave.Controller>
{
	public GlobalStatistics globalStatistics = new GlobalStatistics();

	// Local time of the first start, as ticks; a read save replaces it with the saved value.
	public long startGameTime = DateTime.Now.Ticks;

	public class Controller : BaseSave<StatisticsSave, StatisticsSave.Controller>.BaseController
	{
		public MissionStatistics missionStatistics { get; private set; }

		public GlobalStatistics globalStatistics { get { return _save.globalStatistics; } }

		public DateTime startGameTime { get { return new DateTime(_save.startGameTime); } }

		public Controller()
		{
			missionStatistics = new MissionStatistics();
			Events events = Singleton.events;
			events.onMissionStarted += OnMissionStarted;
			events.onKill += OnKill;
			events.onConsumed += OnConsumed;
			events.onUpgradeCompleted += OnUpgradeCompleted;
			events.onIapPurchased += OnIapPurchased;
		}

		public void AddTotalScore(int score)
		{
			globalStatistics.totalScore += score;
			flush = true;
		}

		void OnMissionStarted(MissionData mission)
		{
			missionStatistics = new MissionStatistics();
			globalStatistics.lastMissionId = mission.id;
			flush = true;
		}

		void OnKill(Character killer, Character victim, DamageInfo info)
		{
			if (!victim.IsEnemy()) return;

			MissionStatistics stats = missionStatistics;
			stats.totalEnemyKills++;
			// An informant counts as captured when it was scanned before it fell, as MissionScore
			// scores it.
			var bot = victim as Bot;
			if (bot && bot.IsInformant() && bot.IsScanned()) stats.informantKills++;
			var player = killer as Player;
			if (player && player.isPointShooting) stats.pointShootingKills++;
			var explosion = info as ExplosionInfo;
			if (killer is Drone || (explosion != null && explosion.consumable is DroneConsumable)) stats.killsByDrone++;
			if (info.hitZone == DamageInfo.HitZone.Head) stats.headshotKills++;
		}

		void OnConsumed(Player player, Consumable consumable)
		{
			missionStatistics.numConsumablesUsed[consumable.id] = missionStatistics.numConsumablesUsed.Peek(consumable.id, 0) + 1;
			globalStatistics.numConsumablesUsed[consumable.id] = globalStatistics.numConsumablesUsed.Peek(consumable.id, 0) + 1;
			flush = true;
		}

		void OnUpgradeCompleted(string entityId, UpgradesSave.Upgrade upgrade)
		{
			globalStatistics.lastUpgrade[entityId] = upgrade.nodeId;
			flush = true;
		}

		void OnIapPurchased(bool hard, int amount, decimal price)
		{
			globalStatistics.iapsPurchased++;
			flush = true;
		}
	}
}
