/*
 * Awake finds the screen's parts by their child paths and binds each button to the player's action
 * or consumable. RegisterPlayer stores the player and hands it to every HudComponent below the
 * screen. Each frame, Update empties score and info text whose timer has stopped, shows the
 * mission clock, fills the health bar and decides which controls show and which are greyed out.
 * The Show methods set label text, and the query methods read the fire button and HudTouch for the
 * player's input.
 */
using UnityEngine;

/// <summary>
/// The in-mission screen (Singleton.nui.hud), opened when a mission's level loads. It shows the
/// player's health, the task, the time left, scores and tips, and holds the controls: fire, the
/// touch zones (HudTouch), cover change left and right, the consumables and abilities (drone, repair
/// kit, focus mode, scan, the suit's ability) and pause. A button shows only while its flag is on
/// (the tutorial turns them off and on) and the player has what it uses, and it is disabled while
/// that is not ready. Scan (HudScan) and focus mode (HudPointShooting) run in parts of their own.
/// </summary>
public class HudScreen : NUIScreen
{
	/// <summary>
	/// Each ShowScore or ShowInfo runs its timer for this many seconds; once that timer is no
	/// longer running, Update empties the label.
	/// </summary>
	const float MessageDuration = 2f;

	UIProgressBarWithBack _healthBar;
	HudTouch _hudTouch;
	HudScan _scan;
	HudPointShooting _pointShooting;

	UILabel _taskLabel;
	UILabel _timerLabel;
	UILabel _scoreLabel;
	UILabel _infoLabel;
	UILabel _cursorLabel;
	UILabel _centerTipLabel;
	UILabel _leftTipLabel;
	UILabel _rightTipLabel;
	Transform _leftTouchZoneTip;
	Transform _rightTouchZoneTip;

	UISimpleButton _fireButton;
	UISimpleButton _changeCoverLeftButton;
	UISimpleButton _changeCoverRightButton;
	UISimpleButton _droneButton;
	UISimpleButton _repairButton;
	UISimpleButton _pointShootingButton;
	UISimpleButton _scanButton;
	UISimpleButton _abilityButton;
	UISimpleButton _pauseButton;

	readonly CountdownTimer _scoreTimer = new CountdownTimer();
	readonly CountdownTimer _infoTimer = new CountdownTimer();

	/// <summary>
	/// Null before RegisterPlayer and after UnregisterPlayer, so the button callbacks, Update and
	/// GetConsumable all check it before use.
	/// </summary>
	Player _player;

	/// <summary>
	/// Awake sets these flags to true. Update ANDs them with the other conditions, so a flag can
	/// hide a button but never force it to show.
	/// </summary>
	public bool isChangeCoverLeftButtonVisible { get; set; }
	public bool isChangeCoverRightButtonVisible { get; set; }
	public bool isDroneButtonVisible { get; set; }
	public bool isRepairButtonVisible { get; set; }
	public bool isPointShootingButtonVisible { get; set; }
	public bool isScanButtonVisible { get; set; }

	/// <summary>
	/// Reads and sets the active state of the tip object directly, so it needs Awake to have found
	/// the tip first; Awake starts both tips hidden.
	/// </summary>
	public bool isLeftTouchZoneTipVisible
	{
		get { return _leftTouchZoneTip.gameObject.activeSelf; }
		set { _leftTouchZoneTip.gameObject.SetActive(value); }
	}

	public bool isRightTouchZoneTipVisible
	{
		get { return _rightTouchZoneTip.gameObject.activeSelf; }
		set { _rightTouchZoneTip.gameObject.SetActive(value); }
	}

	public HudTouch hudTouch
	{
		get { return _hudTouch; }
	}

	public UIProgressBarWithBack healthBar
	{
		get { return _healthBar; }
	}

	public override bool IsCached()
	{
		return false;
	}

