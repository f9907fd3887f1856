/*
 * Gathers game state into a shared key/value buffer and sends named analytics events to several
 * logging back ends. Each public Log* method stores its event-specific values in static fields and
 * then calls Log. Log picks which parameter groups to write from the event tag st2: each Buffer*
 * method either fills its group from those fields and the game singletons, or deletes its keys.
 * Log then drops empty values, turns the buffer into JSON and sends it with the event's
 * st1/st2/st3, level and value. The buffer and the fields are static and outlive each event, so a
 * value can carry into later events unless a Log* method resets it.
 */
using System;
using System.Collections.Generic;

using static AStats;
using Zenmetor.DynamicContentPipeline;
using Zenmetor.UnityBuildSystem;
using Zenmetor.Localization;

public static class GameAnalytics
{
	/// <summary>
	/// Reused scratch list for CompactBuffer. It holds the keys to delete, because a Dictionary
	/// cannot be changed while it is being enumerated.
	/// </summary>
	private static System.Collections.Generic.List<string> _compactKeys = new System.Collections.Generic.List<string>();
	/// <summary>
	/// Parameter set shared by every event. It is never cleared as a whole: standard keys are
	/// overwritten, unselected groups are removed by key, and empty values are compacted out before
	/// each send.
	/// </summary>
	private static System.Collections.Generic.Dictionary<string, string> _buffer = new System.Collections.Generic.Dictionary<string, string>();
	/// <summary>
	/// Each array lists the keys that group writes and must stay in sync with its Buffer method,
	/// because removal only deletes the keys named here. "campaign_id" appears in both the ad and
	/// push groups. Whichever group runs later in Log decides its value: push writes after ad, and
	/// when push is off it keeps the key if ad has just written it.
	/// </summary>
	private static string[] CustomWeaponDataParameters = new string[]
	{
		"opp",
		"pw",
		"pdps",
		"pwtu",
		"pwst",
		"suitup",
		"sugc"
	};
	private static string[] CustomUpgradesParameters = new string[]
	{
		"ut",
		"uc",
		"mu"
	};
	private static string[] MysteryBoxDataParameters = new string[]
	{
		"b_name",
		"b_type",
		"b_cont"
	};
	private static string[] IAPDataParameters = new string[]
	{
		"transaction_id",
		"iap_origin",
		"fail_code",
		"iap_pack",
		"iap_type"
	};
	private static string[] EconomyDataParameters = new string[]
	{
		"source_name",
		"source_type",
		"item_name",
		"item_category",
		"cur",
		"amt",
		"no",
		"nn"
	};
	private static string[] AdDataParameters = new string[]
	{
		"ad_type",
		"campaign_id",
		"conversion_award",
		"conversion_revenue",
		"freq_cap"
	};
	private static string[] IGCDataParameters = new string[]
	{
		"hetot",
		"drtot",
		"retot",
		"hest",
		"dron",
		"revu"
	};
	private static string[] ProgressionDataParameters = new string[]
	{
		"step_number"
	};
	private static string[] PushDataParameters = new string[]
	{
		"campaign_id",
		"text",
		"deviceTokenId"
	};
	
	// --------------------------------
	private static string _iapTransactionId = string.Empty;
	/// <summary>
	/// Set only by LogAddCurrencyClicked. The purchase, cancel, fail and success methods leave it
	/// alone, so their events carry the origin of the most recent add-currency click.
	/// </summary>
	private static string _iapOrigin = string.Empty;
	private static string _iapFailCode = string.Empty;
	private static string _iapPack = string.Empty;
	private static string _iapType = string.Empty;
	
	/// <summary>
	/// Economy fields are all set by each currency source/sink method just before it calls Log.
	/// Sources leave item name and category empty, and sinks leave source name and type empty;
	/// CompactBuffer then drops the empty ones.
	/// </summary>
	private static string _ecoSourceName = string.Empty;
	private static string _ecoSourceType = string.Empty;
	private static string _ecoItemName = string.Empty;
	private static string _ecoItemCategory = string.Empty;
	private static string _ecoCurrency = string.Empty;
	private static string _ecoAmount = string.Empty;
	/// <summary>
	/// Outcome and counter are set only by LogBreakthroughNodeOutcome and are cleared after every
	/// economy Log. They reach the analytics only if that method runs before the next currency
	/// event.
	/// </summary>
	private static string _ecoNodeOutcome = string.Empty;
	private static string _ecoNodeCounter = string.Empty;
	
	private static string _mysteryBoxName = string.Empty;
	private static string _mysteryBoxType = string.Empty;
	private static string _mysteryBoxContent = string.Empty;
	
	/// <summary>
	/// Written by the ad display, click and conversion methods. A conversion clears type and
	/// campaign id, so CompactBuffer removes those keys from its event.
	/// </summary>
	private static string _adType = string.Empty;
	private static string _adCampaignId = string.Empty;
	private static string _adConversionAward = string.Empty;
	
	/// <summary>
	/// Campaign id and text are set by LogPushDisplay and the token by LogPushToken, and none of
	/// them is ever cleared. A later PUSH_TOKEN event therefore also carries the last displayed
	/// campaign id and text, and vice versa.
	/// </summary>
	private static string _pushCampaignId = string.Empty;
	private static string _pushText = string.Empty;
	private static string _deviceTokenId = string.Empty;
	
	public enum HCSourceType
	{
		IAP,
		Game,
		Tapjoy,
		AdColony
	}
	
	public enum SCSourceType
	{
		IAP,
		Game
	}
	
	public enum RPSourceType
	{
		IAP,
		Game
	}

	/// <summary>
	/// Derived by the paymentGroup property. Unknown is returned when no player data is available.
	/// </summary>
	public enum PaymentGroup
	{
		Payers,
		NonPayers,
		Unknown
	}
	
