using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The player's mission progress: completed missions, the mastery conditions met in each, the
/// time of the last daily mission and the daily boost. Missions of a class are taken in the data's
/// order (Data.MissionsOfClass).
/// </summary>
public class MissionsSave : BaseSave<MissionsSave, MissionsSave.Controller>
{
	public List<string> completed = new List<string>();

	// Mission id -> names of the mastery conditions it has met.
	public XmlDictionary<string, List<string>> mastery = new XmlDictionary<string, List<string>>();

	// UTC ticks of the last daily mission's completion; 0 when none was played.
	public long lastDailyTime;

	public int boostedRp;
	public int boostedPlace;

	public class Controller : BaseSave<MissionsSave, MissionsSave.Controller>.BaseController
	{
		// The lowest tier that still has a story mission to do; the highest tier once the story is
		// done. It advances when every story mission of the tier is completed.
		public int storyTier
		{
			get
			{
				Data data = Singleton.data;
				var open = data.MissionsOfClass("story").Where(m => !IsMissionCompleted(m.id)).ToList();
				int tier = open.Any() ? open.Min(m => m.tier) : data.tierMax;
				return Mathf.Clamp(tier, data.tierMin, data.tierMax);
			}
		}

		// Extra RP for the next daily mission won; MissionReward pays and clears it.
		public int boostedRp
		{
			get { return _save.boostedRp; }
			set { _save.boostedRp = value; flush = true; }
		}

		public int boostedPlace
		{
			get { return _save.boostedPlace; }
			set { _save.boostedPlace = value; flush = true; }
		}

		public bool IsMissionCompleted(string id)
		{
			return _save.completed.Contains(id);
		}

		// The first mission of the class not yet completed, or null when all are.
		MissionData NextOf(string @class)
		{
			return Singleton.data.MissionsOfClass(@class).FirstOrDefault(m => !IsMissionCompleted(m.id));
		}

		bool IsNextOf(string @class, MissionData mission)
		{
			MissionData next = NextOf(@class);
			return next != null && next.id == mission.id;
		}

		// Story missions are played in order, and replayed once completed. The other classes open
		// after the first story mission (the tutorial's), up to the story tier; daily missions come
		// one at a time, one a day, and are not replayed. Special missions are always open.
		public bool IsPlayable(MissionData mission)
		{
			if (mission.IsStory()) return IsMissionCompleted(mission.id) || IsNextOf("story", mission);
			if (mission.IsSpecial()) return true;

			MissionData first = Singleton.data.MissionsOfClass("story").FirstOrDefault();
			if (first != null && !IsMissionCompleted(first.id)) return false;
			if (mission.tier > storyTier) return false;
			if (mission.IsDaily()) return IsNextOf("daily", mission) && DailyTimer() <= 0f;
			return true;
		}

		// Seconds until the next daily mission opens: the day (UTC) after the last one was done.
		// 0 when it is open already or no daily mission is coming.
		public float DailyTimer()
		{
			MissionData next = NextOf("daily");
			if (next == null || next.tier > storyTier || _save.lastDailyTime == 0L) return 0f;

			DateTime opens = new DateTime(_save.lastDailyTime).Date.AddDays(1);
			return Mathf.Max(0f, (float)(opens - Util.UtcNow).TotalSeconds);
		}

		// How many missions of a class and tier are completed, out of how many.
		public void ProgressOf(string @class, int tier, out int progress, out int need)
		{
			var missions = Singleton.data.MissionsOfClassTier(@class, tier).ToList();
			need = missions.Count;
			progress = missions.Count(m => IsMissionCompleted(m.id));
		}

		// Called when the mission is won: marks it completed and records the mastery conditions
		// the run has met (they stay met).
		public void Complete(MissionData mission)
		{
			if (!IsMissionCompleted(mission.id)) _save.completed.Add(mission.id);
			if (mission.IsDaily()) _save.lastDailyTime = Util.UtcNow.Ticks;

			foreach (string condition in mission.masteryConditions)
			{
				if (IsMasteryConditionFulfilled(mission, condition) || !IsMasteryConditionMet(mission, condition)) continue;

				List<string> met;
				if (!_save.mastery.TryGetValue(mission.id, out met)) _save.mastery[mission.id] = met = new List<string>();
				met.Add(condition);
			}
			flush = true;
		}

		public bool IsMasteryConditionFulfilled(MissionData mission, string condition)
		{
			List<string> met;
			return _save.mastery.TryGetValue(mission.id, out met) && met.Contains(condition);
		}

		// Whether the mission just played meets a condition: kills(n) enemies killed, headshots(n)
		// kills by a head shot, time(s) finished within s seconds. Unknown conditions are not met.
		static bool IsMasteryConditionMet(MissionData mission, string condition)
		{
			List<string> args = mission.GetMasteryConditionArguments(condition);
			float value = args.Count > 0 ? args[0].ConvertGeneric<float>() : 0f;
			MissionStatistics stats = Singleton.statistics.missionStatistics;
			switch (condition)
			{
				case "kills": return stats.totalEnemyKills >= value;
				case "headshots": return stats.headshotKills >= value;
				case "time": return Scene.Exists() && Scene.Mission.spentTime <= value;
				default: return false;
			}
		}
	}
}
