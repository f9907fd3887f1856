/*
 * Builds a running mission score as Record entries from kill, hostage, cover and end-of-mission
 * events, and each record can also carry xp, sc and a time adjustment. A record is appended to
 * history when it is first scored, and GetScore sums that history. A nonzero record time changes
 * the mission time limit while that limit is nonzero, with the sign flipped for survival missions.
 * Records that arrive while the display timer runs wait in a queue, and Update takes one from it
 * whenever the timer is idle.
 */
using UnityEngine;
using Zenmetor.Collections;
using Zenmetor.UnityUtils;
using System.Collections.Generic;
using System.Linq;

public class MissionScore : MonoBehaviour {

////////////////////////////////////////////////////////////////////////////////

    const float rescuedHostage   		= 150f;  
    const float destroyedCover   		= 50f;
    const float captureInformant 		= 300f;
    const float loseInformant    		= 0f;
    const float scannedKillMult  		= 0.25f; 
    const float pointShootingKillMult	= 2f;  
    /// <summary>
    /// End-of-mission health bonuses: muchHealth when more than 75% health remains, someHealth when
    /// more than 50% remains.
    /// </summary>
    const float muchHealth 				= 400f;
    const float someHealth 				= 200f;

	/// <summary>
	/// A kill earns an extra fastKillMult times the victim's score when the victim lived for less
	/// than this many seconds.
	/// </summary>
	const float fastKillTime			= 8f;  // Seconds
	const float fastKillMult 			= 1f;
	const float slowKillMult 			= -1f/2f;

    const float informantXp				= 20f;
    const float informantSc				= 50f;
    const float informantTime			= 5f;

    const float enemyXp					= 0f;
    const float enemySc					= 0f;
    const float enemyTime				= 0f;

    /// <summary>
    /// Counts only EnemyCover destructions, as OnDestructibleWasDestroyed shows.
    /// </summary>
    public int coversDestoyed;

	public class Record {
		public string message;
		public float score;
		public float xp;
		public float sc;
		public float time;
	}

    /// <summary>
    /// Records held back while the timer runs; Update resubmits them one at a time.
    /// </summary>
    private Queue<Record> queue = new Queue<Record>();
    private CountdownTimer timer = new CountdownTimer();
    /// <summary>
    /// Every record scored outside the queue, in arrival order; GetScoreHistory returns this list
    /// itself.
    /// </summary>
    private List<Record> history = new List<Record>();

////////////////////////////////////////////////////////////////////////////////

    private void Awake() {
		Subscribe(true);
    }

    private void Update() {
		if(queue.Any() && !timer.IsRunning()) {
			Score(queue.Dequeue(), true);
		}
    }

    private void OnDestroy() {
		if(Singleton.Exists()) {
			Subscribe(false);
		}
    }

    private void Subscribe(bool subscribe) {
		if(subscribe) {
	        Singleton.events.onKill += OnKill;
	        Singleton.events.onMissionStarted += OnMissionStarted;
	        Singleton.events.onMissionFinished += OnMissionFinished;
		} else {
	        Singleton.events.onKill -= OnKill;
	        Singleton.events.onMissionStarted -= OnMissionStarted;
	        Singleton.events.onMissionFinished -= OnMissionFinished;
		}
    }

    private void OnMissionStarted(MissionData mission) {
    }

    private void OnMissionFinished(Mission.ExitReason reason, MissionData mission, Mission.Difficulty difficulty) {
		// The branches are exclusive, so at most one health bonus is given, and a ratio of 0.5 or
		// less gives none.
		var health = Scene.Player.health / Scene.Player.healthTotal;
		if(health > 0.75f) {
            Score(Zenmetor.Localization.Strings.GetString("robocop system damage: low"), muchHealth);
		} else if(health > 0.5f) {
            Score(Zenmetor.Localization.Strings.GetString("robocop system damage: moderate"), someHealth);
		}
    }
    