	/// <summary>
	/// Keeps ASCII digits and letters and maps every other character, including accented letters
	/// and spaces, to an underscore.
	/// </summary>
	private static char Kontagenize(char c)
	{
		if (c >= '0' && c <= '9' || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z'))
		{
			return c;
		}
		return '_';
	}
	
	/// <summary>
	/// Builds an event-name-safe string one character at a time and then limits it to 32
	/// characters. For example "Shop Pack #2" becomes "Shop_Pack__2".
	/// </summary>
	private static string Kontagenize(string s)
	{
		string text = string.Empty;
		for (int i = 0; i < s.Length; i++)
		{
			char c = s[i];
			text += GameAnalytics.Kontagenize(c);
		}
		// Remove(32, Length - 32) keeps only the first 32 characters. Input of 32 characters or
		// fewer is returned at full length.
		if (text.Length > 32)
		{
			text = text.Remove(32, text.Length - 32);
		}
		return text;
	}
	
	/// <summary>
	/// Strips a fixed product-id prefix before sanitising, so only the rest of the store product id
	/// becomes the event name.
	/// </summary>
	private static string KontagenizeIAP(string s)
	{
		return GameAnalytics.Kontagenize(s.Replace("com.zenmetor.robocop.", string.Empty));
	}
	
	// --------------------------------
	private static MissionData GetLastMission()
	{
		// Reads the game's current last mission, which is a different source from the statistics
		// id used by GetAnalyticsLevel. Returns null when the singleton is absent.
		return (!Singleton.Exists()) ? null : Singleton.game.lastMission;
	}
	
	private static string GetMissionType(MissionData mission)
	{
		return (mission == null) ? string.Empty : mission.@class;
	}
	
	/// <summary>
	/// Returns the analyticsN of the mission whose id is stored as the last mission in global
	/// statistics. Returns 0 when there is no singleton, no player info, an empty id, or an id
	/// missing from the mission table.
	/// </summary>
	private static int GetAnalyticsLevel()
	{
		if (!Singleton.Exists() || Singleton.playerInfo == null)
		{
			return 0;
		}
		string lastMissionId = Singleton.statistics.globalStatistics.lastMissionId;
		if (string.IsNullOrEmpty(lastMissionId) || !Singleton.data.missions.ContainsKey(lastMissionId))
		{
			return 0;
		}
		MissionData missionData = Singleton.data.missions[lastMissionId];
		return missionData.analyticsN;
	}
	
	/// <summary>
	/// Reports the highest upgradedFirepower among the player's weapons, not a sum. Weapons with no
	/// shop item are skipped, and no weapons gives 0.
	/// </summary>
	private static int GetOverallPlayerPower()
	{
		if (!Singleton.Exists())
		{
			return 0;
		}
		int result = 0;
		foreach (string weapon in Singleton.playerInfo.weapons.EnumerateWeapons())
		{
			WeaponShopItem weaponShopItemByWeapon = Singleton.shopData.GetWeaponShopItemByWeapon(weapon);
			if (weaponShopItemByWeapon != null && result < weaponShopItemByWeapon.upgradedFirepower)
			{
				result = weaponShopItemByWeapon.upgradedFirepower;
			}
		}
		return result;
	}
	
	private static string GetPrimaryWeapon()
	{
		if (!Singleton.Exists())
		{
			return string.Empty;
		}
		return Singleton.playerInfo.weapons.GetEquippedWeapon();
	}
	
	/// <summary>
	/// Returns 0 when the equipped weapon has no shop item; otherwise returns that item's
	/// upgradedDPS.
	/// </summary>
	private static int GetPrimaryWeaponDPS()
	{
		if (!Singleton.Exists())
		{
			return 0;
		}
		string equippedWeapon = Singleton.playerInfo.weapons.GetEquippedWeapon();
		WeaponShopItem weaponShopItemByWeapon = Singleton.shopData.GetWeaponShopItemByWeapon(Singleton.playerInfo.weapons.GetEquippedWeapon());
		if (weaponShopItemByWeapon == null)
		{
			return 0;
		}
		return Singleton.shopData.GetWeaponShopItemByWeapon(equippedWeapon).upgradedDPS;
	}
	
	/// <summary>
	/// Counts the nodes of the equipped weapon's upgrade tree that the player has bought. Returns 0
	/// when the weapon data or the tree lookup yields null.
	/// </summary>
	private static int GetPrimaryWeaponTotalUpgrade()
	{
		if (!Singleton.Exists())
		{
			return 0;
		}
		string equippedWeapon = Singleton.playerInfo.weapons.GetEquippedWeapon();
		WeaponData weaponData = Singleton.data.weapons[equippedWeapon];
		if (weaponData == null)
		{
			return 0;
		}
		UpgradeTreeData upgradeTreeData = Singleton.data.upgradeTrees[weaponData.upgradeTreeId];
		if (upgradeTreeData == null)
		{
			return 0;
		}
		int count = 0;
		foreach (UpgradeTreeData.NodeData node in upgradeTreeData.GetAllNodes())
		{
			if (Singleton.playerInfo.upgrades.IsUpgraded(equippedWeapon, node))
			{
				count++;
			}
		}
		return count;
	}
	
	/// <summary>
	/// Counts every node in the equipped weapon's upgrade tree, bought or not, using the same
	/// lookups as GetPrimaryWeaponTotalUpgrade.
	/// </summary>
	private static int GetPrimaryWeaponMaxUpgrade()
	{
		if (!Singleton.Exists())
		{
			return 0;
		}
		string equippedWeapon = Singleton.playerInfo.weapons.GetEquippedWeapon();
		WeaponData weaponData = Singleton.data.weapons[equippedWeapon];
		if (weaponData == null)
		{
			return 0;
		}
		UpgradeTreeData upgradeTreeData = Singleton.data.upgradeTrees[weaponData.upgradeTreeId];
		if (upgradeTreeData == null)
		{
			return 0;
		}
		int count = 0;
		foreach (UpgradeTreeData.NodeData node in upgradeTreeData.GetAllNodes())
		{
			count++;
		}
		return count;
	}
	
	private static string GetPrimaryWeaponStats()
	{
		if (!Singleton.Exists())
		{
			return string.Empty;
		}
		string equippedWeapon = Singleton.playerInfo.weapons.GetEquippedWeapon();
		WeaponData weaponData = Singleton.data.weapons[equippedWeapon];
		if (weaponData == null)
		{
			return string.Empty;
		}
		UpgradeTreeData upgradeTreeData = Singleton.data.upgradeTrees[weaponData.upgradeTreeId];
		if (upgradeTreeData == null)
		{
			return string.Empty;
		}
		UpgradeTreeData.WeaponNodeData summaryWeaponUpgrade = Singleton.playerInfo.upgrades.GetSummaryWeaponUpgrade(equippedWeapon);
		// Each stat is the weapon's base value plus the matching add from the summed upgrades of
		// the equipped weapon.
		float accuracy = weaponData.accuracy + summaryWeaponUpgrade.accuracyAdd;
		float damageToCovers = weaponData.damageToCovers + summaryWeaponUpgrade.damageToCoversAdd;
		float damageToHumans = weaponData.damageToHumans + summaryWeaponUpgrade.damageToHumansAdd;
		float damageToRobots = weaponData.damageToRobots + summaryWeaponUpgrade.damageToRobotsAdd;
		// Averages the damage against covers, humans and robots. For example (10 + 20 + 30) / 3 =
		// 20.
		float averageDamage = (damageToCovers + damageToHumans + damageToRobots) / 3f;
		// Cool time is the reciprocal of the total heat reduce speed, so a speed of 0.5 gives 2.
		float coolTime = 1f / (weaponData.heatReduceSpeedOverheat + summaryWeaponUpgrade.heatReduceSpeedAdd);
		float burstShots = weaponData.burstNumShots + summaryWeaponUpgrade.burstNumShotsAdd;
		// Rate of fire is multiplied by the burst count only when the burst is more than one shot.
		// A single-shot weapon keeps its plain rate.
		float effectiveRate = (weaponData.rateOfFire + summaryWeaponUpgrade.rateOfFireAdd) * ((!(burstShots > 1f)) ? 1f : burstShots);
		string text = string.Empty;
		float[] array = new float[4]
		{
			accuracy,
			averageDamage,
			coolTime,
			effectiveRate
		};
		foreach (float value in array)
		{
			if (text.Length != 0)
			{
				text += ".";
			}
			// The cast truncates the fraction (75.6 becomes 75). Padding only lengthens short
			// parts, so a value of 1000 or more yields a part of four or more digits.
			string part = ((int)value).ToString();
			while (part.Length < 3)
			{
				part = "0" + part;
			}
			text += part;
		}
		return text;
	}
	
	/// <summary>
	/// Key is the number of upgrade nodes summed for the equipped weapon. Value is the last upgrade
	/// name recorded for that weapon, or empty if none is recorded.
	/// </summary>
	private static KeyValuePair<int, string> GetPrimaryWeaponUpgrade()
	{
		if (!Singleton.Exists())
		{
			return new KeyValuePair<int, string>(0, string.Empty);
		}
		string equippedWeapon = Singleton.playerInfo.weapons.GetEquippedWeapon();
		UpgradeTreeData.WeaponNodeData summaryWeaponUpgrade = Singleton.playerInfo.upgrades.GetSummaryWeaponUpgrade(equippedWeapon);
		int summedNodes = summaryWeaponUpgrade.summedNodes;
		string value;
		if (!Singleton.statistics.globalStatistics.lastUpgrade.TryGetValue(equippedWeapon, out value))
		{
			value = string.Empty;
		}
		return new KeyValuePair<int, string>(summedNodes, value);
	}
	
	/// <summary>
	/// Pairs the suit upgrade level with the last upgrade recorded under the "player" key. The
	/// value is empty when no such entry exists.
	/// </summary>
	private static KeyValuePair<int, string> GetSuitUpgrade()
	{
		if (!Singleton.Exists())
		{
			return new KeyValuePair<int, string>(0, string.Empty);
		}
		string value;
		if (!Singleton.statistics.globalStatistics.lastUpgrade.TryGetValue("player", out value))
		{
			value = string.Empty;
		}
		return new KeyValuePair<int, string>(Singleton.playerInfo.upgrades.GetSuitUpgradesLevel(), value);
	}
	
	/// <summary>
	/// Writes the keys sent with every event: build, A/B variant, locale, level, player currency
	/// and stats, and the last mission's details. Nothing is written without the singleton.
	/// </summary>
	private static void BufferStandartDataParameters(int analyticsLevel)
	{
		if (!Singleton.Exists())
		{
			return;
		}
		GameAnalytics._buffer["bundle_ver"] = BuildInfo.bundleVersion;
		GameAnalytics._buffer["ab_variant"] = ((DynamicContent.ABTestingResolution == null) ? string.Empty : DynamicContent.ABTestingResolution.VariantId);
		GameAnalytics._buffer["loc"] = Strings.Locale;
		// Receives the unclamped analytics level, while Log clamps its separate "l" value to 255.
		// An analyticsN of 300 gives level "300" but l "255".
		GameAnalytics._buffer["level"] = analyticsLevel.ToString();
		// Player keys are only overwritten when player info exists. Otherwise values left in the
		// shared buffer by an earlier event stay in place.
		if (Singleton.playerInfo != null)
		{
			// The flag is "1" only for Payers; NonPayers and Unknown both give "0".
			GameAnalytics._buffer["hm"] = ((GameAnalytics.paymentGroup != GameAnalytics.PaymentGroup.Payers) ? "0" : "1");
			GameAnalytics._buffer["hc"] = Singleton.playerInfo.stats.hardCurrency.ToString();
			GameAnalytics._buffer["sc"] = Singleton.playerInfo.stats.softCurrency.ToString();
			GameAnalytics._buffer["rp"] = Singleton.playerInfo.stats.rp.ToString();
			GameAnalytics._buffer["pl"] = Singleton.playerInfo.stats.level.ToString();
		}
		// With no last mission, every mission key is set empty, so CompactBuffer removes them all
		// before sending.
		MissionData lastMission = GameAnalytics.GetLastMission();
		GameAnalytics._buffer["mt"] = GameAnalytics.GetMissionType(lastMission);
		GameAnalytics._buffer["md"] = ((lastMission == null) ? string.Empty : lastMission.diffMod);
		GameAnalytics._buffer["ml"] = ((lastMission == null) ? string.Empty : lastMission.n.ToString());
		GameAnalytics._buffer["mtr"] = ((lastMission == null) ? string.Empty : lastMission.tier.ToString());
		GameAnalytics._buffer["mid"] = ((lastMission == null) ? string.Empty : lastMission.id);
		if (Singleton.playerInfo != null)
		{
			GameAnalytics._buffer["exp"] = Singleton.playerInfo.stats.xp.ToString();
			GameAnalytics._buffer["tig"] = Singleton.playerInfo.stats.playingTime.ToString();
			GameAnalytics._buffer["sid"] = Singleton.playerInfo.statistics.globalStatistics.sessionId.ToString();
		}
	}
	
	/// <summary>
	/// Every Buffer* group method follows the same pattern: write its keys when selected, else
	/// delete exactly the keys in its parameter array. Renaming a key here without updating the
	/// array leaves the old key in the buffer.
	/// </summary>
	private static void BufferCustomWeaponDataParameters(bool write)
	{
		if (!Singleton.Exists())
		{
			return;
		}
		if (write)
		{
			GameAnalytics._buffer["opp"] = GameAnalytics.GetOverallPlayerPower().ToString();
			GameAnalytics._buffer["pw"] = GameAnalytics.GetPrimaryWeapon();
			GameAnalytics._buffer["pdps"] = GameAnalytics.GetPrimaryWeaponDPS().ToString();
			GameAnalytics._buffer["pwtu"] = GameAnalytics.GetPrimaryWeaponTotalUpgrade().ToString();
			GameAnalytics._buffer["pwst"] = GameAnalytics.GetPrimaryWeaponStats();
			KeyValuePair<int, string> suitUpgrade = GameAnalytics.GetSuitUpgrade();
			GameAnalytics._buffer["suitup"] = suitUpgrade.Value;
			GameAnalytics._buffer["sugc"] = suitUpgrade.Key.ToString();
		}
		else
		{
			// ContainsKey guards each Remove, so removing a group that was never written has no
			// effect.
			for (int i = 0; i < GameAnalytics.CustomWeaponDataParameters.Length; i++)
			{
				if (GameAnalytics._buffer.ContainsKey(GameAnalytics.CustomWeaponDataParameters[i]))
				{
					GameAnalytics._buffer.Remove(GameAnalytics.CustomWeaponDataParameters[i]);
				}
			}
		}
	}
	
	private static void BufferCustomUpgradesParameters(bool write)
	{
		if (!Singleton.Exists())
		{
			return;
		}
		if (write)
		{
			KeyValuePair<int, string> primaryWeaponUpgrade = GameAnalytics.GetPrimaryWeaponUpgrade();
			GameAnalytics._buffer["ut"] = primaryWeaponUpgrade.Value;
			GameAnalytics._buffer["uc"] = primaryWeaponUpgrade.Key.ToString();
		}
		else
		{
			for (int i = 0; i < GameAnalytics.CustomUpgradesParameters.Length; i++)
			{
				if (GameAnalytics._buffer.ContainsKey(GameAnalytics.CustomUpgradesParameters[i]))
				{
					GameAnalytics._buffer.Remove(GameAnalytics.CustomUpgradesParameters[i]);
				}
			}
		}
	}
	
	private static void BufferMysteryBoxDataParameters(bool write)
	{
		if (!Singleton.Exists())
		{
			return;
		}
		if (write)
		{
			GameAnalytics._buffer["b_name"] = GameAnalytics._mysteryBoxName;
			GameAnalytics._buffer["b_type"] = GameAnalytics._mysteryBoxType;
			GameAnalytics._buffer["b_cont"] = GameAnalytics._mysteryBoxContent;
		}
		else
		{
			for (int i = 0; i < GameAnalytics.MysteryBoxDataParameters.Length; i++)
			{
				if (GameAnalytics._buffer.ContainsKey(GameAnalytics.MysteryBoxDataParameters[i]))
				{
					GameAnalytics._buffer.Remove(GameAnalytics.MysteryBoxDataParameters[i]);
				}
			}
		}
	}
	
	private static void BufferIAPDataParameters(bool write)
	{
		if (!Singleton.Exists())
		{
			return;
		}
		if (write)
		{
			GameAnalytics._buffer["transaction_id"] = GameAnalytics._iapTransactionId;
			GameAnalytics._buffer["iap_origin"] = GameAnalytics._iapOrigin;
			GameAnalytics._buffer["fail_code"] = GameAnalytics._iapFailCode;
			GameAnalytics._buffer["iap_pack"] = GameAnalytics._iapPack;
			GameAnalytics._buffer["iap_type"] = GameAnalytics._iapType;
		}
		else
		{
			for (int i = 0; i < GameAnalytics.IAPDataParameters.Length; i++)
			{
				if (GameAnalytics._buffer.ContainsKey(GameAnalytics.IAPDataParameters[i]))
				{
					GameAnalytics._buffer.Remove(GameAnalytics.IAPDataParameters[i]);
				}
			}
		}
	}
	
	private static void BufferEconomyDataParameters(bool write)
	{
		if (!Singleton.Exists())
		{
			return;
		}
		if (write)
		{
			GameAnalytics._buffer["source_name"] = GameAnalytics._ecoSourceName;
			GameAnalytics._buffer["source_type"] = GameAnalytics._ecoSourceType;
			GameAnalytics._buffer["item_name"] = GameAnalytics._ecoItemName;
			GameAnalytics._buffer["item_category"] = GameAnalytics._ecoItemCategory;
			GameAnalytics._buffer["cur"] = GameAnalytics._ecoCurrency;
			GameAnalytics._buffer["amt"] = GameAnalytics._ecoAmount;
			GameAnalytics._buffer["no"] = GameAnalytics._ecoNodeOutcome;
			GameAnalytics._buffer["nn"] = GameAnalytics._ecoNodeCounter;
		}
		else
		{
			for (int i = 0; i < GameAnalytics.EconomyDataParameters.Length; i++)
			{
				if (GameAnalytics._buffer.ContainsKey(GameAnalytics.EconomyDataParameters[i]))
				{
					GameAnalytics._buffer.Remove(GameAnalytics.EconomyDataParameters[i]);
				}
			}
		}
	}
	
	private static void BufferAdDataParameters(bool write)
	{
		if (!Singleton.Exists())
		{
			return;
		}
		if (write)
		{
			GameAnalytics._buffer["ad_type"] = GameAnalytics._adType;
			GameAnalytics._buffer["campaign_id"] = GameAnalytics._adCampaignId;
			GameAnalytics._buffer["conversion_award"] = GameAnalytics._adConversionAward;
			// Frequency cap is looked up by the ad type stored for this event, so the ad type must
			// be set before Log runs.
			GameAnalytics._buffer["freq_cap"] = Singleton.playerInfo.statistics.globalStatistics.GetAdFreqByType(GameAnalytics._adType).ToString();
		}
		else
		{
			for (int i = 0; i < GameAnalytics.AdDataParameters.Length; i++)
			{
				if (GameAnalytics._buffer.ContainsKey(GameAnalytics.AdDataParameters[i]))
				{
					GameAnalytics._buffer.Remove(GameAnalytics.AdDataParameters[i]);
				}
			}
		}
	}
	
	/// <summary>
	/// Writes consumable stock and consumable use counts for medkits, drones and revives. This
	/// group and the two after it do not check Singleton.Exists and rely on Log's guard.
	/// </summary>
	private static void BufferIGCDataParameters(bool write)
	{
		if (write)
		{
			GameAnalytics._buffer["hetot"] = Singleton.playerInfo.consumables.GetConsumableCount("medkit").ToString();
			GameAnalytics._buffer["drtot"] = Singleton.playerInfo.consumables.GetConsumableCount("drone").ToString();
			GameAnalytics._buffer["retot"] = Singleton.playerInfo.consumables.GetConsumableCount("revive").ToString();
			int medkitsUsed = 0;
			int dronesUsed = 0;
			int revivesUsed = 0;
			// TryGetValue sets its out argument to 0 when the key is missing, so unused
			// consumables report "0".
			Singleton.statistics.globalStatistics.numConsumablesUsed.TryGetValue("medkit", out medkitsUsed);
			Singleton.statistics.globalStatistics.numConsumablesUsed.TryGetValue("drone", out dronesUsed);
			Singleton.statistics.globalStatistics.numConsumablesUsed.TryGetValue("revive", out revivesUsed);
			GameAnalytics._buffer["hest"] = medkitsUsed.ToString();
			GameAnalytics._buffer["dron"] = dronesUsed.ToString();
			GameAnalytics._buffer["revu"] = revivesUsed.ToString();
		}
		else
		{
			for (int i = 0; i < GameAnalytics.IGCDataParameters.Length; i++)
			{
				if (GameAnalytics._buffer.ContainsKey(GameAnalytics.IGCDataParameters[i]))
				{
					GameAnalytics._buffer.Remove(GameAnalytics.IGCDataParameters[i]);
				}
			}
		}
	}
	
	private static void BufferProgressionDataParameters(bool write)
	{
		if (write)
		{
			// Reports the next step after the highest tutorial step recorded.
			// LogTutorialStepCompleted updates that id before calling Log, so the step just
			// completed is reported as id + 1.
			GameAnalytics._buffer["step_number"] = (Singleton.playerInfo.statistics.globalStatistics.lastTutorialStepId + 1).ToString();
		}
		else
		{
			for (int i = 0; i < GameAnalytics.ProgressionDataParameters.Length; i++)
			{
				if (GameAnalytics._buffer.ContainsKey(GameAnalytics.ProgressionDataParameters[i]))
				{
					GameAnalytics._buffer.Remove(GameAnalytics.ProgressionDataParameters[i]);
				}
			}
		}
	}
	
	private static void BufferPushDataParameters(bool write)
	{
		if (write)
		{
			GameAnalytics._buffer["campaign_id"] = GameAnalytics._pushCampaignId;
			GameAnalytics._buffer["text"] = GameAnalytics._pushText;
			GameAnalytics._buffer["deviceTokenId"] = GameAnalytics._deviceTokenId;
		}
		else
		{
			for (int i = 0; i < GameAnalytics.PushDataParameters.Length; i++)
			{
				// On removal, campaign_id is kept while ad_type is in the buffer. That only
				// happens when the ad group ran and wrote it earlier in the same Log call, so the
				// ad's campaign id survives.
				if (GameAnalytics._buffer.ContainsKey(GameAnalytics.PushDataParameters[i]) && !(GameAnalytics.PushDataParameters[i] == "campaign_id" && GameAnalytics._buffer.ContainsKey("ad_type")))
				{
					GameAnalytics._buffer.Remove(GameAnalytics.PushDataParameters[i]);
				}
			}
		}
	}
	
	/// <summary>
	/// Deletes every key whose value is the empty string, so absent data is left out of the JSON
	/// instead of being sent as "". Values must be non-null, because Length is read on each.
	/// </summary>
	private static void CompactBuffer()
	{
		GameAnalytics._compactKeys.Clear();
		foreach (KeyValuePair<string, string> item in GameAnalytics._buffer)
		{
			if (item.Value.Length == 0)
			{
				GameAnalytics._compactKeys.Add(item.Key);
			}
		}
		// Deletion happens in a second pass, after enumeration of _buffer has finished.
		foreach (string compactKey in GameAnalytics._compactKeys)
		{
			GameAnalytics._buffer.Remove(compactKey);
		}
	}
	
	/// <summary>
	/// Joins the current buffer into one line such as key1="a"; key2="b" and writes it to the Unity
	/// console.
	/// </summary>
	private static void BufferToDebugOutput()
	{
		string text = string.Empty;
		foreach (KeyValuePair<string, string> item in GameAnalytics._buffer)
		{
			text += ((text.Length <= 0) ? string.Empty : "; ");
			text += item.Key + "=\"" + item.Value + "\"";
		}
		UnityEngine.Debug.Log(text);
	}
	
	// --------------------------------
	private static void Log(string name, string st1, string st2, string st3, int level, int val)
	{
		// Central send path for every public Log* method. Returns without sending anything when
		// the game singleton is absent.
		if (!Singleton.Exists())
		{
			return;
		}
		// The caller's level is kept only for tutorial steps and level-ups. Every other event,
		// mission events included, has it replaced by the analytics level capped at 255.
		if (st2 != "TUTORIAL_STEP_COMPLETED" && st2 != "LEVEL_UP")
		{
			level = UnityEngine.Mathf.Min(GameAnalytics.GetAnalyticsLevel(), 255);
		}
		// Each flag selects one parameter group by event tag. An event tag can select several
		// groups; economy events, for example, select weapon, upgrade, economy and consumable
		// data. A tag that matches none sends only the standard data.
		bool writeWeaponData = st2 == "HC_SOURCE" || st2 == "HC_SINK" || st2 == "SC_SOURCE" || st2 == "SC_SINK" || st2 == "RP_SOURCE" || st2 == "RP_SINK" || st2 == "MISSION_STARTED" || st2 == "MISSION_FAILED" || st2 == "MISSION_COMPLETED" || st2 == "LEVEL_UP" || st2 == "MISSION_PROGRESSION";
		bool writeUpgrades = st2 == "HC_SOURCE" || st2 == "HC_SINK" || st2 == "SC_SOURCE" || st2 == "SC_SINK" || st2 == "RP_SOURCE" || st2 == "RP_SINK" || st2 == "MBOX_CONTENT";
		bool writeMysteryBox = st2 == "MBOX_CONTENT";
		bool writeIAP = st2 == "IAP_ADD_CURRENCY_CLICKED" || st2 == "IAP_PURCHASE_CLICKED" || st2 == "IAP_CANCEL_CLICKED" || st2 == "IAP_FAIL" || st2 == "IAP_SUCCESS";
		bool writeEconomy = st2 == "HC_SOURCE" || st2 == "HC_SINK" || st2 == "SC_SOURCE" || st2 == "SC_SINK" || st2 == "RP_SOURCE" || st2 == "RP_SINK";
		bool writeAd = st2 == "AD_DISPLAY" || st2 == "AD_CLICKED" || st2 == "AD_CONVERSION";
		bool writeIGC = st2 == "HC_SOURCE" || st2 == "HC_SINK" || st2 == "SC_SOURCE" || st2 == "SC_SINK" || st2 == "RP_SOURCE" || st2 == "RP_SINK" || st2 == "MISSION_STARTED" || st2 == "MISSION_FAILED" || st2 == "MISSION_COMPLETED";
		bool writeProgression = st2 == "TUTORIAL_STEP_COMPLETED" || st2 == "TUTORIAL_COMPLETED" || st2 == "LEVEL_UP";
		bool writePush = st2 == "PUSH_DISPLAY" || st2 == "PUSH_TOKEN";
		
		// The order of these calls matters: ad runs before push so push removal can see ad_type.
		// Compaction must follow all writes so that groups holding empty fields lose those keys.
		BufferStandartDataParameters(GetAnalyticsLevel());
		BufferCustomWeaponDataParameters(writeWeaponData);
		BufferCustomUpgradesParameters(writeUpgrades);
		BufferMysteryBoxDataParameters(writeMysteryBox);
		BufferIAPDataParameters(writeIAP);
		BufferEconomyDataParameters(writeEconomy);
		BufferAdDataParameters(writeAd);
		BufferIGCDataParameters(writeIGC);
		BufferProgressionDataParameters(writeProgression);
		BufferPushDataParameters(writePush);
		CompactBuffer();
		// Builds an alternating name/value argument array: st1, st2, st3, l, v, and data holding
		// the buffer JSON. With no buffer entries, data is null.
		List<string> list = new List<string>();
		list.Add("st1");
		list.Add(st1);
		list.Add("st2");
		list.Add(st2);
		list.Add("st3");
		list.Add(st3);
		list.Add("l");
		list.Add(level.ToString());
		list.Add("v");
		list.Add(val.ToString());
		list.Add("data");
		list.Add(GameAnalytics.DictionaryToJson(GameAnalytics._buffer));
		
		// The same argument array goes to both parameter loggers. The third logger receives only
		// the event name.
		Kontagent.LogEvent(name, list.ToArray());
		Flurry.LogEvent(name, list.ToArray());
		Nanigans.LogEvent(name, string.Empty);
	}

	/// <summary>
	/// Hand-built JSON; quotes and backslashes in values are escaped. An
	/// empty or null dictionary returns null rather than "{}".
	/// </summary>
	public static string DictionaryToJson(Dictionary<string, string> dict)
	{
		// A null dictionary gives null. Values must be non-null, because Replace is called on each
		// one.
		if (dict == null)
		{
			return null;
		}

		String retVal = "{";
		// Adds a comma before every pair except the first, which is detected by the text still
		// being only "{". Example: {"a":"1","b":"x\"y"}.
		foreach(KeyValuePair<string, string> pair in dict)
		{
			if (retVal != "{")
			{
				retVal += ",";
			}
			retVal += "\"";
			retVal += pair.Key;
			retVal += "\":\"";
			retVal += pair.Value.Replace("\\", "\\\\").Replace("\"", "\\\"");
			retVal += "\"";
		}
		retVal += "}";
		
		// No pairs leave "{}", which is turned into null.
		if (retVal == "{}")
		{
			retVal = null;
		}
		return retVal;
	}

	public static void LogAppStart(bool isJailbroken)
	{
		GameAnalytics.Log("APP_START", "APP", "APP_START", string.Empty, 0, 0);
	}
	
	public static void LogSessionStart()
	{
		GameAnalytics.Log("SESSION_START", "APP", "SESSION_START", string.Empty, 0, 0);
	}
	
	public static void LogSessionStop()
	{
		GameAnalytics.Log("SESSION_STOP", "APP", "SESSION_STOP", string.Empty, 0, 0);
	}
	
	/// <summary>
	/// Resets every IAP field except the origin, which comes from the caller. The event name is the
	/// type name of the first active home screen under the UI root, or "Unknown" if none is active.
	/// </summary>
	public static void LogAddCurrencyClicked(string iapOrigin)
	{
		GameAnalytics._iapTransactionId = string.Empty;
		GameAnalytics._iapOrigin = iapOrigin;
		GameAnalytics._iapFailCode = string.Empty;
		GameAnalytics._iapPack = string.Empty;
		GameAnalytics._iapType = string.Empty;
		string text = "Unknown";
		if (Singleton.Exists())
		{
			// Only the first active BaseHomeScreen found is used; any further active screens are
			// ignored.
			foreach (BaseHomeScreen item in Util.FindChildrenWithComponent<BaseHomeScreen>(Singleton.nui.gameObject))
			{
				if (item.gameObject.activeSelf)
				{
					text = item.GetType().Name;
					break;
				}
			}
		}
		GameAnalytics.Log(GameAnalytics.Kontagenize(text), "IAP", "IAP_ADD_CURRENCY_CLICKED", string.Empty, 0, 0);
	}
	
	/// <summary>
	/// The product id becomes the event name after prefix stripping and sanitising. The price is
	/// sent as the event value. Transaction id and fail code are cleared so they do not carry over
	/// from an earlier purchase.
	/// </summary>
	public static void LogIAPPurchaseClicked(string productId, int price, string iapPack, string iapType)
	{
		GameAnalytics._iapTransactionId = string.Empty;
		GameAnalytics._iapFailCode = string.Empty;
		GameAnalytics._iapPack = iapPack;
		GameAnalytics._iapType = iapType;
		GameAnalytics.Log(GameAnalytics.KontagenizeIAP(productId), "IAP", "IAP_PURCHASE_CLICKED", string.Empty, 0, price);
	}
	
	public static void LogIAPCancelClicked(string productId, int price, string iapPack, string iapType)
	{
		GameAnalytics._iapTransactionId = string.Empty;
		GameAnalytics._iapFailCode = string.Empty;
		GameAnalytics._iapPack = iapPack;
		GameAnalytics._iapType = iapType;
		GameAnalytics.Log(GameAnalytics.KontagenizeIAP(productId), "IAP", "IAP_CANCEL_CLICKED", string.Empty, 0, price);
	}
	
	/// <summary>
	/// Records the fail code and clears any transaction id.
	/// </summary>
	public static void LogIAPPurchaseFailed(string productId, int price, string iapFailCode, string iapPack, string iapType)
	{
		GameAnalytics._iapTransactionId = string.Empty;
		GameAnalytics._iapFailCode = iapFailCode;
		GameAnalytics._iapPack = iapPack;
		GameAnalytics._iapType = iapType;
		GameAnalytics.Log(GameAnalytics.KontagenizeIAP(productId), "IAP", "IAP_FAIL", string.Empty, 0, price);
	}
	
	/// <summary>
	/// Records the transaction id and clears any fail code.
	/// </summary>
	public static void LogIAPPurchaseSucceed(string productId, int price, string iapTransactionId, string iapPack, string iapType)
	{
		GameAnalytics._iapTransactionId = iapTransactionId;
		GameAnalytics._iapFailCode = string.Empty;
		GameAnalytics._iapPack = iapPack;
		GameAnalytics._iapType = iapType;
		GameAnalytics.Log(GameAnalytics.KontagenizeIAP(productId), "IAP", "IAP_SUCCESS", string.Empty, 0, price);
	}

	/// <summary>
	/// A player with at least one IAP purchase is Payers and one with none is NonPayers. Unknown is
	/// returned when the singleton or player info is missing.
	/// </summary>
	public static GameAnalytics.PaymentGroup paymentGroup
	{
		get
		{
			if (Singleton.Exists() && Singleton.playerInfo != null)
			{
				return (Singleton.playerInfo.statistics.globalStatistics.iapsPurchased <= 0) ? GameAnalytics.PaymentGroup.NonPayers : GameAnalytics.PaymentGroup.Payers;
			}
			return GameAnalytics.PaymentGroup.Unknown;
		}
	}

	/// <summary>
	/// Only stores values and sends nothing. The next economy event carries them and then clears
	/// them.
	/// </summary>
	public static void LogBreakthroughNodeOutcome(string nodeId, bool outcome)
	{
		GameAnalytics._ecoNodeOutcome = ((!outcome) ? "0" : "1");
		GameAnalytics._ecoNodeCounter = nodeId;
	}
	
	/// <summary>
	/// Source events fill name and type and leave item fields empty. The event name is
	/// "&lt;type&gt;_&lt;name&gt;" sanitised, e.g. "Game mission 3" gives "Game_mission_3".
	/// </summary>
	public static void LogHCReceived(int amount, string sourceType, string sourceName)
	{
		GameAnalytics._ecoSourceName = sourceName;
		GameAnalytics._ecoSourceType = sourceType.ToString();
		GameAnalytics._ecoItemName = string.Empty;
		GameAnalytics._ecoItemCategory = string.Empty;
		GameAnalytics._ecoCurrency = "hard";
		GameAnalytics._ecoAmount = amount.ToString();
		GameAnalytics.Log(GameAnalytics.Kontagenize(string.Format("{0}_{1}", sourceType, sourceName)), "ECO", "HC_SOURCE", string.Empty, 0, amount);
		// Runs after Log, so the node outcome is attached to this one event only.
		GameAnalytics._ecoNodeOutcome = string.Empty;
		GameAnalytics._ecoNodeCounter = string.Empty;
	}
	
	public static void LogHCSpent(int amount, string itemName, string itemCategory)
	{
		GameAnalytics._ecoSourceName = string.Empty;
		GameAnalytics._ecoSourceType = string.Empty;
		GameAnalytics._ecoItemName = itemName;
		GameAnalytics._ecoItemCategory = itemCategory;
		GameAnalytics._ecoCurrency = "hard";
		GameAnalytics._ecoAmount = amount.ToString();
		// Sink events send the sanitised payment group name as st3, e.g. "NonPayers".
		GameAnalytics.Log(GameAnalytics.Kontagenize(string.Format("{0}_{1}", itemCategory, itemName)), "ECO", "HC_SINK", GameAnalytics.Kontagenize(GameAnalytics.paymentGroup.ToString()), 0, amount);
		GameAnalytics._ecoNodeOutcome = string.Empty;
		GameAnalytics._ecoNodeCounter = string.Empty;
	}
	
	public static void LogSCReceived(int amount, string sourceType, string sourceName)
	{
		GameAnalytics._ecoSourceName = sourceName;
		GameAnalytics._ecoSourceType = sourceType.ToString();
		GameAnalytics._ecoItemName = string.Empty;
		GameAnalytics._ecoItemCategory = string.Empty;
		GameAnalytics._ecoCurrency = "soft";
		GameAnalytics._ecoAmount = amount.ToString();
		// This source event passes "SC_SOURCE" as st3, whereas the hard-currency and RP source
		// events pass an empty st3.
		GameAnalytics.Log(GameAnalytics.Kontagenize(string.Format("{0}_{1}", sourceType, sourceName)), "ECO", "SC_SOURCE", "SC_SOURCE", 0, amount);
		GameAnalytics._ecoNodeOutcome = string.Empty;
		GameAnalytics._ecoNodeCounter = string.Empty;
	}
	
	public static void LogSCSpent(int amount, string itemName, string itemCategory)
	{
		GameAnalytics._ecoSourceName = string.Empty;
		GameAnalytics._ecoSourceType = string.Empty;
		GameAnalytics._ecoItemName = itemName;
		GameAnalytics._ecoItemCategory = itemCategory;
		GameAnalytics._ecoCurrency = "soft";
		GameAnalytics._ecoAmount = amount.ToString();
		GameAnalytics.Log(GameAnalytics.Kontagenize(string.Format("{0}_{1}", itemCategory, itemName)), "ECO", "SC_SINK", GameAnalytics.Kontagenize(GameAnalytics.paymentGroup.ToString()), 0, amount);
		GameAnalytics._ecoNodeOutcome = string.Empty;
		GameAnalytics._ecoNodeCounter = string.Empty;
	}
	
	public static void LogRPReceived(int amount, string sourceType, string sourceName)
	{
		GameAnalytics._ecoSourceName = sourceName;
		GameAnalytics._ecoSourceType = sourceType.ToString();
		GameAnalytics._ecoItemName = string.Empty;
		GameAnalytics._ecoItemCategory = string.Empty;
		GameAnalytics._ecoCurrency = "rp";
		GameAnalytics._ecoAmount = amount.ToString();
		GameAnalytics.Log(GameAnalytics.Kontagenize(string.Format("{0}_{1}", sourceType, sourceName)), "ECO", "RP_SOURCE", string.Empty, 0, amount);
		GameAnalytics._ecoNodeOutcome = string.Empty;
		GameAnalytics._ecoNodeCounter = string.Empty;
	}
	
	public static void LogRPSpent(int amount, string itemName, string itemCategory)
	{
		GameAnalytics._ecoSourceName = string.Empty;
		GameAnalytics._ecoSourceType = string.Empty;
		GameAnalytics._ecoItemName = itemName;
		GameAnalytics._ecoItemCategory = itemCategory;
		GameAnalytics._ecoCurrency = "rp";
		GameAnalytics._ecoAmount = amount.ToString();
		GameAnalytics.Log(GameAnalytics.Kontagenize(string.Format("{0}_{1}", itemCategory, itemName)), "ECO", "RP_SINK", GameAnalytics.Kontagenize(GameAnalytics.paymentGroup.ToString()), 0, amount);
		GameAnalytics._ecoNodeOutcome = string.Empty;
		GameAnalytics._ecoNodeCounter = string.Empty;
	}
	
	/// <summary>
	/// Stores the box fields, which are written to the buffer only for MBOX_CONTENT events and
	/// removed for all others.
	/// </summary>
	public static void LogMysteryBoxContent(string itemName, string itemType, string itemContent)
	{
		GameAnalytics._mysteryBoxName = itemName;
		GameAnalytics._mysteryBoxType = itemType;
		GameAnalytics._mysteryBoxContent = itemContent;
		GameAnalytics.Log(GameAnalytics.Kontagenize(itemName), "CUSTOM", "MBOX_CONTENT", string.Empty, 0, 0);
	}
	
	public static void LogMissionStarted(MissionData mission)
	{
		// The mission's analyticsN passed here is replaced inside Log by the analytics level
		// derived from global statistics.
		GameAnalytics.Log("MISSION_STARTED", "PROG", "MISSION_STARTED", string.Empty, mission.analyticsN, 0);
	}
	
	/// <summary>
	/// Success logs MISSION_COMPLETED, and the three failure reasons log MISSION_FAILED named after
	/// the reason. Any other exit reason sends nothing.
	/// </summary>
	public static void LogMissionExit(MissionData mission, Mission.ExitReason reason)
	{
		switch (reason)
		{
		case Mission.ExitReason.Success:
			GameAnalytics.Log("MISSION_COMPLETED", "PROG", "MISSION_COMPLETED", string.Empty, mission.analyticsN, 0);
			break;
		case Mission.ExitReason.FailurePlayerKilled:
		case Mission.ExitReason.FailureFriendKilled:
		case Mission.ExitReason.FailureOutOfTime:
			GameAnalytics.Log(GameAnalytics.Kontagenize(reason.ToString()), "PROG", "MISSION_FAILED", string.Empty, mission.analyticsN, 0);
			break;
		}
	}
	
	public static void LogPlayerLevelUp(int level)
	{
		// LEVEL_UP is one of the two tags whose level argument is kept, so the new player level is
		// sent as l.
		GameAnalytics.Log("LEVEL_UP", "PROG", "LEVEL_UP", "PLAYER", level, 0);
	}
	
	public static void LogPostMessageToWall()
	{
		GameAnalytics.Log("WALL_MESSAGE", "SOCIAL", "WALL_MESSAGE", string.Empty, 0, 0);
	}
	
	/// <summary>
	/// Display and click events set type and campaign id and clear the conversion award. The
	/// partner string is used as the event name without sanitising.
	/// </summary>
	public static void LogAdDisplay(string adPartner, string adType, string adCampaignId)
	{
		GameAnalytics._adType = adType;
		GameAnalytics._adCampaignId = adCampaignId;
		GameAnalytics._adConversionAward = string.Empty;
		GameAnalytics.Log(adPartner, "AD", "AD_DISPLAY", string.Empty, 0, 0);
	}
	
	public static void LogAdClicked(string adPartner, string adType, string adCampaignId)
	{
		GameAnalytics._adType = adType;
		GameAnalytics._adCampaignId = adCampaignId;
		GameAnalytics._adConversionAward = string.Empty;
		GameAnalytics.Log(adPartner, "AD", "AD_CLICKED", string.Empty, 0, 0);
	}
	
	/// <summary>
	/// Clears type and campaign id. Only the award (plus freq_cap, whenever its value is non-empty)
	/// remains after compaction.
	/// </summary>
	public static void LogAdConversion(string adPartner, string adConversionAward)
	{
		GameAnalytics._adType = string.Empty;
		GameAnalytics._adCampaignId = string.Empty;
		GameAnalytics._adConversionAward = adConversionAward;
		GameAnalytics.Log(adPartner, "AD", "AD_CONVERSION", string.Empty, 0, 0);
	}

	/// <summary>
	/// Logs a step only when its numeric id is higher than the highest step already recorded.
	/// Repeated or earlier steps are ignored.
	/// </summary>
	public static void LogTutorialStepCompleted(Tutorial.Step tutorialStep)
	{
		if (!Singleton.Exists())
		{
			return;
		}
		int stepId = (int)tutorialStep;
		if (Singleton.playerInfo.statistics.globalStatistics.lastTutorialStepId < stepId)
		{
			// The id is saved before Log so that step_number in the buffer matches this step.
			Singleton.playerInfo.statistics.globalStatistics.lastTutorialStepId = stepId;
			// Step id 4 gives event name "5_<step name>" and l = 5, which Log keeps because of the
			// tag.
			GameAnalytics.Log(GameAnalytics.Kontagenize((stepId + 1) + "_" + tutorialStep), "PROG", "TUTORIAL_STEP_COMPLETED", string.Empty, stepId + 1, 0);
			// The final step also sends TUTORIAL_COMPLETED through Log. It then reports
			// tutorial_completed directly to the tracking, ad and logging services, without the
			// buffer.
			if (tutorialStep == Tutorial.Step.Completed)
			{
				string text = "tutorial_completed";
				GameAnalytics.Log("TUTORIAL_COMPLETED", "PROG", "TUTORIAL_COMPLETED", string.Empty, 0, 0);
				MobileAppTracking.TrackAction(text);
				Kontagent.LogEvent(text);
				Nanigans.LogEvent(text, string.Empty);
				AAds.Tapjoy.ActionComplete("TAPJOY_ACTION_ID_PLACEHOLDER");
			}
		}
	}

	/// <summary>
	/// DLC events use st2 "DLC" and put the stage in st3. No group is selected, so only standard
	/// data is attached.
	/// </summary>
	public static void LogDLCStarted(string packName)
	{
		GameAnalytics.Log(packName, "APP", "DLC", "DLC_STARTED", 0, 0);
	}

	public static void LogDLCFailed(string packName)
	{
		GameAnalytics.Log(packName, "APP", "DLC", "DLC_FAILED", 0, 0);
	}
	
	public static void LogDLCCompleted(string packName)
	{
		GameAnalytics.Log(packName, "APP", "DLC", "DLC_COMPLETE", 0, 0);
	}
	
	/// <summary>
	/// Sets the campaign id and text but leaves the device token as it was, so this event also
	/// carries the last known token.
	/// </summary>
	public static void LogPushDisplay(string campaignId, string text)
	{
		GameAnalytics._pushCampaignId = campaignId;
		GameAnalytics._pushText = text;
		GameAnalytics.Log("PUSH_DISPLAY", "PUSH", "PUSH_DISPLAY", string.Empty, 0, 0);
	}
	
	/// <summary>
	/// Stores the token and sends PUSH_TOKEN. Campaign id and text from any earlier display stay in
	/// the fields and are sent too.
	/// </summary>
	public static void LogPushToken(string device)
	{
		GameAnalytics._deviceTokenId = device;
		GameAnalytics.Log("PUSH_TOKEN", "PUSH", "PUSH_TOKEN", string.Empty, 0, 0);
	}
}
