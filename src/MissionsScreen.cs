/*
 * Opening the screen runs the whole flow: OnActivate adds a tab for each class that has missions,
 * enables the difficulty buttons, then calls SelectMissionClass. SelectMissionClass sets the title
 * and the highlight and rebuilds the rows through ListMissions and FillRow. A row's Play button
 * calls Choose. It grades the mission against the player's gear and either opens the popup or
 * starts the level. _selectedClass and _difficulty live on the instance, so they carry over from
 * one opening to the next. The tabs and rows are attached prefabs, so they are removed when the
 * screen deactivates.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenmetor.Localization;

/// <summary>
/// The choice of a mission (Singleton.nui.OpenMissionsScreen). A tab for each class of missions
/// (a class none of whose missions is playable yet is disabled) lists the class's missions: name,
/// description, energy, the rewards of a success and whether it is locked or done, with a button to
/// play it. The challenge missions (training) are played at a difficulty chosen with the difficulty
/// buttons; every other mission at Normal. A mission harder than the player's gear (see
/// MissionRecommendations) first opens the restriction popup; otherwise Game.TryGoToGameLevel spends
/// the energy and loads its level. On opening, a class (or challenge difficulty) that has just
/// become available is announced once (Events.onGameFeatureAppeared, shown by SideTutorial).
/// </summary>
public class MissionsScreen : BaseHomeScreen
{
	/// <summary>
	/// Rows are stacked downward from the block's origin: the third row (index 2) sits at y = -300.
	/// </summary>
	const float RowHeight = 150f;

	/// <summary>
	/// This order sets both the order of the tabs and the priority of nothing else; a class with no
	/// missions in the data gets no tab.
	/// </summary>
	static readonly string[] Classes = { "story", "escalation", "training", "daily", "hostage", "onslaught", "survival", "special" };

	UILabel _titleLabel;
	Transform _classesBlock;
	Transform _difficultyBlock;
	Transform _missionsBlock;
	/// <summary>
	/// Holds only Easy, Normal and Hard, so GetMissionDifficultyButton throws KeyNotFoundException
	/// for any other difficulty.
	/// </summary>
	readonly Dictionary<Mission.Difficulty, MissionDifficultyButton> _difficultyButtons = new Dictionary<Mission.Difficulty, MissionDifficultyButton>();
	readonly List<Transform> _rows = new List<Transform>();
	/// <summary>
	/// Starts at story; after that it keeps the last class chosen, even when that tab is disabled
	/// on a later opening.
	/// </summary>
	string _selectedClass = "story";
	Mission.Difficulty _difficulty = Mission.Difficulty.Normal;

	void Awake()
	{
		GetComponent(ref _titleLabel, "Title");
		GetComponent(ref _classesBlock, "Classes");
		GetComponent(ref _difficultyBlock, "Difficulty");
		GetComponent(ref _missionsBlock, "Missions");

		var names = new Dictionary<Mission.Difficulty, string>
		{
			{ Mission.Difficulty.Easy, Strings.GetString("EASY") },
			{ Mission.Difficulty.Normal, Strings.GetString("MEDIUM") },
			{ Mission.Difficulty.Hard, Strings.GetString("HARD") }
		};
		foreach (var pair in names)
		{
			// Copied so that each click handler selects its own button's difficulty.
			Mission.Difficulty difficulty = pair.Key;
			MissionDifficultyButton button = null;
			GetComponent(ref button, "Difficulty/" + difficulty);
			button.Init(difficulty, pair.Value);
			button.onClick = () => SelectDifficulty(difficulty);
			_difficultyButtons[difficulty] = button;
		}
	}

	protected override void OnActivate()
	{
		base.OnActivate();

		// Counts only the tabs actually shown, so a skipped class leaves no gap: the fourth tab
		// shown sits at x = 600.
		int index = 0;
		foreach (string missionClass in Classes.Where(c => Singleton.data.MissionsOfClass(c).Any()))
		{
			string selected = missionClass;
			UISimpleButton button = AttachPrefab<UISimpleButton>("ClassButton", _classesBlock);
			button.name = missionClass;
			button.cachedTransform.localPosition = new Vector3(index++ * 200f, 0f, 0f);
			button.SetText(Strings.GetString(missionClass).ToUpper());
			// A class with no playable mission still gets a tab, but a disabled one.
			button.isDisabled = !IsClassOpen(missionClass);
			button.onClick = () => SelectMissionClass(selected);
		}

		var stats = Singleton.playerInfo.stats;
		GetMissionDifficultyButton(Mission.Difficulty.Easy).isDisabled = false;
		// Normal and Hard open only once their side tutorial is completed, which AnnounceNewClass
		// triggers.
		GetMissionDifficultyButton(Mission.Difficulty.Normal).isDisabled = !stats.IsSideTutorialCompleted(Events.GameFeature.MediumChallengeMission);
		GetMissionDifficultyButton(Mission.Difficulty.Hard).isDisabled = !stats.IsSideTutorialCompleted(Events.GameFeature.HardChallengeMission);
		// Easy is always enabled, so after this step the remembered difficulty never names a
		// disabled button.
		if (GetMissionDifficultyButton(_difficulty).isDisabled)
			_difficulty = Mission.Difficulty.Easy;

		SelectMissionClass(_selectedClass);
		if (!Tutorial.IsRunning())
			AnnounceNewClass();
	}

	public MissionDifficultyButton GetMissionDifficultyButton(Mission.Difficulty difficulty)
	{
		return _difficultyButtons[difficulty];
	}

	public void SelectMissionClass(string missionClass)
	{
		_selectedClass = missionClass;
		_titleLabel.text = Strings.GetString(missionClass).ToUpper();
		// Switching to another tab keeps _difficulty, so coming back to training restores it.
		_difficultyBlock.gameObject.SetActive(missionClass == "training");
		foreach (var pair in _difficultyButtons)
			pair.Value.selected = pair.Key == _difficulty;
		ListMissions();
	}

	void SelectDifficulty(Mission.Difficulty difficulty)
	{
		_difficulty = difficulty;
		// Reselecting the class refreshes the highlight and also the rows, because the training
		// rewards depend on the difficulty.
		SelectMissionClass(_selectedClass);
	}

	static bool IsClassOpen(string missionClass)
	{
		return Singleton.data.MissionsOfClass(missionClass).Any(m => m.IsPlayable());
	}

	Mission.Difficulty DifficultyOf(MissionData mission)
	{
		return mission.IsTraining() ? _difficulty : Mission.Difficulty.Normal;
	}

	void ListMissions()
	{
		// The rows are also in the element's attached list, so deactivation may have destroyed
		// them already; a destroyed row tests false and is skipped.
		foreach (Transform row in _rows)
			if (row)
				Destroy(row.gameObject);
		_rows.Clear();

		int index = 0;
		foreach (MissionData mission in Singleton.data.MissionsOfClass(_selectedClass))
		{
			Transform row = AttachPrefab<Transform>(null, _missionsBlock);
			row.name = mission.id;
			row.localPosition = new Vector3(0f, -RowHeight * index++, 0f);
			_rows.Add(row);
			FillRow(row, mission);
		}
	}

	void FillRow(Transform row, MissionData mission)
	{
		bool locked = mission.IsLocked();
		// Built as a success, so the row shows what a win pays at the difficulty this mission
		// would be played at.
		MissionReward reward = new MissionReward(Mission.ExitReason.Success, mission, DifficultyOf(mission));

		AddLabel(row, "Name", 40f, new Vector3(-400f, 40f, 0f), Strings.GetString(mission.name));
		AddLabel(row, "Description", 28f, new Vector3(-400f, 0f, 0f), Strings.GetString(mission.description));
		AddLabel(row, "Rewards", 28f, new Vector3(-400f, -40f, 0f), Strings.GetStringFormat("REWARDS: {0}", RewardText(reward)));
		AddLabel(row, "Energy", 28f, new Vector3(200f, 40f, 0f), Strings.GetStringFormat("ENERGY: {0}", mission.energy));
		string state = locked ? Strings.GetString("LOCKED") : (Singleton.playerInfo.missions.IsMissionCompleted(mission.id) ? Strings.GetString("COMPLETED") : string.Empty);
		AddLabel(row, "State", 28f, new Vector3(200f, 0f, 0f), state);

		UIMainButton play = AttachPrefab<UIMainButton>("MainButton", row);
		play.name = "Play";
		play.cachedTransform.localPosition = new Vector3(400f, 0f, 0f);
		play.SetText(Strings.GetString("PLAY"));
		play.SetStyle(locked ? UIMainButton.Style.Disabled : UIMainButton.Style.Positive);
		// A row with no scene gets a disabled button, even though its style stays Positive when it
		// is not locked.
		play.isDisabled = locked || string.IsNullOrEmpty(mission.scene);
		play.onClick = () => Choose(mission);
	}

	void AddLabel(Transform row, string name, float size, Vector3 position, string text)
	{
		UILabel label = AttachLabel(size, 0, row);
		label.name = name;
		label.cachedTransform.localPosition = position;
		label.text = text;
	}

	static string RewardText(MissionReward reward)
	{
		var parts = new List<string>();
		if (reward.xp > 0)
			parts.Add(Strings.GetStringFormat("{0} XP", reward.xp));
		if (reward.sc > 0)
			parts.Add(UIUtil.FormatScCurrencyString(reward.sc));
		if (reward.rp > 0)
			parts.Add(UIUtil.FormatRpCurrencyString(reward.rp));
		return string.Join("  ", parts.ToArray());
	}

	void Choose(MissionData mission)
	{
		Mission.Difficulty difficulty = DifficultyOf(mission);
		MissionRecommendations.Difficulty power = MissionRecommendations.DifficultyPower(mission, difficulty);
		MissionRecommendations.Difficulty suit = MissionRecommendations.DifficultySuit(mission, difficulty);
		// The popup opens when either grade is Hard or VeryHard. For example, power Easy with suit
		// Hard still opens it.
		if (power > MissionRecommendations.Difficulty.Normal || suit > MissionRecommendations.Difficulty.Normal)
		{
			MissionRestrictionPopup popup = MissionRestrictionPopup.Open();
			popup.Init(mission, difficulty, power, suit, GradeColor(power), GradeColor(suit));
		}
		else
		{
			Singleton.game.TryGoToGameLevel(mission, difficulty);
		}
	}

	static Color GradeColor(MissionRecommendations.Difficulty grade)
	{
		UIColors colors = Singleton.nui.colors;
		// Easy gets statsPositive, Normal gets white, and Hard and VeryHard get statsNegative.
		return grade == MissionRecommendations.Difficulty.Easy ? colors.statsPositive : (grade == MissionRecommendations.Difficulty.Normal ? Color.white : colors.statsNegative);
	}

	// At most one announcement a visit (none during the tutorial), the first not yet seen: the challenge difficulties open with
	// the story's tiers, the other classes with their first playable mission.
	void AnnounceNewClass()
	{
		// Computed once here and shared by the three challenge entries below.
		bool training = IsClassOpen("training");
		int storyTier = Singleton.playerInfo.missions.storyTier;
		var features = new List<KeyValuePair<Events.GameFeature, bool>>
		{
			new KeyValuePair<Events.GameFeature, bool>(Events.GameFeature.EasyChallengeMission, training),
			new KeyValuePair<Events.GameFeature, bool>(Events.GameFeature.MediumChallengeMission, training && storyTier >= 2),
			new KeyValuePair<Events.GameFeature, bool>(Events.GameFeature.HardChallengeMission, training && storyTier >= 3),
			new KeyValuePair<Events.GameFeature, bool>(Events.GameFeature.DailyMission, IsClassOpen("daily")),
			new KeyValuePair<Events.GameFeature, bool>(Events.GameFeature.HostageMission, IsClassOpen("hostage")),
			new KeyValuePair<Events.GameFeature, bool>(Events.GameFeature.OnslaughtMission, IsClassOpen("onslaught")),
			new KeyValuePair<Events.GameFeature, bool>(Events.GameFeature.SurvivalMission, IsClassOpen("survival"))
		};
		var stats = Singleton.playerInfo.stats;
		foreach (var feature in features)
		{
			// The first entry that is both open and not yet announced wins, so the order of the
			// list sets the priority; the return stops the loop after one.
			if (feature.Value && !stats.IsSideTutorialCompleted(feature.Key))
			{
				Singleton.events.onGameFeatureAppeared(feature.Key);
				return;
			}
		}
	}
}