    private void OnKill(Character killer, Character victim, DamageInfo info) {
		if(victim.IsEnemy()) {
			var bot = victim as Bot;
			// A scanned informant scores its base score plus captureInformant and carries xp, sc
			// and time; an unscanned one scores zero.
			if(bot && bot.IsInformant()) {
				if(bot.IsScanned()) {
					Score(Zenmetor.Localization.Strings.GetString("informant captured"), victim.data.score + captureInformant, informantXp, informantSc, informantTime);
                } else {
                    Score(Zenmetor.Localization.Strings.GetString("informant wasted"), loseInformant);
                }
			} else {
				// Bonuses on ordinary enemies stack: a base score of 100, scanned and killed
				// within 8 s, gives 100 + 25 + 100 = 225.
				Score(Zenmetor.Localization.Strings.GetString("enemy neutralized"), victim.data.score);
				if(bot && bot.IsScanned()) {
                    // The explicit zeros keep this bonus from touching the time limit.
                    Score(Zenmetor.Localization.Strings.GetString("scanned"), scannedKillMult * victim.data.score, 0, 0, 0);
				}
				if(victim.TimeLived() < fastKillTime) {
                    Score(Zenmetor.Localization.Strings.GetString("fast shot"), fastKillMult * victim.data.score);
				}
			}
			// This also applies to informants, so an unscanned informant killed while point
			// shooting still earns twice its base score.
			if(Scene.Player.isPointShooting) {
                Score(Zenmetor.Localization.Strings.GetString("point shooting"), pointShootingKillMult * victim.data.score);
			}
        }
    }

	public void OnHostageWasRescued(Hostage hostage) {
        Score(Zenmetor.Localization.Strings.GetString("hostage rescued"), rescuedHostage);
    }

	public void OnDestructibleWasDestroyed(Cover cover) {
		// Only EnemyCover destruction scores and counts; any other cover is ignored.
		if(cover is EnemyCover) {
	        Score(Zenmetor.Localization.Strings.GetString("cover destroyed"), destroyedCover);
			coversDestoyed++;
		}
    }

	void Score(string message, float score, float xp, float sc, float time) {
		Score(new Record { message = message, score = score, xp = xp, sc = sc, time = time });
	}

	void Score(string message, float score) {
	    Score(new Record { message = message, score = score }); 
	}

	void Score(Record record) {
		Score(record, false);
	}

	/// <summary>
	/// Every other Score overload ends here with fromQueue false; only Update passes true.
	/// </summary>
	void Score(Record record, bool fromQueue) {
		// Adjust time
		if(!fromQueue) {
			history.Add(record);
		}
		// With no time on the record or a zero limit, the limit is left unchanged.
		var triggered = record.time != 0f && Scene.Mission.timeLimit != 0f;
		if(!fromQueue && triggered && Scene.Mission.mission.IsSurvival()) {
			// Survival missions negate the time, so an informant's 5 becomes -5 and lowers the
			// limit; the stored record itself is changed, and this happens only on first scoring.
			record.time *= -1f;
		}
		if(triggered) {
			Scene.Mission.timeLimit += record.time;
		}
		// Queue or show
        if(timer.IsRunning()) {
        	queue.Enqueue(record);
        } else {
			var show = false;
			if(show) {
				if(Singleton.nui.hud && !Tutorial.IsRunning()) {
                    Singleton.nui.hud.ShowScore(string.Format("{0} {1:+#;-#;0}", record.message, Mathf.CeilToInt(record.score)) + (triggered? string.Format("\n{0:+#;-#;0} {1}", record.time, Zenmetor.Localization.Strings.GetString("sec")): string.Empty));
					timer.Run(1.2f);
				}
			}
		}
	}

	public float GetScore() {
	    // Queued records are already included, because history is filled before a record is
	    // queued.
	    return history.Select(r => r.score).Sum();
	}

	public IEnumerable<Record> GetScoreHistory() {
        return history;
	}
}
