using UnityEngine;

/// <summary>
/// The player's progress: each part is a save of its own, read at start (a new player's from Common.xml's
/// start values) and written whenever a change raised its flush.
/// </summary>
public class PlayerInfo : MonoBehaviour
{
	public StatsSave.Controller stats { get; private set; }
	public WeaponsSave.Controller weapons { get; private set; }
	public UpgradesSave.Controller upgrades { get; private set; }
	public CostumesSave.Controller costumes { get; private set; }
	public MissionsSave.Controller missions { get; private set; }
	public ConsumablesSave.Controller consumables { get; private set; }
	public StatisticsSave.Controller statistics { get; private set; }
	public MGMCodesSave.Controller mgmCodes { get; private set; }

	void Awake()
	{
		CommonData common = Singleton.data.common;

		var newStats = new StatsSave { energy = common.maxEnergy, lastEnergyUpdateTime = Util.UtcNow.Ticks };
		newStats.hardCurrency = common.startHard;
		newStats.softCurrency = common.startSoft;
		newStats.rp = common.startRp;
		stats = StatsSave.Load(newStats);
		weapons = WeaponsSave.Load(null);
		upgrades = UpgradesSave.Load(null);
		costumes = CostumesSave.Load(null);
		missions = MissionsSave.Load(null);
		consumables = ConsumablesSave.Load(ConsumablesSave.StartWith(common));
		statistics = StatisticsSave.Load(null);
		mgmCodes = MGMCodesSave.Load(null);
		CheckSavePersistence();
	}

	/// <summary>
	/// Repairs what the data no longer has or a new save lacks (the start weapon and costume, unknown upgrades).
	/// </summary>
	public void CheckSavePersistence()
	{
		weapons.CheckPersistence();
		costumes.CheckPersistence();
		upgrades.CheckPersistance();
	}

	void Update()
	{
		stats.Update();
		upgrades.Update(false);
	}

	void LateUpdate()
	{
		Write(false);
	}

	public void Save()
	{
		Write(true);
	}

	void Write(bool force)
	{
		stats.Write(force);
		weapons.Write(force);
		upgrades.Write(force);
		costumes.Write(force);
		missions.Write(force);
		consumables.Write(force);
		statistics.Write(force);
		mgmCodes.Write(force);
	}
}