	void Awake()
	{
		isChangeCoverLeftButtonVisible = true;
		isChangeCoverRightButtonVisible = true;
		isDroneButtonVisible = true;
		isRepairButtonVisible = true;
		isPointShootingButtonVisible = true;
		isScanButtonVisible = true;

		// Order matters here: _scan.Init needs _pointShooting, so the point shooting part is
		// looked up above that call.
		GetComponent(ref _healthBar, "HealthBar");
		GetComponent(ref _hudTouch, "Touch");
		GetComponent(ref _scan, "Scan");
		GetComponent(ref _pointShooting, "PointShooting");
		_scan.Init(_pointShooting);

		GetComponent(ref _taskLabel, "Task");
		GetComponent(ref _timerLabel, "Timer");
		GetComponent(ref _scoreLabel, "Score");
		GetComponent(ref _infoLabel, "Info");
		GetComponent(ref _cursorLabel, "Cursor");
		GetComponent(ref _centerTipLabel, "Tips/Center");
		GetComponent(ref _leftTipLabel, "Tips/Left");
		GetComponent(ref _rightTipLabel, "Tips/Right");
		GetComponent(ref _leftTouchZoneTip, "Touch/LeftTip");
		GetComponent(ref _rightTouchZoneTip, "Touch/RightTip");
		isLeftTouchZoneTipVisible = false;
		isRightTouchZoneTipVisible = false;

		GetComponent(ref _fireButton, "Buttons/Fire");
		GetComponent(ref _changeCoverLeftButton, "Buttons/CoverLeft");
		GetComponent(ref _changeCoverRightButton, "Buttons/CoverRight");
		GetComponent(ref _droneButton, "Buttons/Drone");
		GetComponent(ref _repairButton, "Buttons/Repair");
		GetComponent(ref _pointShootingButton, "Buttons/PointShooting");
		GetComponent(ref _scanButton, "Buttons/Scan");
		GetComponent(ref _abilityButton, "Buttons/Ability");
		GetComponent(ref _pauseButton, "Buttons/Pause");

		// Each click checks the player again at the moment it lands, because the button may still
		// be up after the player is unregistered. The consumable buttons go through Consume, which
		// ignores a null consumable and a dead player.
		_changeCoverLeftButton.onClick = () => { if (_player != null && _player.CanCoverLeft()) _player.CoverLeft(); };
		_changeCoverRightButton.onClick = () => { if (_player != null && _player.CanCoverRight()) _player.CoverRight(); };
		_droneButton.onClick = () => Consume(GetConsumable<DroneConsumable>());
		_repairButton.onClick = () => Consume(GetConsumable<MedkitConsumable>());
		_pointShootingButton.onClick = () => Consume(GetConsumable<PointShootingAbility>());
		_scanButton.onClick = () => Consume(GetConsumable<ScanAbility>());
		_abilityButton.onClick = () => Consume(GetSuitAbility());
		_pauseButton.onClick = () => Singleton.nui.ShowPausePopup();

		// SetText with an empty string hides these labels, so the task, cursor and tip labels
		// start hidden. Score and info are only emptied, because Update keeps them empty until a
		// message arrives.
		ShowTaskMessage(string.Empty);
		ShowCursorInfo(string.Empty);
		ShowCenterTip(string.Empty);
		ShowLeftTip(string.Empty);
		ShowRightTip(string.Empty);
		_scoreLabel.text = string.Empty;
		_infoLabel.text = string.Empty;
	}

	void Start()
	{
		// Subscribed in Start and removed in OnDestroy. The Exists check skips removal when the
		// singleton is already gone at teardown.
		Singleton.events.onTaskChanged += OnTaskChanged;
	}

	void OnDestroy()
	{
		if (Singleton.Exists())
			Singleton.events.onTaskChanged -= OnTaskChanged;
	}

	void OnTaskChanged(Task task)
	{
		ShowTaskMessage(task.GetText());
	}

	public void RegisterPlayer(Player player)
	{
		_player = player;
		// Passing true also includes inactive children, so a part that is hidden when the player
		// registers still gets the player.
		foreach (HudComponent component in GetComponentsInChildren<HudComponent>(true))
			component.RegisterPlayer(player);
	}

	public void UnregisterPlayer()
	{
		// The parts unregister first and the field is cleared after. HudPointShooting, for
		// example, ends its mode in its own unregister hook.
		foreach (HudComponent component in GetComponentsInChildren<HudComponent>(true))
			component.UnregisterPlayer();
		_player = null;
	}

	void Update()
	{
		if (!_scoreTimer.IsRunning())
			_scoreLabel.text = string.Empty;
		if (!_infoTimer.IsRunning())
			_infoLabel.text = string.Empty;

		Mission mission = Scene.Mission;
		// A level with no Mission, a zero limit or a finished mission hides the clock.
		bool timed = mission && mission.timeLimit != 0f && !mission.IsFinished();
		_timerLabel.gameObject.SetActive(timed);
		if (timed)
		{
			// Rounded up, so the clock reads 0:00 only when no time is left. For example, 61.2
			// seconds becomes 62 and shows as "1:02", and a negative value is clamped to 0 and
			// shows "0:00".
			int seconds = Mathf.CeilToInt(Mathf.Max(0f, mission.timeLimitLeft));
			_timerLabel.text = string.Format("{0}:{1:00}", seconds / 60, seconds % 60);
		}

		if (_player != null)
			_healthBar.progressValue = _player.healthTotal > 0f ? Mathf.Clamp01(_player.health / _player.healthTotal) : 0f;

		// The controls show while the player fights.
		bool controls = _player != null && _player.IsAlive() && !(mission && mission.IsFinished());
		_fireButton.gameObject.SetActive(controls);
		// Because && stops early, CanCoverLeft runs only when controls is true, and that already
		// means _player is not null.
		_changeCoverLeftButton.gameObject.SetActive(controls && isChangeCoverLeftButtonVisible && _player.CanCoverLeft());
		_changeCoverRightButton.gameObject.SetActive(controls && isChangeCoverRightButtonVisible && _player.CanCoverRight());
		UpdateButton(_droneButton, controls && isDroneButtonVisible, GetConsumable<DroneConsumable>());
		UpdateButton(_repairButton, controls && isRepairButtonVisible, GetConsumable<MedkitConsumable>());
		UpdateButton(_pointShootingButton, controls && isPointShootingButtonVisible, GetConsumable<PointShootingAbility>());
		UpdateButton(_scanButton, controls && isScanButtonVisible, GetConsumable<ScanAbility>());
		UpdateButton(_abilityButton, controls, GetSuitAbility());
	}

