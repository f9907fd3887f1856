using System.Collections.Generic;

/// <summary>
/// What the player did in the running mission, for the summary screen, the mission log and the
/// mission's mastery conditions. Not saved: a new one starts with each mission.
/// </summary>
public class MissionStatistics
{
	public int totalEnemyKills;
	public int informantKills;
	public int pointShootingKills;
	public int killsByDrone;
	public int headshotKills;
	public int weakSpotHits;
	public Dictionary<string, int> numConsumablesUsed = new Dictionary<string, int>();
}
