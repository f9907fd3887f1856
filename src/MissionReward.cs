/*
 * Computes a mission payout once, at construction, and applies it to the player profile on the
 * first GiveRewards call. Success pays the first reward entries, or difficulty-indexed ones for
 * training missions, plus boosted RP on dailies. Failure pays only SC.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class MissionReward {

	/// <summary>
	/// Makes GiveRewards run once; later calls return before touching the profile.
	/// </summary>
	private bool _rewardsGiven;

	public Mission.ExitReason reason { get; protected set; }
	public MissionData mission { get; protected set; }
	public Mission.Difficulty difficulty { get; protected set; }

	public int xp { get; protected set; }
	public int sc { get; protected set; }
	public int hc { get; protected set; }
	public int rp { get; protected set; }
	public float score { get; protected set; }
   	public IEnumerable<MissionScore.Record> scores { get; protected set; }
	
	public MissionReward(Mission.ExitReason reason, MissionData mission, Mission.Difficulty difficulty) {
		this.reason = reason;
		this.mission = mission;
		this.difficulty = difficulty;
		// Reasons that are neither a success nor a failure leave every amount at zero.
		if(Mission.IsSuccess(reason)) {
			xp = mission.rewardXp_[0];
			sc = mission.rewardSc_[0];
			hc = 0;
			rp = mission.rewardRp_[0];
			if(mission.IsTraining()) {
				var index = (int)difficulty;
				// Only lists of exactly three entries are indexed by difficulty, e.g. difficulty 1
				// picks l[1]; other lengths fall back to l[0].
				Func<List<int>, int> select = l => l.Count == 3? l[index]: l[0];
				xp = select(mission.rewardXp_);
				sc = select(mission.rewardSc_);
				rp = select(mission.rewardRp_);
			}
			if(mission.IsDaily()) {
				rp += Singleton.playerInfo.missions.boostedRp;
			}
		} else if(Mission.IsFailure(reason)) {
			var sameTierTraining = Singleton.data.MissionsOfClassTier("training", mission.tier).ToList();
			xp = 0;
			// Training SC rewards of 100 and 250 give a minimum of 100, a third of which is 33.33,
			// rounded up to 34; with no training missions in the tier, sc is 0.
			sc = !sameTierTraining.Any()? 0: Mathf.CeilToInt(sameTierTraining.Select(m => m.rewardSc_[0]).Min() * 1 / 3f);
			hc = 0;
			rp = 0;
		}
	}

	public virtual void GiveRewards() {
		if(_rewardsGiven) {
			return;
		}
		_rewardsGiven = true;
		if(mission.IsDaily() && Mission.IsSuccess(reason)) {
			Singleton.playerInfo.missions.boostedPlace = 0;
			Singleton.playerInfo.missions.boostedRp = 0;
		}
   		score = Scene.Score.GetScore();
		scores = Scene.Score.GetScoreHistory();
		var stats = Singleton.playerInfo.stats;
		{
			stats.xp += xp;
			stats.EarnRP(rp, "Mission", mission.id);
			stats.EarnMoney("soft", sc, "Mission", mission.id, "CREDIT_IN_GAME_AWARD");
			stats.EarnMoney("hard", hc, "Mission", mission.id, "CREDIT_IN_GAME_AWARD");
		} Singleton.playerInfo.Save();
	}
}