	void UpdateButton(UISimpleButton button, bool visible, Consumable consumable)
	{
		// A button shows only when its flag allows it and the player has a consumable that
		// IsAvailable. It is greyed out while that consumable is not ready, or missing, so a
		// visible button can still be disabled.
		button.gameObject.SetActive(visible && consumable != null && consumable.IsAvailable());
		button.isDisabled = consumable == null || !consumable.IsReadyToConsume();
	}

	T GetConsumable<T>() where T : Consumable
	{
		// Null without a player. UpdateButton then hides the button, and Consume does nothing.
		return _player != null ? _player.consumables.GetConsumable<T>() : null;
	}

	// The equipped suit's own ability: of the two, the one whose data offers it for that suit.
	Consumable GetSuitAbility()
	{
		return _player != null ? _player.consumables.GetConsumable(c => (c is DefenseFieldAbility || c is HostileResponseAbility) && c.IsAvailable()) : null;
	}

	void Consume(Consumable consumable)
	{
		if (consumable != null && _player != null && _player.IsAlive())
			consumable.Consume();
	}

	public void ShowScore(string text)
	{
		_scoreLabel.text = text;
		_scoreTimer.Run(MessageDuration);
	}

	public void ShowInfo(string text)
	{
		_infoLabel.text = text;
		_infoTimer.Run(MessageDuration);
	}

	public void ShowTaskMessage(string text)
	{
		SetText(_taskLabel, text);
	}

	public void ShowCursorInfo(string text)
	{
		SetText(_cursorLabel, text);
	}

	public void ClearCursorInfo()
	{
		SetText(_cursorLabel, string.Empty);
	}

	public void ShowCenterTip(string text)
	{
		SetText(_centerTipLabel, text);
	}

	public void ShowLeftTip(string text)
	{
		SetText(_leftTipLabel, text);
	}

	public void ShowRightTip(string text)
	{
		SetText(_rightTipLabel, text);
	}

	static void SetText(UILabel label, string text)
	{
		// Null and empty text both hide the label, so passing an empty string clears it and
		// removes it from the screen.
		label.text = text;
		label.gameObject.SetActive(!string.IsNullOrEmpty(text));
	}

	public void ActivateScan(float accuracyModifier, float timeSpeed, float damageModifier, float weakSpotDamageModifier, float scanDuration, float modifierDuration)
	{
		_scan.Activate(accuracyModifier, timeSpeed, damageModifier, weakSpotDamageModifier, scanDuration, modifierDuration);
	}

	public void ActivatePointShooting(float duration, int taps, float damageModifier, float damageModifierBoss)
	{
		_pointShooting.Activate(duration, taps, damageModifier, damageModifierBoss);
	}

	public bool IsPlayerShootingWithPointShooting()
	{
		return _pointShooting.isShooting;
	}

	public HudPointShooting.ShootingPoint GetCurrentShootingPoint()
	{
		return _pointShooting.GetCurrentShootingPoint();
	}

	public bool IsFireButtonPressed()
	{
		// Checks activeInHierarchy, so a button that Update has hidden, for example after the
		// player dies, never reads as pressed.
		return _fireButton.gameObject.activeInHierarchy && _fireButton.isPressed;
	}

	public bool IsPlayerAiming()
	{
		// Aiming means holding either the fire button or the right touch zone. IsPlayerWantsToAim
		// looks at the zone alone.
		return IsFireButtonPressed() || _hudTouch.isAiming;
	}

	public bool IsPlayerWantsToAim()
	{
		return _hudTouch.isAiming;
	}

	public bool IsPlayerLookingAround()
	{
		return _hudTouch.isLookingAround;
	}

	public bool IsCameraBeingRotated()
	{
		return _hudTouch.isDragging;
	}

	public Vector2 GetCameraRotationDeltaAndReset()
	{
		// Returns the drags summed since the last call and then clears them, so a second caller in
		// the same frame gets zero.
		return _hudTouch.GetRotationDeltaAndReset();
	}

	// The sight sits in the middle of the screen.
	public Vector3 GetSightViewportPosition()
	{
		return new Vector3(0.5f, 0.5f, 0f);
	}
}
