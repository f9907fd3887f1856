/// <summary>
/// Counters kept over the player's whole career, saved with StatisticsSave. Analytics and offers
/// read them; some callers (session id, tutorial step, daily weapon pick) set fields directly and
/// rely on the next PlayerInfo.Save to write them.
/// </summary>
public class GlobalStatistics
{
	public int sessionId;
	public int iapsPurchased;
	public string lastMissionId = string.Empty;
	// -1: no tutorial step completed yet, so step 0 is still logged.
	public int lastTutorialStepId = -1;
	public int dailyMissionWeapon;
	public long totalScore;

	// Last completed upgrade node per entity (weapon id, costume id or "player" for the suit).
	public XmlDictionary<string, string> lastUpgrade = new XmlDictionary<string, string>();
	public XmlDictionary<string, int> numConsumablesUsed = new XmlDictionary<string, int>();
	// Ads shown, per ad type ("VideoAds").
	public XmlDictionary<string, int> adCounts = new XmlDictionary<string, int>();

	public void AddAdCountByType(string adType, int count)
	{
		adCounts[adType] = GetAdFreqByType(adType) + count;
	}

	public int GetAdFreqByType(string adType)
	{
		int count;
		adCounts.TryGetValue(adType, out count);
		return count;
	}
}
