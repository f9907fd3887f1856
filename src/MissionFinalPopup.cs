/*
 * Builds the animated end-of-mission summary: Init lays out one row of name, multiplier and score
 * labels per stat, staggering each row by 0.3 s, sums the row scores into _totalScore and
 * schedules the reward reveal for after the last row. Sounds are queued with real-time deadlines
 * in _delayedSounds and played from Update. The OK button works in two stages: the first press
 * stops the stat animations and starts the rewards at once, and any press after the rewards have
 * begun plays the slide-off sound, invokes onClose and closes the popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Zenmetor.SoundManager;
using Zenmetor.Localization;

public class MissionFinalPopup : NUIPopup
{
	private const int statTextSize = 29;

	/// <summary>
	/// Vertical distance between stat rows; row n sits at y = -n * statsSpacingY.
	/// </summary>
	public int statsSpacingY = 42;
	/// <summary>
	/// Fraction of the way from the left column to the right column where the multiplier column is
	/// centred.
	/// </summary>
	public float statsCenterPosPercent = 0.6f;
	public Color statColor = Color.grey;

	public Action onClose;

	UIPopupTitle _title;
	UILabel _rewardsLabel;
	UILabel _reward1Label;
	UILabel _reward2Label;
	UIMainButton _okButton;
	MapIcon _mapIcon;
	UISprite _back;
	Transform _statsBlock;

	/// <summary>
	/// Pending sounds as (Time.realtimeSinceStartup deadline, sound name) pairs, drained by Update.
	/// </summary>
	List<KeyValuePair<float, string>> _delayedSounds = new List<KeyValuePair<float, string>>();
	
	int _totalScore;
	float _leftX;
	float _centerX;
	float _rightX;

	/// <summary>
	/// The two flags split the OK button into its skip stage and its close stage;
	/// _isRewardAnimStarted also keeps the reward animations from being built twice.
	/// </summary>
	bool _isOkPressed;
	bool _isRewardAnimStarted;

	UIAnimationList _rewardAnimations = new UIAnimationList(16);
	UIAnimationList _statsAnimations = new UIAnimationList(64);

	public static MissionFinalPopup Open()
	{
		return NUIWindow.Open<MissionFinalPopup>();
	}

	public override bool IsCached()
	{
		return false;
	}

	public override float GetFadeAlpha()
	{
		return Scene.Player.missionFinalFade;
	}

	void Awake()
	{
		_isOkPressed = false;
		_isRewardAnimStarted = false;

		GetComponent(out _back, "All/Back");
		GetComponent(out _title, "All/PopupTitle");
		GetComponent(out _rewardsLabel, "All/RewardsBlock/Rewards");
		GetComponent(out _reward1Label, "All/RewardsBlock/Reward1Label");
		GetComponent(out _reward2Label, "All/RewardsBlock/Reward2Label");
		GetComponent(out _okButton, "All/OkButton");
		GetComponent(out _statsBlock, "All/StatsBlock");
		GetComponent(out _mapIcon, "All/MapIcon");
		
		// Until the rewards have started, only the first press counts: it cuts the stat animations
		// short and starts the rewards with no delay.
		_okButton.onClick = delegate
		{
			if(!_isRewardAnimStarted)
			{
				if(!_isOkPressed)
				{
					_isOkPressed = true;
					_statsAnimations.Stop();
					StartCoroutine(WaitAndStartRewardAnimation());
				}
			}
			else
			{
				ISoundEffect sfx = SoundManager.Instance.GetEffect("mission_complete_slideoff");

				if(sfx != null)
				{
					sfx.Play();

					sfx.Dispose();
				}

				if(onClose != null)
				{
					onClose();
				}

				Close();
			}
		};

		// Columns come from the prefab: names align to the REWARDS label, scores to the first
		// reward label. With left -200 and right 200, the centre is -200 + 400 * 0.6 = 40.
		_leftX = _rewardsLabel.cachedTransform.localPosition.x;
		_rightX = _reward1Label.cachedTransform.localPosition.x;
		_centerX = _leftX + (_rightX - _leftX) * statsCenterPosPercent;
	}

	/// <summary>
	/// Two callers can start this coroutine, Init with a delay and the OK button with none, so the
	/// flag check lets only the first one to finish waiting build the rewards.
	/// </summary>
	IEnumerator WaitAndStartRewardAnimation(float delay = 0f)
	{
		// The wait is delay multiplied by Time.timeScale, measured in scaled time.
		yield return new WaitForSeconds(delay * Time.timeScale);

		if(_isRewardAnimStarted == false)
		{
			_isRewardAnimStarted = true;

			// Dropping queued sounds keeps the remaining stat text-loop sounds silent when the
			// stats are skipped.
			_delayedSounds.Clear();

			AddRewardAnimations();
		}
	}

	void Start()
	{
		_okButton.SetText(Strings.GetString("CONTINUE"));
	}

	void PlaySoundWithDelay(float delay, string soundName)
	{
		_delayedSounds.Add(new KeyValuePair<float, string>(Time.realtimeSinceStartup + delay, soundName));
	}

	void Update()
	{
		// Iterates backwards so that RemoveAt does not shift entries that have not been checked
		// yet.
		for(int i = _delayedSounds.Count - 1; i >= 0; --i)
		{
			if(_delayedSounds[i].Key <= Time.realtimeSinceStartup)
			{
				ISoundEffect sfx = SoundManager.Instance.GetEffect(_delayedSounds[i].Value);

				if(sfx != null)
				{
					sfx.Play();
					sfx.Dispose();
				}

				_delayedSounds.RemoveAt(i);
			}
		}
	}
	
	public void Init(bool fail)
	{
		_rewardAnimations.Clear();
		_statsAnimations.Clear();

		// Reads the last mission, its reward and the statistics from global state, so these must
		// be filled in before Init is called.
		MissionData md = Singleton.game.lastMission;
		
		_title.SetText(Strings.GetString(md.@class));

		MissionReward mr = Singleton.game.lastMissionReward;

		_rewardsLabel.text = string.Empty;
		_reward1Label.text = string.Empty;
		_reward2Label.text = string.Empty;

		_mapIcon.Init(md.@class, md.tier);

		bool isNotRobotMission = !Scene.Mission.IsRobotMission();
		MissionStatistics mst = Singleton.statistics.missionStatistics;

		// Robot missions relabel the kill row and weigh it at 100 per kill instead of 50; weakspot
		// hits weigh 75 instead of 65.
		AddStat(isNotRobotMission ? Strings.GetString("Target Neutralized") : Strings.GetString("Robot Destroyed"), mst.totalEnemyKills, isNotRobotMission ? 50 : 100);
		AddStat(Strings.GetString("Informant Captured"), mst.informantKills, 75);
		AddStat(Strings.GetString("Focus Mode Kill"), mst.pointShootingKills, 55);
		AddStat(Strings.GetString("Drone Strike Kill"), mst.killsByDrone, 100);
		AddStat(Strings.GetString("Cover Destroyed"), Scene.Score.coversDestoyed, 75);
		AddStat(Strings.GetString("Weakspot Hit"), mst.weakSpotHits, isNotRobotMission ? 65 : 75);
		// Called before the TOTAL SCORE and XP rows are added, so only the six counted rows reach
		// the player's stored total.
		Singleton.playerInfo.statistics.AddTotalScore(_totalScore);

		// A null multiplier means no multiplier label is shown and the value is used as is.
		AddStat(Strings.GetString("TOTAL SCORE"), (int?)null, _totalScore, Color.white);

		AddStat(Strings.GetString("XP GAINED"), (int?)null, mr.xp, Color.white);

		_okButton.PlayAppearAnimation(1.5f);

		_back.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(0.01f, 1f, 0.2f, 0.3f, Interpolators.EasingType.ExponentialOut).Play();
		
		gameObject.AddComponent<UIAnimationAlphaPanel>().Setup(0.01f, 1f, 0f, 0.3f, Interpolators.EasingType.Linear).Play();
		
		_statsAnimations.Play();
		
		// Waits for one row slot past the last row plus half a second. With the eight rows added
		// here, this is 9 * 0.3 + 0.5 = 3.2 s. The last row's count ends at 0.3 + 7 * 0.3 + 0.6 =
		// 3.0 s.
		float rewardTime = (_stats + 1) * 0.3f + 0.5f;
		
		StartCoroutine(WaitAndStartRewardAnimation(rewardTime));

		ISoundEffect sfx = SoundManager.Instance.GetEffect("mission_complete_zoomin");

		if(sfx != null)
		{
			sfx.Play();
			sfx.Dispose();
		}
	}

	void AddRewardAnimations()
	{
		MissionReward mr = Singleton.game.lastMissionReward;

		_rewardsLabel.text = Strings.GetString("REWARDS");
		// Shows soft currency when any was earned and the rp amount otherwise. The second label
		// shows rp only when both amounts are positive.
		_reward1Label.text = mr.sc > 0 ? UIUtil.FormatScCurrencyString(mr.sc) : UIUtil.FormatRpCurrencyString(mr.rp);
		_reward2Label.text = (mr.sc > 0 && mr.rp > 0) ? UIUtil.FormatRpCurrencyString(mr.rp) : null;

		_rewardAnimations.Clear();

		float rewardsDelay = 0f;

		_rewardAnimations.Add(_rewardsLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(rewardsDelay, 0.3f, Interpolators.EasingType.Linear));
		_rewardAnimations.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(_rewardsLabel.gameObject)).Setup(rewardsDelay + 0.1f, 0.3f));

		PlaySoundWithDelay(rewardsDelay, "mission_complete_reward_reveal");
		
		// Times, in seconds after the reveal starts: REWARDS types in at 0, the first reward glows
		// at 0.5 and fades in at 0.9, and the second reward does the same 0.5 s later.
		float rewardDelay = rewardsDelay + 0.5f;

		_rewardAnimations.Add(_reward1Label.gameObject.AddComponent<UIAnimationAlpha>().Setup(0.01f, 1f, rewardDelay + 0.4f, 0.3f, Interpolators.EasingType.Linear));
		_rewardAnimations.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(_reward1Label.gameObject), 3f).Setup(rewardDelay + 0.4f, 0.6f, Interpolators.EasingType.Linear));

		var rfx = _reward1Label.gameObject.AddComponent<UIAnimationRewardFx>();
		// Shifts the glow effect left by half the label's rendered text width.
		rfx.shift = new Vector3( - UIUtil.GetTextSize(_reward1Label).x / 2, 0, 0);
		rfx.scale.x = 0.66f;
		rfx.delayBeforeStart = rewardDelay;
		rfx.destroyOnFinish = false;
		_rewardAnimations.Add(rfx);

		PlaySoundWithDelay(rewardDelay, "mission_complete_hotglow");

		// Adds the second reward's animations only when it has text.
		if(_reward2Label.text.Length > 0)
		{
			rewardDelay = rewardDelay + 0.5f;

			_rewardAnimations.Add(_reward2Label.gameObject.AddComponent<UIAnimationAlpha>().Setup(0.01f, 1f, rewardDelay + 0.4f, 0.3f, Interpolators.EasingType.Linear));
			_rewardAnimations.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(_reward2Label.gameObject), 3f).Setup(rewardDelay + 0.4f, 0.6f, Interpolators.EasingType.Linear));

			var rfx2 = _reward2Label.gameObject.AddComponent<UIAnimationRewardFx>();
			rfx2.shift = new Vector3( - UIUtil.GetTextSize(_reward2Label).x / 2, 0, 0);
			rfx2.scale.x = 0.66f;
			rfx2.delayBeforeStart = rewardDelay;
			rfx2.destroyOnFinish = false;
			_rewardAnimations.Add(rfx2);

			PlaySoundWithDelay(rewardDelay, "mission_complete_hotglow");
		}

		_rewardAnimations.Play();
	}

	int _stats;

	void AddStat(string name, int mult, int score)
	{
		AddStat(name, (int?)mult, score, statColor);
	}

	/// <summary>
	/// Rows are numbered by _stats in call order, and that number sets both their y and their start
	/// time. For example, 4 kills at 50 give a score of 200, and the third row (_stats = 2) sits at
	/// y = -84 and starts at 0.9 s.
	/// </summary>
	void AddStat(string name, int? mult, int score, Color c)
	{
		score *= (mult.HasValue ? mult.Value : 1);
		_totalScore += score;
		
		float y = - _stats * statsSpacingY;
		
		float statDelay = 0.3f + _stats * 0.3f;

		PlaySoundWithDelay(statDelay, "mission_complete_textloop");

		UILabel nameLabel = AttachLabel(statTextSize, 0, _statsBlock);
		nameLabel.pivot = UIWidget.Pivot.Left;
		nameLabel.cachedTransform.localPosition = new Vector3(_leftX, y, 0f);
		nameLabel.text = name;
		nameLabel.color = c;
		
		UILabel multLabel = null;
		if(mult != null)
		{
			multLabel = AttachLabel(statTextSize, 0, _statsBlock);
			multLabel.pivot = UIWidget.Pivot.Center;
			multLabel.cachedTransform.localPosition = new Vector3(_centerX, y, 0f);
			// The multiplier and score labels start empty and are filled by the count animations
			// below, which go from 0 up to their value.
			multLabel.text = string.Empty;
			multLabel.color = c;
		}

		UILabel scoreLabel = AttachLabel(statTextSize, 0, _statsBlock);
		scoreLabel.pivot = UIWidget.Pivot.Right;
		scoreLabel.cachedTransform.localPosition = new Vector3(_rightX, y, 0f);
		scoreLabel.text = string.Empty;
		scoreLabel.color = c;

		_stats++;

		_statsAnimations.Add(nameLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(statDelay, 0.3f, Interpolators.EasingType.Linear));
		_statsAnimations.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(nameLabel.gameObject)).Setup(statDelay + 0.1f, 0.3f, Interpolators.EasingType.Linear));

		if(multLabel != null)
		{
			_statsAnimations.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(multLabel.gameObject)).Setup(statDelay + 0.2f, 0.3f, Interpolators.EasingType.Linear));
			// Formats the counted value as an "x" followed by the rounded number.
			_statsAnimations.Add(multLabel.gameObject.AddComponent<UIAnimationCountText>().Setup(0f, (float)mult, statDelay + 0.3f, 0.3f, Interpolators.EasingType.Linear, delegate(float n) { return "x" + Mathf.RoundToInt(n); }));
		}

		_statsAnimations.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(scoreLabel.gameObject)).Setup(statDelay + 0.2f, 0.3f, Interpolators.EasingType.Linear));
		_statsAnimations.Add(scoreLabel.gameObject.AddComponent<UIAnimationCountText>().Setup(0f, score, statDelay + 0.3f, 0.3f, Interpolators.EasingType.Linear, delegate(float n) { return Mathf.RoundToInt(n).ToString(); }));
	}

	/// <summary>
	/// Runs the same handler as a tap, including its two-stage behaviour.
	/// </summary>
	public void ClickOk()
	{
		_okButton.onClick();
	}
}
