/*
 * Holds the player's persistent stats and exposes them through the nested Controller: currencies,
 * experience, energy, tutorial progress and play time. Controller setters clamp incoming values,
 * raise the matching change event with the old and new value, and set flush. Setting xp recomputes
 * the cached level and, on a level-up, flags levelUpState and refills energy; ResolveLevelUp later
 * grants that level's rewards. Update accumulates play time, reports play-time milestones, and
 * adds energy for the wall-clock minutes since the last energy write.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;
using Zenmetor.RuntimeDataProtection;

public class StatsSave : BaseSave<StatsSave, StatsSave.Controller>
{
	/// <summary>
	/// XmlAttribute fields serialize as attributes of the save element; the others, including the
	/// encrypted values, serialize as child elements.
	/// </summary>
	[XmlAttribute]
	public float energy;

	/// <summary>
	/// Tick count of the UTC time of the last energy write; Update measures regeneration from it.
	/// </summary>
	[XmlAttribute]
	public long lastEnergyUpdateTime;

	public Encrypted<int> hardCurrency = new Encrypted<int>(0);
	public Encrypted<int> softCurrency = new Encrypted<int>(0);
	public Encrypted<int> xp = new Encrypted<int>(0);
	public Encrypted<int> rp = new Encrypted<int>(0);
	public Encrypted<int> levelUpState = new Encrypted<int>(0);
	public Encrypted<int> tutorialSCReward = new Encrypted<int>(0);

	[XmlAttribute]
	public float playingTime;

	/// <summary>
	/// Highest play-time milestone, in seconds, that Update has already reported, so that each
	/// milestone is sent once.
	/// </summary>
	[XmlAttribute]
	public float matEventTime;

	[XmlAttribute]
	public float levelTime;

	public string tutorialState = string.Empty;

	[XmlAttribute]
	public bool rateMeAccepted;

	public Encrypted<float> hpFromBTNodes = new Encrypted<float>(0f);

	public XmlDictionary<string, int> mysteryBoxSpinCount = new XmlDictionary<string, int>();
	public System.Collections.Generic.List<Events.GameFeature> completedSideTutorials = new System.Collections.Generic.List<Events.GameFeature>();
	[XmlAttribute]
	public int tutorialAnalyticsStep = -1;

	[XmlAttribute]
	public bool facebookLoggedInOnce;

	public class Controller : BaseSave<StatsSave, StatsSave.Controller>.BaseController
	{
		/// <summary>
		/// Set when Update skips one energy pass while server time is unknown; the next pass
		/// proceeds regardless and clears it.
		/// </summary>
		private bool _checkedServerTime;

		public Action<int, int> onXPChanged = (a, b) => { };

		#region Hard currency

		/// <summary>
		/// The setter is private, so the balance changes only through SpendMoney and EarnMoney; it
		/// floors at 0, so setting -20 stores 0 and the event reports (prev, 0).
		/// </summary>
		public int hardCurrency {
			get { return (int) _save.hardCurrency; }
			private set {
				int prev = (int) _save.hardCurrency;
				_save.hardCurrency = Mathf.Max(0, value);
				Singleton.events.onHardCurrencyChanged(prev, (int) _save.hardCurrency);
				flush = true;
			}
		}

		public int softCurrency {
			get { return (int) _save.softCurrency; }
			private set {
				int prev = (int) _save.softCurrency;
				_save.softCurrency = Mathf.Max(0, value);
				Singleton.events.onSoftCurrencyChanged(prev, (int) _save.softCurrency);
				flush = true;
			}
		}

		public int tutorialSCReward {
			get { return (int) _save.tutorialSCReward; }
			set {
				_save.tutorialSCReward = value;
				flush = true;
			}
		}

		public bool IsSideTutorialCompleted(Events.GameFeature featureName) {
			return _save.completedSideTutorials.FindIndex(x => x == featureName) != -1;
		}

		public void CompleteSideTutorial(Events.GameFeature featureName) {
			if (!IsSideTutorialCompleted(featureName)) {
				_save.completedSideTutorials.Add(featureName);
				flush = true;
			}
		}

		public void CompleteAllSideTutorials() {
			Array values = Enum.GetValues(typeof(Events.GameFeature));

			foreach (Events.GameFeature feature in values) {
				if (!IsSideTutorialCompleted(feature)) {
					CompleteSideTutorial(feature);
				}
			}
		}

		#region Money Helpers

		/// <summary>
		/// Returns the balance minus the cost; for example, 50 soft with a cost of 30 gives 20. An
		/// unknown currency string yields -1, so IsEnoughMoney reports false.
		/// </summary>
		public int MoneyDelta(string currency, int money) {
			if (currency == "hard") return hardCurrency - money;
			if (currency == "soft") return softCurrency - money;
			if (currency == "rp") return rp - money;
			return -1;
		}

		public bool IsEnoughMoney(string currency, int money) {
			return MoneyDelta(currency, money) >= 0;
		}

		/// <summary>
		/// Deducts only when the balance covers the cost and returns whether it did; rp goes
		/// through SpendRP, and any other currency fails. Analytics are logged only for positive
		/// amounts.
		/// </summary>
		public bool SpendMoney(string currency, int money, string itemName, string itemCategory, string type = "DEBIT_IN_APP_PURCHASE") {
			if (currency == "hard") {
				if (hardCurrency - money >= 0) {
					hardCurrency -= money;
					if (money > 0) {
						GameAnalytics.LogHCSpent(money, itemName, itemCategory);
					}

					return true;
				} else {
					return false;
				}
			} else if (currency == "soft") {
				if (softCurrency - money >= 0) {
					softCurrency -= money;
					if (money > 0) {
						GameAnalytics.LogSCSpent(money, itemName, itemCategory);

					}
					return true;
				} else {
					return false;
				}
			} else if (currency == "rp") {
				return SpendRP(money, itemName, itemCategory);
			} else {
				return false;
			}
		}

		/// <summary>
		/// Credits through the clamping setters; analytics are logged only for positive amounts
		/// with non-empty source strings, and an unrecognized currency is ignored.
		/// </summary>
		public void EarnMoney(string currency, int money, string sourceType, string sourceName, string type = "CREDIT_GC_PURCHASE") {
			if (currency == "hard") {
				hardCurrency += money;
				if (money > 0 && sourceType.Length > 0 && sourceName.Length > 0) {
					GameAnalytics.LogHCReceived(money, sourceType, sourceName);
				}
			} else if (currency == "soft") {
				softCurrency += money;
				if (money > 0 && sourceType.Length > 0 && sourceName.Length > 0) {
					GameAnalytics.LogSCReceived(money, sourceType, sourceName);
				}
			} else if (currency == "rp") {
				EarnRP(money, sourceType, sourceName);
			} else {
			}
		}

		public int GetMysteryBoxSpinCount(string mysteryBoxId) {
			int res = 0;
			_save.mysteryBoxSpinCount.TryGetValue(mysteryBoxId, out res);
			return res;
		}

		/// <summary>
		/// Inserts or overwrites the count; no bound is applied, so SubMysteryBoxSpinCount can
		/// drive it below zero.
		/// </summary>
		public void SetMysteryBoxSpinCount(string mysteryBoxId, int count) {
			if (_save.mysteryBoxSpinCount.ContainsKey(mysteryBoxId)) _save.mysteryBoxSpinCount[mysteryBoxId] = count;
			else _save.mysteryBoxSpinCount.Add(mysteryBoxId, count);
			flush = true;

		}

		public void AddMysteryBoxSpinCount(string mysteryBoxId, int count) {
			SetMysteryBoxSpinCount(mysteryBoxId, GetMysteryBoxSpinCount(mysteryBoxId) + count);
		}

		public void SubMysteryBoxSpinCount(string mysteryBoxId, int count) {
			AddMysteryBoxSpinCount(mysteryBoxId, -count);
		}

		#endregion


		#region RP

		public int rp {
			get { return (int) _save.rp; }
			private set {
				int prev = (int) _save.rp;
				_save.rp = Mathf.Max(0, value);
				Singleton.events.onRpChanged(prev, (int) _save.rp);
				flush = true;
			}
		}

		public bool IsEnoughRP(int val) {
			return rp >= val;
		}

		public bool SpendRP(int val, string itemName, string itemCategory) {
			if (IsEnoughRP(val)) {
				rp -= val;
				if (val > 0) {
					GameAnalytics.LogRPSpent(val, itemName, itemCategory);
				}

				return true;
			}

			return false;
		}

		public void EarnRP(int val, string sourceType, string sourceName) {
			rp += val;
			if (val > 0 && sourceType.Length > 0 && sourceName.Length > 0) {
				GameAnalytics.LogRPReceived(val, sourceType, sourceName);
			}
		}

		#endregion
		
		/// <summary>
		/// Clamps to 0..maxXP, then recomputes the cached level. prevlevel is read before the
		/// write, so it reflects the old xp. A higher new level sets levelUpState to 2, restarts
		/// levelTime and refills energy. Clearing the progress cache makes levelProgress recompute.
		/// </summary>
		public int xp {
			get { return (int) _save.xp; }
			set {
				int prevxp = (int) _save.xp;
				int prevlevel = level;
				_save.xp = Mathf.Clamp(value, 0, Singleton.data.maxXP);
				currLevel = GetLevel((int) _save.xp);
				if (prevlevel < currLevel) {
					_save.levelUpState = 2;
					_save.levelTime = 0;
					// energy is earned with levels
					FulfillEnergy();
				}

				flush = true;
				_cachedLevelProgress = -1f;
				onXPChanged(prevxp, (int) _save.xp);
			}
		}

		private int currLevel = -1;

		public int level {
			get {
				return (currLevel != -1) ? currLevel : currLevel = GetLevel(xp);
			}
		}

		public int nextLevelXP {
			get { return GetLevelXP(level + 1); }
		}

		public int prevLevelXP {
			get { return GetLevelXP(level - 1); }
		}

		public int currLevelXP {
			get { return GetLevelXP(level); }
		}

		/// <summary>
		/// Cumulative xp at which a level starts, summing nextLevelXP of level data 1 through
		/// level-1; for example, level 3 gives data(1)+data(2), and levels 0 and 1 give 0. Above
		/// maxLevel it returns int.MaxValue.
		/// </summary>
		public int GetLevelXP(int level) {
			if (level > Singleton.data.maxLevel) return int.MaxValue;
			int levelXP = 0;
			level--;
			while (level > 0) {
				levelXP += Singleton.data.GetLevelData(level).nextLevelXP;
				level--;
			}

			return levelXP;
		}

		/// <summary>
		/// Adds each level's nextLevelXP to a running threshold, starting from level 0, and returns
		/// the level before the first threshold xp falls short of. Example: with data(0)=100,
		/// data(1)=200 and xp 150, the thresholds 0 and 100 pass and 300 fails at level 2, so the
		/// result is 1.
		/// </summary>
		public int GetLevel(int xp) {
			int maxLevel = Singleton.data.maxLevel;
			int nextLevelXP = 0;
			for (int level = 0; level <= maxLevel; level++) {
				var data = Singleton.data.GetLevelData(level);
				if (xp >= nextLevelXP) {
					nextLevelXP += data.nextLevelXP;
				} else {
					return level - 1;
				}
			}

			return maxLevel;
		}

		private float _cachedLevelProgress = -1f;

		/// <summary>
		/// Fraction of the way from the current level's start to the next level's; for example,
		/// start 100, next 300 and xp 150 give 0.25. The value is cached until xp changes.
		/// </summary>
		public float levelProgress {
			get {
				if (_cachedLevelProgress < 0f) {
					_cachedLevelProgress = Mathf.Clamp01((float) (xp - currLevelXP)/(nextLevelXP - currLevelXP));
				}

				return _cachedLevelProgress;
			}
		}

		public int levelUpState {
			get { return (int) _save.levelUpState; }
			set {
				_save.levelUpState = value;
				flush = true;
			}
		}

		/// <summary>
		/// Runs only while a level-up is pending; clearing the flag first means each flag grants
		/// the current level's soft, hard and RP rewards once.
		/// </summary>
		public void ResolveLevelUp() {
			if (levelUpState != 0) {
				levelUpState = 0;
				LevelData data = Singleton.data.GetCurrentLevelData();
				EarnMoney("soft", data.rewardSoft, "LevelUp", "Reward", "CREDIT_IN_GAME_AWARD");
				EarnMoney("hard", data.rewardHard, "LevelUp", "Reward", "CREDIT_IN_GAME_AWARD");
				EarnRP(data.rewardRp, "LevelUp", "Reward");
				//energy is earned with levels
				GameAnalytics.LogPlayerLevelUp(level);
				FulfillEnergy();
			}
		}

		#endregion

		public float hpFromBTNodes {
			get { return (float) _save.hpFromBTNodes; }
			set {
				_save.hpFromBTNodes = value;
				flush = true;
			}
		}

		public bool rateMeAccepted {
			get { return _save.rateMeAccepted; }
			set {
				_save.rateMeAccepted = value;
				flush = true;
			}
		}

		public string tutorialState {
			get { return _save.tutorialState; }
			set {
				_save.tutorialState = value;
				flush = true;
			}
		}

		public int tutorialAnalyticsStep {
			get { return _save.tutorialAnalyticsStep; }
			set {
				_save.tutorialAnalyticsStep = value;
				flush = true;
			}
		}

		public bool facebookLoggedInOnce {
			get { return _save.facebookLoggedInOnce; }
			set {
				_save.facebookLoggedInOnce = value;
				flush = true;
			}
		}

		#region Energy

		/// <summary>
		/// Clamps to 0..maxEnergy and stamps the current UTC time, so every write restarts the
		/// interval that Update regenerates from.
		/// </summary>
		public float energy {
			get { return _save.energy; }
			set {
				var prevEnergy = _save.energy;
				_save.energy = Mathf.Clamp(value, 0, maxEnergy);
				_save.lastEnergyUpdateTime = Util.UtcNow.Ticks;
				Singleton.events.onEnergyChanged(prevEnergy, _save.energy);
			}
		}

		public float maxEnergy {
			get { return Singleton.data.common.maxEnergy; }
		}

		public float energyIncreasePerMin {
			get { return Singleton.data.common.energyIncreasePerMin; }
		}

		public void FulfillEnergy() {
			energy = maxEnergy;
		}

		public float MinutesLeftTillMaxEnergy() {
			return MinutesLeftTillEnergy(maxEnergy);
		}

		/// <summary>
		/// Minutes needed to reach the given energy at the configured rate; for example, target
		/// 100, current 70 and 0.5 per minute give 60. At or above the target it returns 0.
		/// </summary>
		public float MinutesLeftTillEnergy(float energy) {
			return Mathf.Max(0f, (energy - _save.energy)*(1f/energyIncreasePerMin));
		}

		#endregion

		#region Playing Time

		public float playingTime {
			get { return _save.playingTime; }
		}

		#endregion

		public bool IsDonator() {
			return false;
		}

		public void Update() {
			// levelTime is reset by the xp setter on a level-up.
			_save.playingTime += TimeControl.realTimeDelta;
			_save.levelTime += TimeControl.realTimeDelta;
			// The milestones are 900, 1800 and 3600 seconds. The else-if chain sends at most one
			// per pass, so a save already past 3600 with matEventTime 0 reports 15, then 30, then
			// 60 minutes on successive passes.
			if (Util.DoRarely(this, "MAT_EVENT", 1f)) {
				if ((_save.playingTime > 900f) && (_save.matEventTime < 900f)) {
					string matEvent = "event_15";
					_save.matEventTime = 900f;
					AStats.MobileAppTracking.TrackAction(matEvent);
					AStats.Kontagent.LogEvent(matEvent);
					AStats.Nanigans.LogEvent(matEvent, string.Empty);
					flush = true;
				} else if ((_save.playingTime > 1800f) && (_save.matEventTime < 1800f)) {
					string matEvent = "event_30";
					_save.matEventTime = 1800f;
					AStats.MobileAppTracking.TrackAction(matEvent);
					AStats.Kontagent.LogEvent(matEvent);
					AStats.Nanigans.LogEvent(matEvent, string.Empty);
					flush = true;
				} else if ((_save.playingTime > 3600f) && (_save.matEventTime < 3600f)) {
					string matEvent = "event_60";
					_save.matEventTime = 3600f;
					AStats.MobileAppTracking.TrackAction(matEvent);
					AStats.Kontagent.LogEvent(matEvent);
					AStats.Nanigans.LogEvent(matEvent, string.Empty);
					flush = true;
				}
			}

			if (Util.DoRarely(this, "ENERGY_UPDATE", 1f)) {
				var utcNow = Util.UtcNow;
				var utcNowTicks = utcNow.Ticks;
				// Minutes since the last energy write; a negative span, as when the clock has
				// moved back, counts as 0.
				double deltaMinutes = TimeSpan.FromTicks(utcNowTicks - _save.lastEnergyUpdateTime).TotalMinutes;
				if (deltaMinutes < 0d) deltaMinutes = 0d;
				// After more than a minute, one pass is skipped if server time is still MinValue;
				// the next pass credits the gap even if it still is, because the flag is set by
				// then.
				if (deltaMinutes > 1d) {
					// server is not aware of UTC time, we must quit until then
					if (ServerTime.GetCurrentUTCTime() == DateTime.MinValue && !_checkedServerTime) {
						_checkedServerTime = true;
						return;
					}

					_checkedServerTime = false;
				} else {
					_checkedServerTime = false;
				}

				// In a game scene the rate is 0, but the assignment still stamps the update time,
				// so minutes spent there are never credited later.
				bool isGameScene = Singleton.game.isGameScene;
				energy += (float) (deltaMinutes*(isGameScene ? 0f : energyIncreasePerMin));
			}
		}
	}

}
