using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The running mission: the MissionData the player chose (Singleton.game.lastMission) played on the
/// level's tasks one after the other. A task reports OnTaskCompleted or OnTaskFailed(reason) upwards;
/// the mission also fails when the player dies (unless a revive is left) or a hostage is killed.
/// At the end it pays the reward and shows the result popups, then goes home.
/// </summary>
public class Mission : MonoBehaviourExt
{
	public enum Difficulty { Easy, Normal, Hard }

	public enum ExitReason { Success, FailurePlayerKilled, FailureOutOfTime, FailureFriendKilled, Quit }

	public enum CoverFilter { Player, Enemy }

	const float IntroDuration = 1.5f;
	const float DyingDuration = 1.5f;
	const float ResultDelay = 2f;

	List<Task> _tasks = new List<Task>();
	int _taskIndex = -1;
	bool _started;
	bool _finished;
	bool _playerDown;
	float _finishTime;

	public MissionData mission { get; private set; }
	public Difficulty difficulty { get; private set; }
	public List<WaveData> waves { get; private set; }

	public int stage { get; set; }

	// A zero limit means the mission is not timed; KillEnemies sets and extends it wave by wave.
	public float timeLimit { get; set; }
	public float timeLimitStart { get; set; }
	public float timeLimitLeft { get { return timeLimit - (Time.time - timeLimitStart); } }

	public float startTime { get; private set; }
	public float spentTime { get { return (_finished ? _finishTime : Time.time) - startTime; } }

	public static bool IsSuccess(ExitReason reason)
	{
		return reason == ExitReason.Success;
	}

	public static bool IsFailure(ExitReason reason)
	{
		return reason == ExitReason.FailurePlayerKilled || reason == ExitReason.FailureOutOfTime || reason == ExitReason.FailureFriendKilled;
	}

	void Awake()
	{
		LogTo("Mission.Mission");
		Singleton.MakeSureItExists();

		mission = Singleton.game.lastMission;
		difficulty = Singleton.game.lastMissionDifficulty;
		// Waves run in stage order, then wave order within a stage.
		waves = Singleton.data.waves.Values.Where(w => w.mission == mission.id).OrderBy(w => w.stage).ThenBy(w => w.wave).ToList();

		if (!Scene.Exists())
			gameObject.AddComponent<Scene>();
	}

	void Start()
	{
		PreparePlayer();
		FindTasks();
		startTime = Time.time;
		_started = true;
		Singleton.events.onKill += OnKill;

		Scene.Hive.Init();
		log.Info(gameObject, "mission '{0}' started ({1}), {2} task(s), {3} wave(s)", mission.id, difficulty, _tasks.Count, waves.Count);
		Singleton.events.onMissionStarted(mission);
		GameAnalytics.LogMissionStarted(mission);

		StartCoroutine(Intro());
	}

	void OnDestroy()
	{
		if (Singleton.Exists())
			Singleton.events.onKill -= OnKill;
	}

	// The player wears the equipped suit: a level without its player gets one made from the suit.
	void PreparePlayer()
	{
		CostumeData costume = Singleton.playerInfo.costumes.GetEquippedCostumeData();
		Player player = Scene.Player;
		if (!player)
			costume.CreatePlayer();
		else if (player.costumeData == null)
			player.costumeData = costume;
	}

	// The level's tasks in hierarchy order; each is switched on when it starts and off when it is
	// done, so only the running task's waves and triggers live.
	void FindTasks()
	{
		_tasks = GetComponentsInChildren<Task>(true).ToList();
		foreach (Task task in _tasks)
			task.gameObject.SetActive(false);
	}

	// The first task starts at once, so the player knows its covers; the player poses in the start
	// cover while the first enemies come.
	IEnumerator Intro()
	{
		StartTask(0);
		yield return null;

		Player player = Scene.Player;
		if (!player)
			yield break;
		player.PlayWin(true);
		yield return new WaitForSeconds(IntroDuration);
		// A player who fell meanwhile is no longer posing: ending the pose would end the fall.
		if (!_finished && player.IsPosing())
			player.StopWin();
	}

	// A task's waves start with it, unless a trigger of the task starts them (Trigger_ broadcasts
	// OnActivate to its children when the player reaches it).
	void StartTask(int index)
	{
		_taskIndex = index;
		Task task = _tasks[index];
		log.Info(gameObject, "task {0}: '{1}'", index, task.gameObject.name);
		task.gameObject.SetActive(true);
		task.SendMessage("OnStarted");

		KillEnemies killEnemies = task.killEnemies;
		if (killEnemies && !killEnemies.GetComponentInParent<Trigger_>())
			killEnemies.SendMessage("OnActivate");
		Singleton.events.onTaskChanged(task);
	}

	void Update()
	{
		if (!_started || _finished || _playerDown)
			return;

		Player player = Scene.Player;
		if (player && player.IsNotAlive())
		{
			_playerDown = true;
			StartCoroutine(PlayerDown(player));
		}
	}

	// A revive left in the player's consumables brings the player back once the fall is over.
	IEnumerator PlayerDown(Player player)
	{
		yield return new WaitForSeconds(DyingDuration);
		if (_finished)
			yield break;

		ReviveConsumable revive = player.consumables.GetConsumable<ReviveConsumable>();
		if (revive != null && revive.IsReadyToConsume())
		{
			log.Info(gameObject, "player revived");
			revive.Consume();
			player.Resurrect();
			_playerDown = false;
		}
		else
		{
			Finish(ExitReason.FailurePlayerKilled);
		}
	}

