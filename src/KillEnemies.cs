/*
 * Runs a kill-the-enemies mission task through its stages and waves. OnActivate subscribes to kill
 * events and starts the first wave. NextWave then picks each following wave, spawns its hostages
 * at shuffled anchors and adds any carried-over time to the wave's limit. Update spawns the
 * remaining enemies one at a time and moves on when a wave's end condition holds. When a stage
 * runs out of waves the task completes, unless it is the highest stage of a survival mission,
 * which loops back to that stage's first wave. The current stage lives on Scene.Mission, not on
 * this component.
 */
using Zenmetor.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Action = System.Action;

public class KillEnemies : MonoBehaviourExt
{
	Dictionary<string, int> toSpawn;

	[NonSerializedAttribute]
	public WaveData wave;
	int amount;
	CountdownTimer nextWaveTimer;
	bool completed;
	int informantsLeft, informantsTotal;

	/// <summary>
	/// Static, so it is shared by every instance: Completed stores the unused time limit here, and
	/// the next wave with a time limit adds it and clears it.
	/// </summary>
	static float transferedTime;

	public float distanceClose = 5f;
	public float distanceMedium = 8f;

	int stage
	{
		get { return Scene.Mission.stage; }
		set { Scene.Mission.stage = value; }
	}

	void Awake()
	{
		LogTo("Mission.KillEnemis");

		transferedTime = 0f;
	}

	string DebugInfo()
	{
		return string.Format("stage: {0}, wave: {1}", stage != 0 ? stage.ToString() : "?", wave != null ? wave.wave.ToString() : "?");
	}

	void OnActivate()
	{
		Subscribe(true);

		NextWave();
	}

	/// <summary>
	/// Guards against attaching the handlers twice and against detaching handlers that were never
	/// attached, since both OnFinished and OnDestroy unsubscribe.
	/// </summary>
	bool _subscribed;

	void Subscribe(bool subscribe)
	{
		if(subscribe && !_subscribed)
		{
			Singleton.events.onKill += OnKill;
			Singleton.fpsCounter.debugInfo += DebugInfo;
			_subscribed = true;
		}
		else if(!subscribe && _subscribed)
		{
			// During teardown the singletons may already be gone, so detaching is skipped then,
			// but the flag is still cleared.
			if(Singleton.Exists())
			{
				Singleton.events.onKill -= OnKill;
				Singleton.fpsCounter.debugInfo -= DebugInfo;
			}

			_subscribed = false;
		}
	}

	void OnFinished()
	{
		Subscribe(false);
	}

	void OnDestroy()
	{
		Subscribe(false);
	}