	void OnKill(Character killer, Character victim, DamageInfo damage)
	{
		if (victim is Hostage)
			Finish(ExitReason.FailureFriendKilled);
	}

	void OnTaskCompleted()
	{
		if (_finished)
			return;

		if (_taskIndex + 1 >= _tasks.Count)
		{
			Finish(ExitReason.Success);
			return;
		}
		Task task = GetCurrentTask();
		task.BroadcastMessage("OnFinished");
		task.gameObject.SetActive(false);
		StartTask(_taskIndex + 1);
	}

	void OnTaskFailed(ExitReason reason)
	{
		Finish(reason);
	}

	public void ExitMission()
	{
		Finish(ExitReason.Quit);
	}

	public bool IsFinished()
	{
		return _finished;
	}

	// The result is recorded and paid before the popups, so that leaving the level at any moment
	// loses nothing. Score records made by the mission's end (MissionScore) are counted in the reward.
	void Finish(ExitReason reason)
	{
		if (_finished)
			return;

		_finished = true;
		_finishTime = Time.time;
		log.Info(gameObject, "mission '{0}' finished: {1}", mission.id, reason);

		Task task = GetCurrentTask();
		if (task)
			task.BroadcastMessage("OnFinished");

		if (IsSuccess(reason))
			mission.Complete();

		MissionReward reward = new MissionReward(reason, mission, difficulty);
		Singleton.game.lastMissionResult = reason;
		Singleton.game.lastMissionReward = reward;
		Singleton.events.onMissionFinished(reason, mission, difficulty);
		reward.GiveRewards();
		GameAnalytics.LogMissionExit(mission, reason);

		if (reason == ExitReason.Quit)
			Singleton.loader.LoadHomeLevel();
		else
			StartCoroutine(ShowResults(IsFailure(reason)));
	}

	// The banner, then the summary; the game holds while the summary is open and its OK leads home.
	IEnumerator ShowResults(bool fail)
	{
		Player player = Scene.Player;
		if (!fail && player)
			player.PlayWin(false);
		yield return new WaitForSeconds(ResultDelay);

		MissionResultPopup result = MissionResultPopup.Open();
		result.Init(fail);
		while (result && result.IsAnimationPlaying())
			yield return null;
		if (result)
			result.Close();

		TimeControl.Pause(true, TimeControl.PauseTypes.Misc);
		MissionFinalPopup final = MissionFinalPopup.Open();
		final.onClose = GoHome;
		final.Init(fail);
	}

	void GoHome()
	{
		TimeControl.Pause(false, TimeControl.PauseTypes.Misc);
		Singleton.loader.LoadHomeLevel();
	}

	public Task GetCurrentTask()
	{
		return _taskIndex >= 0 && _taskIndex < _tasks.Count ? _tasks[_taskIndex] : null;
	}

	public WaveData GetCurrentWave()
	{
		Task task = GetCurrentTask();
		return task && task.killEnemies ? task.killEnemies.wave : null;
	}

	public List<Cover> GetCovers(CoverFilter filter)
	{
		Task task = GetCurrentTask();
		if (!task)
			return new List<Cover>();
		return filter == CoverFilter.Player ? task.GetPlayerCovers() : task.GetEnemyCovers();
	}

	public List<Spawn> GetSpawns()
	{
		Task task = GetCurrentTask();
		return task ? task.GetSpawns() : new List<Spawn>();
	}

	// The middle of the side's covers in the current task. Without covers: the player for the
	// player's side, the mission's place for the enemies'.
	public Vector3 FightingPos(CoverFilter filter)
	{
		List<Cover> covers = GetCovers(filter);
		if (covers.Count > 0)
			return covers.VectorsAverage(c => c.transform.position);
		Player player = Scene.Player;
		return filter == CoverFilter.Player && player ? player.transform.position : transform.position;
	}

	// Flat direction from the player's covers to the enemies'.
	public Vector3 FightingDir()
	{
		Vector3 dir = (FightingPos(CoverFilter.Enemy) - FightingPos(CoverFilter.Player)).ZeroY();
		return dir.sqrMagnitude > 0.0001f ? dir.normalized : transform.forward;
	}

	public bool IsRobotMission()
	{
		return KillEnemies.WavesHas("robot", waves);
	}

	public void ReportAction(WaitForAction.Type type, string argument)
	{
		Task task = GetCurrentTask();
		if (task)
			task.ReportAction(type, argument);
	}

	// Difficulty modifiers (Missions_Options): each list holds one value per difficulty.
	public int IntensityMod()
	{
		return DifficultyValue(MissionOption.intensityMods, difficulty, 0);
	}

	// Added to 1 as a factor of the enemies' aiming time: below zero they shoot sooner.
	public float PreShootTimeMod()
	{
		return DifficultyValue(MissionOption.tPreShootMod, difficulty, 1f) - 1f;
	}

	// Tougher enemies flinch less from the player's hits.
	public float PainMod()
	{
		return 1f / DifficultyValue(MissionOption.healthMods, difficulty, 1f);
	}

	internal static T DifficultyValue<T>(List<T> values, Difficulty difficulty, T normal)
	{
		return values != null && (int)difficulty < values.Count ? values[(int)difficulty] : normal;
	}
}