	void NextWave()
	{
		List<WaveData> waves = Scene.Mission.waves;

		if(wave == null)
		{
			// Stage 0 means no stage has started yet, so the first wave in the list opens the
			// mission; otherwise the first wave of any later stage is taken.
			if(stage == 0)
			{
				wave = waves.First();
				NextStage(wave.stage);
			}
			else if(waves.Any(w => w.stage > stage))
			{
				wave = waves.First(w => w.stage > stage);
				NextStage(wave.stage);
			}
			else
				return;
		}
		else
		{
			// FindIndex gives -1 for a missing wave, which turns into index 0. Example: if the
			// current wave is at index 2, index 3 is next, but if the list ends there or index 3
			// belongs to another stage, this stage is over.
			int nextWave = 1 + waves.FindIndex(w => w.id == wave.id);
			if(nextWave >= waves.Count || waves[nextWave].stage != stage)
			{
                if (!IsStageInfinite())
                {
                    Completed();
                    return;
                }
                
                // An infinite stage restarts from its first wave. That wave's time limit is
                // cleared in the shared list, so later loops do not add a fresh countdown.
                nextWave = waves.FindIndex(w => w.stage == wave.stage);
                waves[nextWave].timeLimit = 0f;
            }
			wave = waves[nextWave];
		}

		toSpawn = wave.SpawnWhom();
		amount = toSpawn.Aggregate(0, (s, p) => s + p.Value);
		informantsTotal = informantsLeft = wave.informants;
		stage = wave.stage;

		// A nextDelay of 0 means no timer, so only the other end conditions in Update can finish
		// the wave.
		nextWaveTimer = wave.nextDelay != 0f ? new CountdownTimer(wave.nextDelay) : null;

		List<SpawnHostage> spawns = Util.FindComponentUpwards<Task>(gameObject).GetHostageSpawns();
		Util.Shuffle(spawns);

		// Enemy ids whose data carries the "hostage" mod are split off and placed right away, one
		// per shuffled anchor; only the rest stay in toSpawn for Update. When anchors run out, the
		// remaining hostages are not spawned.
		var hostages = toSpawn.Where(p => Singleton.data.enemies.Values.Any(e => e.id == p.Key && e.HasMod("hostage"))).ToDictionary(p => p.Key, p => p.Value);
		toSpawn = toSpawn.Where(s => !hostages.ContainsKey(s.Key)).ToDictionary(p => p.Key, p => p.Value);
		foreach (KeyValuePair<string, int> pair in hostages)
		{
			for(int i = 0; i < pair.Value; i++)
			{
				string id = pair.Key;
				if(!spawns.Any())
					break;

				SpawnHostage anchor = spawns.First();
				spawns.Remove(anchor);

				Scene.Hive.SpawnHostage(id, anchor, anchor.gameObject);
			}
		}

		// transfer time from the previous stage if still countdowning
		if (wave.timeLimit != 0f)
		{
			// Example: 4 seconds carried over plus 10 seconds left of the current limit with a new
			// wave limit of 30 gives 44.
			float remainingTime = transferedTime + Mathf.Max(0f, Scene.Mission.timeLimitLeft);
			transferedTime = 0f;

			// The bonus is rounded up for display, so 14.2 carried seconds shows as +15.
			if (remainingTime != 0f)
				Singleton.nui.hud.ShowScore(string.Format("+{0} {1}", Mathf.CeilToInt(remainingTime), Strings.GetString("sec")));
			
			Scene.Mission.timeLimit = wave.timeLimit + remainingTime;
			// Restarting the start time makes the combined limit count down from this moment.
			Scene.Mission.timeLimitStart = Time.time;
		}
    }

    void NextStage(int stage)
    {
		// When any wave of the new stage spawns a "robot" enemy, each enemy cover that offers
		// robot modifications is cloned and modified.
		if (StageHas("robot", stage))
		{
			var robotsCovers = Scene.Mission.GetCovers(Mission.CoverFilter.Enemy).Cast<EnemyCover>().Where(c => c.ModificationsForRobot() != null);
			foreach(var cover in robotsCovers)
			{
				cover.CloneAndModify(true, (clone) => cover.ModificationsForRobot()(clone));
			}
		}

        if (Scene.Mission.mission.IsOnslaught())
        {
			// In onslaught missions the counter starts at the total number of enemies across all
			// waves of the stage, and OnKill counts it down.
			killsLeft = Scene.Mission.waves
                .Where(w => w.stage == stage)
                .SelectMany(w => w.SpawnWhom().Values)
                .Sum();
        }
		Singleton.events.onStageStarted(stage);
	}

	void Update()
	{
		// Once a time limit runs out, survival missions count as a success and others fail, and
		// nothing else in Update runs.
		if (Scene.Mission.timeLimit != 0f && Scene.Mission.timeLimitLeft <= 0f)
		{
			if (Scene.Mission.mission.IsSurvival())
				SendMessageUpwards("OnTaskCompleted");
			else
				SendMessageUpwards("OnTaskFailed", Mission.ExitReason.FailureOutOfTime);

			return;
		}

		// Checked about every 0.3 seconds, and only after every enemy of the wave has spawned. The
		// wave ends on the first condition that holds: the remaining count is at or below
		// enemiesLeft, the next-wave timer has run out, the boss condition holds, or no enemies
		// remain.
		if (!completed && toSpawn.Count == 0 && Util.DoRarely(this, "next_wave_check", 0.3f))
		{
			int count = Scene.Enemies.Count;

			if (wave.enemiesLeft != 0 && count <= wave.enemiesLeft)
			{
				NextWave();
			}
			else if (nextWaveTimer != null && !nextWaveTimer.IsRunning())
			{
				NextWave();
			}
			else if (wave.bossHealth != 0f && !toSpawn.Keys.Distinct().Any(eid => Singleton.data.enemies.Values.Any(e => e.id == eid && e.HasMod("boss"))) && !Scene.Enemies.Any(e => e.GetComponent<KillBoss>() && e.health / e.healthTotal > wave.bossHealth / 100f))
			{
				NextWave();
			}
			else if (count == 0)
			{
				NextWave();
			}
		}

		if (toSpawn.Count > 0 && Util.DoRarely(this, "between_spawn_delay", 1f))
		{
			// The pick is weighted by the remaining counts: with {a: 3, b: 1}, a is three times as
			// likely. A count drops only when Hive.Spawn succeeds, so a failed spawn is tried
			// again a second later.
			string eid = Util.RandomByWeights(toSpawn.ToDictionary(p => p.Key, p => (float)p.Value));
			if (Scene.Hive.Spawn(eid, gameObject, PreProcess, PostProcess))
			{
				toSpawn[eid]--;
				if (toSpawn[eid] <= 0)
					toSpawn.Remove(eid);
			}
		}
	}
	void PreProcess(Hive.EnemyInfo info)
	{
		// The chance follows the share of informants still unassigned: with 1 of 2 left, an
		// eligible enemy becomes an informant half the time.
		info.isInformant = info.data.CanBeInformant() && Util.Chance(100f * informantsLeft / informantsTotal) && (!Tutorial.IsRunning() || Singleton.tutorial.state.IsInformantsEnabled());
	}

	void PostProcess(Character character)
	{
		// Only bots that actually became informants use up the quota.
		if(character is Bot && ((Bot)character).IsInformant())
			informantsLeft--;
	}

	void Completed()
	{
        completed = true;
        // Survival keeps its limit running. Other modes save the leftover time for the next wave
        // and stop the countdown, so Update does not fail the task while the completion is
        // pending.
        if (Scene.Mission.timeLimit != 0f && !Scene.Mission.mission.IsSurvival())
        {
            transferedTime = Mathf.Max(0f, Scene.Mission.timeLimitLeft);

            Scene.Mission.timeLimit = 0f;
            Scene.Mission.timeLimitStart = 0f;
        }

        Scene.Friends.OfType<Hostage>().ToList().ForEach(h => h.OnWasRescued());

		Singleton.events.onStageCompleted(stage);

        // The task reports completion three seconds later, through PostCompleted.
        Invoke("PostCompleted", 3f);
	}
    void PostCompleted()
    {
        SendMessageUpwards("OnTaskCompleted");
    }
	void OnKill(Character killer, Character victim, DamageInfo damage)
	{
		if (victim.IsEnemy())
			killsLeft--;
	}
    int killsLeft;

    bool IsStageInfinite()
    {
        // Only the highest stage number of a survival mission repeats.
        return Scene.Mission.mission.IsSurvival() && stage == Scene.Mission.waves.Select(w=>w.stage).Max();
    }

	public bool StageHas(string mod)
	{
		return StageHas(mod, stage);
	}
	bool StageHas(string mod, int stage)
	{
		return StageWaveHas(mod, stage, null);
	}
	bool WaveHas(string mod)
	{
		return WaveHas(mod, wave.wave);
	}
	bool WaveHas(string mod, int wave)
	{
		return StageWaveHas(mod, stage, wave);
	}
	static bool StageWaveHas(string mod, int stage, int? wave)
	{
		return StageWaveHas(mod, stage, wave, Scene.Mission.waves);
	}
	static bool StageWaveHas(string mod, int stage, int? wave, IEnumerable<WaveData> waves)
	{
		// A null wave matches every wave of the stage.
		return WavesHas(mod, waves.Where(w => w.stage == stage && (wave == null || w.wave == wave)));
	}
	public static bool WavesHas(string mod, IEnumerable<WaveData> waves)
	{
		// A mod counts as present if any enemy id spawned by these waves has a data entry carrying
		// that mod.
		return waves
			.SelectMany(w => w.SpawnWhom().Keys)
			.Distinct()
			.Any(eid => Singleton.data.enemies.Values.Any(e => e.id == eid && e.HasMod(mod)));
	}
	
	public string GetText()
	{
		// Outside the tutorial, onslaught shows the kill counter; other modes show hostage text if
		// the stage has hostages, leader text if the wave has a boss, and otherwise the default
		// text.
		if (Tutorial.IsRunning()) return string.Empty;

		return Scene.Mission.mission.IsOnslaught()
            ? Strings.GetStringFormat("Enemies left: {0}", killsLeft)
			: (StageHas("hostage")
				? Strings.GetString("Save hostages")
				: (WaveHas("boss") ? Strings.GetString("Neutralize the Leader") : Strings.GetString("Secure area")));
	}
}
