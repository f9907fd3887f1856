/*
 * Drives a third-person follow camera for a registered player. Each LateUpdate, the player is
 * classified into a CharacterState, which selects per-state distance, height, side offset, field
 * of view, pitch limits and sensitivity, and smoothed copies of these ease toward those targets.
 * Rotation input from the HUD is scaled, then limited against a yaw lock taken from the player's
 * cover, and then replaced or blended by automatic turns, cover alignment and flinch. Position is
 * built from a damped anchor pulled back along the flattened view direction. It is then swept out
 * of geometry by a CharacterController probe, shaken, and applied instantly or damped. Nothing
 * happens until RegisterPlayer has run, and Start must have fetched the HUD.
 */
using UnityEngine;
using System;

public class GameCamera : MonoBehaviourExt
{
	///////////////////////////////////////////////////////////////
	// ENUMS, STRUCTS, CONSTANTS
	///////////////////////////////////////////////////////////////

	public enum Effect
	{
		Normal,
		Dying,
		Resurrect,
		Charger,
		Bomber,
		DamageBoost,
		LowHealth,
		Count,
	}

	/// <summary>
	/// Chooses which field of every StateDependentParam applies; all per-state tunables are read
	/// through this value.
	/// </summary>
	internal enum CharacterState
	{
		Stand,
		Run,
		CoverIn,	    // player isn't covering out, but stands in cover
		Aim,            // covered out
		ZoomMode,       // over the top shooting (i.e. with umbrella)
	}

	/// <summary>
	/// One inspector value per CharacterState; the single-argument constructor copies the same
	/// value into all five fields.
	/// </summary>
	[Serializable]
	public class StateDependentParam
	{
		public float stand;
		public float run;
		public float coverIn;
		public float aim;
		public float zoomMode;

		public StateDependentParam(float param): this(param, param, param, param, param) {}

		/// <summary>
		/// Anything not matched above, ZoomMode included, falls through to zoomMode.
		/// </summary>
		internal float GetValue(CharacterState state)
		{
			switch (state)
			{
				case CharacterState.Stand: return stand;
				case CharacterState.Run:   return run;
				case CharacterState.CoverIn: return coverIn;
				case CharacterState.Aim:   return aim;
				case CharacterState.ZoomMode:
                default:
					return zoomMode;
			}
		}

		public float Min()
		{
			return Mathf.Min(new float[] { stand, run, coverIn, aim, zoomMode });
		}

		public float Max()
		{
			return Mathf.Max(new float[] { stand, run, coverIn, aim, zoomMode });
		}

		/// <summary>
		/// Argument order is stand, run, coverIn, aim, zoomMode, so in the field initializers below
		/// the last number is always the ZoomMode value, e.g. fov's 33.3.
		/// </summary>
		public StateDependentParam(float stand_, float run_, float coverIn_, float aim_, float zoomMode_)
		{
			stand = stand_;
			coverIn = coverIn_;
			aim = aim_;
			run = run_;
            zoomMode = zoomMode_;
		}
	}

	/// <summary>
	/// An automatic yaw turn started by AutoRotate; lastAngleWithTarget keeps the previous frame's
	/// absolute angle to targetTransform so LateUpdate can stop once that angle grows.
	/// </summary>
	private struct TargetedRotation
	{
		public bool enabled;
		public float targetAngleY;
		public Transform targetTransform;
		public float lastAngleWithTarget;
	}

	/// <summary>
	/// Seconds collision damping stays on after AdjustLineOfSight changes the requested position;
	/// it is restarted on every such frame.
	/// </summary>
	public const float collidedMovementDampingDuration = 2.0f;
	/// <summary>
	/// A requested jump longer than this in one frame resets the collision damping timer.
	/// </summary>
	public const float maxMovementDampingDistance = 5.0f;

	private const float addDistanceForDying = 0.0f;


	///////////////////////////////////////////////////////////////
	// ATTRIBUTES
	///////////////////////////////////////////////////////////////

	// singleton
	public static GameCamera instance = null;

	public Material		     sightMaterial;

	private Transform		   _playerTransform;

	private Player _player;

	// Translate anchor to this specific point
	public Vector3	   targetCenterOffset = Vector3.zero;

	/// <summary>
	/// Distance and height are base × (1 + relative speed × coefficient); base 1.1 with coefficient
	/// 1 gives 2.2 at full speed and 1.65 at half speed.
	/// </summary>
	public StateDependentParam baseDistance = new StateDependentParam(1.1f);
	public StateDependentParam baseHeight = new StateDependentParam(0.25f);
	
	public StateDependentParam heightFromSpeedCoeff = new StateDependentParam(1, 1, 1, 1, 1);
	public StateDependentParam distanceFromSpeedCoeff = new StateDependentParam(1, 1, 1, 1, 1);

	/// <summary>
	/// Degrees per state. In Aim, GetCurrentFov can replace this with pointShootingFov or
	/// tabletAimFov.
	/// </summary>
	public StateDependentParam fov = new StateDependentParam(50, 50, 50, 50, 33.3f);
	public StateDependentParam rightOffset = new StateDependentParam(0.5f);
	/// <summary>
	/// Pitch bounds in degrees; _cameraAngleX is clamped between smoothed copies of these, and
	/// Stand allows a wider range on the negative side than the other states.
	/// </summary>
	public StateDependentParam maxPitchAngle = new StateDependentParam(15, 15, 15, 15, 15); 
	public StateDependentParam minPitchAngle = new StateDependentParam(-25, -10, -10, -10, -10); 
	/// <summary>
	/// Scale height and distance by pitch: the factor is 1 + modifier × pitch/90, so 0 turns the
	/// effect off.
	/// </summary>
	public StateDependentParam pitchHeightModifier = new StateDependentParam(0);
	public StateDependentParam pitchDistanceModifier = new StateDependentParam(0);

	/// <summary>
	/// Multiplied with the HUD delta, the user sensitivity setting × 0.01, and on tablets
	/// tabletSensitivityCoeff.
	/// </summary>
	public StateDependentParam sensivityX = new StateDependentParam(0.33f);
	public StateDependentParam sensivityY = new StateDependentParam(0.33f);

	// Time delay for all stuff
	public float	   distanceDamping = 15;
	/// <summary>
	/// Damping values are rates: each frame a smoothed value covers Time.deltaTime × rate of its
	/// remaining gap, so 15 at 60 fps closes a quarter of the gap per frame.
	/// </summary>
	public float	   fovDamping = 15.0f;
	public float	   pitchAngleClampDamping = 10.0f;
	public float	   pitchHeightDamping = 10.0f;
	public float	   characterRotationDamping = 20;
	/// <summary>
	/// Yaw kept between the camera and a character turned to follow it; UpdateCharacterInfo flips
	/// its sign by cover side.
	/// </summary>
	public float	   angleYOffset = -10;
	public float       targetedRotationDamping = 10;
	public float       angleConstraintsDamping = 10;
	public float		playerPositionDamping = 10;

	/// <summary>
	/// Lerp rate used while collision damping runs, multiplied by 1 + 5 × timer progress.
	/// </summary>
	public float collidedMovementDamping = 2;

	public float sightSpreadScaleCoeff = 4;  	// How many times sight will be wider at full movement speed (relative to it static spread)
	public float sightSize = 15;			 	// Radius of cross
	public float sightThickness = 2;
	public float sightLength = 7.5f;			// Length of each cross line
	public float sightOnShootScaleCoeff = 5;	// Scale when shooting (then decrease back by shooting rythm)
	/// <summary>
	/// Rate at which _sightAdditionalSpreadCoeff returns to 1 after OnWeaponShot raises it.
	/// </summary>
	public float sightOnShootScaleCoeffDamping = 7;

	public Color sightColorBase = new Color(1, 1, 1, 0.5f);
	public Color sightColorWantToShoot = new Color(1, 1, 1, 0.5f);
	public Color sightColorAimed = new Color(1, 0, 0, 0.5f);
	public Color sightColorInfo = new Color(0.4f, 0.4f, 0.4f, 1);

	public float circleSightRadius = 50;
	public int circleSightVertexCount = 60;
	public float circleGapAngle = 1;
	public int circleGapsCount = 5;

	/// <summary>
	/// These three replace the per-state fov, height and distance while the HUD reports point
	/// shooting.
	/// </summary>
	public float pointShootingFov = 60;
	public float pointShootingHeight = 2;
	public float pointShootingDistance = 4;

	public float		 tabletSensitivityCoeff = 1;

	public float tabletAimFov = 30;

	/// <summary>
	/// Degrees per second allowed while the post-enable timer runs, rising from 0 to 60 with
	/// progress shaped by onEnableCurveSlopeFactor; progress 0.5 gives 30 with factor 1 and 15 with
	/// factor 2.
	/// </summary>
	private float onEnableSmoothedRotationSpeed { 
		get
		{
			return Mathf.Lerp(0, 60, Mathf.Pow(_onEnableDamping.Progress(), onEnableCurveSlopeFactor));
		}
	}

	/// <summary>
	/// Same curve for movement, from 0 to 7 units per second.
	/// </summary>
	private float onEnableSmoothedMoveSpeed { 
		get
		{
			return Mathf.Lerp(0, 7, Mathf.Pow(_onEnableDamping.Progress(), onEnableCurveSlopeFactor));
		}
	}

	[HideInInspector]
	public float onEnableCurveSlopeFactor = 1.0f;

	/// <summary>
	/// Run for 0.5 s in OnEnable. While it runs, rotation and movement are speed-capped and
	/// distance, height and side offset snap to target instead of blending.
	/// </summary>
	private CountdownTimer	_onEnableDamping = new CountdownTimer();

	// private state + cached attributes
	private Vector3 _playerPosition = Vector2.zero;

	/// <summary>
	/// Camera forward of the last cover; while it is the zero vector, cover alignment in LateUpdate
	/// is skipped.
	/// </summary>
	private Vector3 _coverOutDirection = Vector2.zero;
	private float		 _distanceToCover;
	/// <summary>
	/// Caps the follow distance while in cover; float.MaxValue outside cover.
	/// </summary>
	private float		 _maxDistance = float.MaxValue;

	/// <summary>
	/// Pitch and yaw in degrees that the transform is written from each frame; they are never read
	/// back from the transform.
	/// </summary>
	private float		 _cameraAngleX;
	private float		 _cameraAngleY;
	private bool		 _angleXLockEnabled;
	private float		 _angleXLockFrom;
	private float		 _angleXLockTo;
	private bool		 _angleYLockEnabled;
	private float		 _angleYLockFrom;
	private float        _angleYLockTo;

	/// <summary>
	/// Smoothed copies of the per-state targets, eased in LateUpdate and seeded in Awake.
	/// </summary>
	private float		 _distance;
	private float		 _height;
	private float		 _fov;
	private float        _rightOffset;
	private float        _maxPitchAngle;
	private float        _minPitchAngle;
	private float        _pitchHeightModifier;
	private float		 _pitchDistanceModifier;

	/// <summary>
	/// Sight spread multiplier, set to sightOnShootScaleCoeff by a shot and decaying toward 1.
	/// </summary>
	private float		 _sightAdditionalSpreadCoeff = 1;

	private CharacterState	 _characterState = CharacterState.Run;
	/// <summary>
	/// Player speed over base speed, clamped to 0..1.
	/// </summary>
	private float		 _characterRelativeMoveSpeed;

	private HudScreen	 _hud;
	private TargetedRotation _targetedRotation;
	/// <summary>
	/// CharacterController on this same object, used only as a sweep probe; disabled while the game
	/// is paused.
	/// </summary>
	private CharacterController	 _collisionTester;
	private CountdownTimer	 _moveDampingEnabledCountdownTimer = new CountdownTimer();
	/// <summary>
	/// Null when no shake is active; cleared once the timer stops running. The flinch timer works
	/// the same way.
	/// </summary>
	private CountdownTimer _shakingTimer;
	private Vector3	 _shakingDir       = Vector3.zero;
	private float		 _shakingAmplitude;
	private float		 _shakingFrequency;
	private float		 _shakingDecrease;
	private CountdownTimer	 _flinchTimer;
	private Vector3	 _flinchAngles;
	/// <summary>
	/// Stored by ShowHitFeedback.
	/// </summary>
	private int		 _numFeedbackRays;
	private float		 _feedbackStartRealTime;
	private float		 _feedbackDuration;

	///////////////////////////////////////////////////////////////
	// COMPUTED PROPERTIES
	///////////////////////////////////////////////////////////////

	public float distance 
	{
		// Target distance: 0 in ZoomMode, pointShootingDistance while point shooting, otherwise
		// the speed-scaled base; always capped by the cover's _maxDistance.
		get 
		{
			float distance = 0;

			if(_characterState == CharacterState.ZoomMode)
			{
				distance = 0;
			}
			else if(_hud != null && _hud.IsPlayerShootingWithPointShooting())
			{
				distance = pointShootingDistance;
			}
			else
			{
				float d = baseDistance.GetValue(_characterState) * (1+_characterRelativeMoveSpeed*distanceFromSpeedCoeff.GetValue(_characterState));
				distance = d + ((_player && _player.IsNotAlive()) ? 1 : 0) * addDistanceForDying;
			}

			return Mathf.Min(distance, _maxDistance);
		}

	}

	public float height
	{ 
		// Same selection as distance, but ZoomMode uses a fixed 0.5 and there is no cover cap.
		get 
		{
			if(_characterState == CharacterState.ZoomMode)
			{
				return 0.5f;
			}
			else if(_hud != null && _hud.IsPlayerShootingWithPointShooting())
			{
				return pointShootingHeight;
			}
			else
			{
				return baseHeight.GetValue(_characterState) * (1+_characterRelativeMoveSpeed*heightFromSpeedCoeff.GetValue(_characterState));
			}
		}
	}

	/// <summary>
	/// Only Aim has overrides, and point shooting takes priority over the tablet fov; _hud must
	/// already be set by Start.
	/// </summary>
	public float GetCurrentFov()
	{
		if(_characterState == CharacterState.Aim)
		{
			if(_hud.IsPlayerShootingWithPointShooting())
			{
				return pointShootingFov;
			}
			else
			{
				return Singleton.quality.isTablet ? tabletAimFov : fov.GetValue(_characterState);
			}
		}
		return fov.GetValue(_characterState);
	}

	/// <summary>
	/// KillCamera calls this when handing control back, so the post-enable curve restarts.
	/// </summary>
	public void ResetOnEnableDamping()
	{
		_onEnableDamping.Reset();
	}

	///////////////////////////////////////////////////////////////
	// METHODS
	///////////////////////////////////////////////////////////////

	void Awake()
	{
		// Seeds every smoothed value from its target so the first frames start on target rather
		// than blending up from zero.
		instance = this;

		ToggleCamera(!Singleton.loader.IsLoading());

		_targetedRotation.enabled = false;
		_distance		 = distance;
		_height			 = height;
		_rightOffset	 = rightOffset.GetValue(_characterState);
		_fov			 = fov.GetValue(_characterState);
		_maxPitchAngle	 = maxPitchAngle.GetValue(_characterState);
		_minPitchAngle	 = minPitchAngle.GetValue(_characterState);
		_pitchHeightModifier	 = pitchHeightModifier.GetValue(_characterState);
		_pitchDistanceModifier	 = pitchDistanceModifier.GetValue(_characterState);

		Singleton.MakeSureItExists();

		// Every layer culls at the far plane except the decal and eye-candy layers, whose
		// distances come from quality settings; Unity has 32 layers.
		float[] cullDistances = new float[32];


		for (int i = 0; i < 32; i++)
		{
			cullDistances[i] = camera.farClipPlane;
		}

		cullDistances[Const.LayerDecal] = Singleton.quality.DecalLayerCullDistance;
		cullDistances[Const.LayerEyeCandy] = Singleton.quality.EyeCandyLayerCullDistance;

		camera.layerCullDistances = cullDistances;
	}

	// Use this for initialization
	void Start()
	{
		// LateUpdate and GetCurrentFov use _hud without a null check, so this must run before
		// them.
		_hud = Singleton.nui.hud;
	}

	/// <summary>
	/// Places the camera 2 units behind and 2 above the player and takes the yaw that looks at the
	/// player; LateUpdate does nothing until this has run.
	/// </summary>
	public void RegisterPlayer(Player player)
	{
		_playerTransform = player.transform;
		// If no CharacterController is present, AdjustLineOfSight returns positions unchanged.
		_collisionTester = GetComponent<CharacterController>();
		_player = player;

		transform.position = _playerTransform.position + -_playerTransform.forward*2 + Vector3.up*2;
		_cameraAngleY = Quaternion.LookRotation(_playerTransform.position - transform.position).eulerAngles.y;
		transform.rotation = Quaternion.Euler(_cameraAngleX, _cameraAngleY, 0);

		_playerPosition = _playerTransform.position;
	}

	void UpdateCharacterInfo()
	{
		CharacterState _lastCharacterState = _characterState;

		// Speed 3 with base 6 gives 0.5; any speed above base gives 1.
		_characterRelativeMoveSpeed = Mathf.Clamp01(_player.speed / _player.speedBase);

		bool coveredOut = _player.IsCoveredOut() || _player.IsCoveringOut();
		bool inCover = _player.IsInCover();

		// Priority: dead, then covering out, then in cover, then moving; standing still outside
		// cover uses the CoverIn values.
		if (_player.IsNotAlive())
		{
			_characterState = CharacterState.Stand;
		}
		else if (coveredOut)
		{
			_characterState = CharacterState.Aim;
		}
		else if (inCover)
		{
			_characterState = CharacterState.CoverIn;
		}
		else
		{
			_characterState = _characterRelativeMoveSpeed < 0.001f ? CharacterState.CoverIn : CharacterState.Run;
		}

		// Only a change into or out of ZoomMode snaps the fov; every other change is blended in
		// LateUpdate.
		if (_characterState != _lastCharacterState)
		{
			OnCharacterStateChanged(_lastCharacterState, _characterState);
		}


		PlayerCover playerCover = _player.GetCoverAny() as PlayerCover;
		if (playerCover != null)
		{
			// These write back into the shared tunables: on the Right side rightOffset is positive
			// and angleYOffset negative, and on the other side both signs flip.
			rightOffset.coverIn = Mathf.Abs(rightOffset.coverIn) * (playerCover.side == Cover.Side.Right ? 1 : -1);
			rightOffset.aim	   = Mathf.Abs(rightOffset.aim)    * (playerCover.side == Cover.Side.Right ? 1 : -1);

			angleYOffset = Mathf.Abs(angleYOffset) * -(playerCover.side == Cover.Side.Right ? 1 : -1);

			// The yaw lock and distance cap are reapplied every frame in cover; leaving cover
			// removes both.
			Vector2 constraints = playerCover.GetAngleYConstraints(true);
			SetAngleYLock(true, constraints.x, constraints.y);

			_coverOutDirection = playerCover.CameraForward();

			// LateUpdate aligns the camera to the cover faster the smaller this distance is.
			_distanceToCover = Vector3.Distance(_player.transform.position, playerCover.inside.position);

			_maxDistance = playerCover.cameraMaxDistance;
		}
		else
		{
			_maxDistance = float.MaxValue;
			SetAngleYLock(false);
		}
	}

	private void OnCharacterStateChanged(CharacterState before, CharacterState now)
	{
		if (before == CharacterState.ZoomMode || now == CharacterState.ZoomMode)
		{
			ChangeFovInstant();
		}
	}

	/// <summary>
	/// Skips the blend so the fov matches the new state at once.
	/// </summary>
	public void ChangeFovInstant()
	{
			_fov = GetCurrentFov();
	}

	public void ToggleCamera(bool enabled)
	{
		camera.enabled = enabled;
	}

	// Camera movement in 'LateUpdate' to allow CharacterControllerndle Player movement already updated in 'Update'

	void LateUpdate()
	{

		// While paused the probe is disabled, so AdjustLineOfSight skips the collision sweep.
		if(_collisionTester != null)
			_collisionTester.enabled = !TimeControl.IsPaused();

		if (_playerTransform == null || TimeControl.IsPaused())
		{
			return;
		}

		// Must come before anything that reads _characterState this frame.
		UpdateCharacterInfo();

		bool cameraBeingRotated = _hud.IsCameraBeingRotated();

		// The HUD delta is consumed here even when an automatic turn then discards it.
		Vector2 _deltaAngle			 = _hud.GetCameraRotationDeltaAndReset();
		
		if(_targetedRotation.enabled)
		{
			_deltaAngle = Vector2.zero;
		}

		// Setting 50 with sensivity 0.33 turns one input unit into 0.165 degrees.
		float sensitivityCoeff = Singleton.settings.GetCameraSensitivity() * 0.01f * (Singleton.quality.isTablet ? tabletSensitivityCoeff : 1.0f);
		float deltaAngleX	 = _deltaAngle.x * sensivityX.GetValue(_characterState) * sensitivityCoeff;
		float deltaAngleY	 = _deltaAngle.y * sensivityY.GetValue(_characterState) * sensitivityCoeff;

		// Distance, height and side offset jump in ZoomMode or during the post-enable timer; fov
		// and pitch limits always blend.
		bool noTransition = _characterState == CharacterState.ZoomMode || _onEnableDamping.IsRunning();

		_distance = noTransition ? distance : Mathf.Lerp(_distance, distance, Time.deltaTime * distanceDamping);
		_height =  noTransition ? height : Mathf.Lerp(_height, height, Time.deltaTime * distanceDamping);
		_rightOffset =  noTransition ? rightOffset.GetValue(_characterState) : Mathf.Lerp(_rightOffset, rightOffset.GetValue(_characterState), Time.deltaTime * distanceDamping);
		_fov		 =  Mathf.Lerp(_fov, GetCurrentFov(), Time.deltaTime * fovDamping);
		_minPitchAngle		 =  Mathf.Lerp(_minPitchAngle, minPitchAngle.GetValue(_characterState), Time.deltaTime * pitchAngleClampDamping);
		_maxPitchAngle		 =  Mathf.Lerp(_maxPitchAngle, maxPitchAngle.GetValue(_characterState), Time.deltaTime * pitchAngleClampDamping);
		_pitchHeightModifier =  Mathf.Lerp(_pitchHeightModifier, pitchHeightModifier.GetValue(_characterState), Time.deltaTime * pitchHeightDamping);
		_pitchDistanceModifier =  Mathf.Lerp(_pitchDistanceModifier, pitchDistanceModifier.GetValue(_characterState), Time.deltaTime * pitchHeightDamping);

		_sightAdditionalSpreadCoeff = Mathf.Lerp(_sightAdditionalSpreadCoeff, 1, Time.deltaTime * sightOnShootScaleCoeffDamping);

		// set variables
		float hangForwardAmount = 1;

		// delta1 > 0 means yaw is past _angleYLockTo, and delta2 > 0 means it is below
		// _angleYLockFrom; with the lock off, both bounds are 0.
		float delta1 = Mathf.DeltaAngle(_angleYLockTo, _cameraAngleY);
		float delta2 = Mathf.DeltaAngle(_cameraAngleY, _angleYLockFrom);

		// Предотвращения разворота камеры в противоположную сторону при ограничениях
		if(delta1 <= 0 && deltaAngleX > 0)
		{
			// Inside the bound, one step may overshoot lockTo by at most 10 degrees: 5 degrees
			// away caps the step at 15. This runs whether or not the lock is enabled.
			float limit = Mathf.Abs(delta1)+10;
			if(deltaAngleX > limit) 
			{
				deltaAngleX = limit;
			}
		}

		if(delta2 <= 0 && deltaAngleX < 0)
		{
			// Mirror of the above for turning toward lockFrom.
			float limit = -Mathf.Abs(delta2)-10;
			if(deltaAngleX < limit) 
			{
				deltaAngleX = limit;
			}
		}

		// Предотвращения разворота камеры в противоположную сторону при установке ограничений в "неподходящий" момент.
		if(_angleYLockEnabled && delta1 > 0 && deltaAngleX > 0)
		{
			// Already past the bound, outward turning is scaled by a factor falling from 1 to 0
			// over 10 degrees of overshoot; 4 degrees past gives 0.6. A scaled step above 10 −
			// overshoot is replaced by that amount, unscaled.
			hangForwardAmount = Mathf.Lerp(1, 0, delta1 * 0.1f);

			float limit = (10-Mathf.Abs(delta1));
			if(deltaAngleX * hangForwardAmount > limit)
			{
				deltaAngleX = limit;
				hangForwardAmount = 1;
			}
		}
		else
		if(_angleYLockEnabled && delta2 > 0 && deltaAngleX < 0)
		{
			hangForwardAmount = Mathf.Lerp(1, 0, delta2 * 0.1f);
			
			// Mirror case, where the cap overshoot − 10 is negative.
			float limit = (Mathf.Abs(delta2)-10);
			if(deltaAngleX * hangForwardAmount < limit)
			{
				deltaAngleX = limit;
				hangForwardAmount = 1;
			}
		}

		// Kept to compute currentRotationSpeed below.
		float oldAngleX = _cameraAngleX;
		float oldAngleY = _cameraAngleY;

		_cameraAngleX -= deltaAngleY;
		// Clamped against the smoothed limits, so limit changes between states relax gradually.
		_cameraAngleX = Mathf.Clamp(_cameraAngleX, _minPitchAngle, _maxPitchAngle);

		_cameraAngleY += deltaAngleX * hangForwardAmount;

		if (_angleXLockEnabled)
		{
			_cameraAngleX = Mathf.Clamp(_cameraAngleX, _angleXLockFrom, _angleXLockTo);
		}

		// Yaw outside the lock is eased back only while the user is not rotating.
		if (_angleYLockEnabled && !cameraBeingRotated)
		{
			if (delta1 > 0 || delta2 > 0)
			{
				_cameraAngleY = Mathf.LerpAngle(_cameraAngleY, Mathf.Clamp(_cameraAngleY, _angleYLockFrom, _angleYLockTo), Time.deltaTime * angleConstraintsDamping);
			}
		}

		// calc character angle
		float pivotAngleY = _playerTransform.eulerAngles.y;

		// Cover alignment runs while running or during the post-enable timer, unless the user is
		// rotating. Its speed is 10 × (1 − distance to cover / 10): 4 units gives 6, and at 10
		// units or more it is 0.
		bool phirouetteEnabled = (_characterState == CharacterState.Run || _onEnableDamping.IsRunning()) && !cameraBeingRotated;
		
		if(phirouetteEnabled && _coverOutDirection != Vector3.zero)
		{
			Vector3 coverDir = Quaternion.LookRotation(_coverOutDirection).eulerAngles;

			float correctionSpeed = Mathf.Lerp(0, 10, 1-_distanceToCover / 10);

			_cameraAngleY  = Mathf.LerpAngle(_cameraAngleY, coverDir.y, Time.deltaTime * correctionSpeed);
			_cameraAngleX  = Mathf.LerpAngle(_cameraAngleX, coverDir.x, Time.deltaTime * correctionSpeed);
		}

		if(_targetedRotation.enabled)
		{
			_cameraAngleY = Mathf.Lerp(_cameraAngleY, _targetedRotation.targetAngleY, Time.deltaTime * targetedRotationDamping);
			// During an automatic turn the character's yaw follows the camera, minus angleYOffset.
			pivotAngleY = _cameraAngleY - angleYOffset;

			if(Mathf.Abs(_cameraAngleY - _targetedRotation.targetAngleY) < 0.1f)
			{
				_targetedRotation.enabled = false;
			}
			else if(Mathf.Abs(_cameraAngleY - _targetedRotation.targetAngleY) < 10 && _deltaAngle.sqrMagnitude > 10.01f) // plus some sensitivity for tablets
			{
				// Стоп разворот, если это происходит при активном позиционировании руками.
				_targetedRotation.enabled = false;
			}

			// Beyond the angle checks above, a targeted turn also ends once the horizontal angle
			// to the target grows or falls under 2 degrees; AutoRotate starts lastAngleWithTarget
			// at 180 so the first frame can pass.
			if(_targetedRotation.targetTransform != null)
			{
				Vector3 dirToEnemy = _targetedRotation.targetTransform.position - transform.position;
				
				Vector2 dirToEnemyOnPlane = new Vector2(dirToEnemy.x, dirToEnemy.z);

				// Angle from +Z, signed by the X side; a target along +X gives 90 and one along −X
				// gives −90.
				float angleToEnemy = Vector2.Angle(dirToEnemyOnPlane, Vector2.up) * Mathf.Sign(Vector3.Dot(dirToEnemyOnPlane.normalized, Vector2.right));
				float delta = Mathf.DeltaAngle(_cameraAngleY, angleToEnemy);
				float deltaAbs = Mathf.Abs(delta);

				if(deltaAbs - _targetedRotation.lastAngleWithTarget > 0 || deltaAbs < 2)
				{
					_targetedRotation.enabled = false;
				}
				_targetedRotation.lastAngleWithTarget = deltaAbs;
			}
		}

		// Outside point shooting, Aim and ZoomMode turn the character toward the camera yaw minus
		// angleYOffset.
		if(_characterState == CharacterState.Aim || _characterState == CharacterState.ZoomMode)
		{
			if(!_player.isPointShooting)
			{
				pivotAngleY = Mathf.LerpAngle(pivotAngleY, _cameraAngleY - angleYOffset, Time.deltaTime * characterRotationDamping);
			}
		}

		Vector3 newPlayerAngles = _playerTransform.rotation.eulerAngles;
		newPlayerAngles.y = pivotAngleY;

		Vector3 newCameraAngles = transform.rotation.eulerAngles;
		newCameraAngles.y = _cameraAngleY;
		newCameraAngles.x = _cameraAngleX;
		newCameraAngles.z = 0;

		// Degrees per second of this frame's pitch and yaw change, measured before flinch.
		currentRotationSpeed.x = (_cameraAngleX - oldAngleX) / Time.deltaTime;
		currentRotationSpeed.y = (_cameraAngleY - oldAngleY) / Time.deltaTime;

		if(_flinchTimer != null)
		{
			float progress = _flinchTimer.Progress();
			// Weight rises to 1 over the first 10% of the timer and then falls back to 0; progress
			// 0.55 gives 0.5. Flinch touches only this frame's rotation, not _cameraAngleX/Y, so
			// it does not accumulate.
			float coeff = (progress < 0.1f) ? (progress / 0.1f) : Mathf.Lerp(1, 0, (progress-0.1f)/(1-0.1f));
			newCameraAngles += _flinchAngles*coeff;
			if(!_flinchTimer.IsRunning()) _flinchTimer = null;
		}

		// With modifier 0.5 and pitch 30, height scales by about 1.17; height uses the signed
		// pitch, distance its absolute value.
		float normedAngle = Util.NormAngle(newCameraAngles.x)/90;
		float heightModifier = 1 + _pitchHeightModifier*normedAngle;
		float distanceModifier = 1 + _pitchDistanceModifier*Mathf.Abs(normedAngle);

		if(_onEnableDamping.IsRunning())
		{
			// Rotation is limited to onEnableSmoothedRotationSpeed degrees per second while the
			// post-enable timer runs.
			transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.Euler(newCameraAngles), Time.deltaTime * onEnableSmoothedRotationSpeed);
		}
		else
		{
			transform.eulerAngles = newCameraAngles;
		}

		// In cover the anchor follows the cover's outside point instead of the player.
		_playerPosition = Vector3.Lerp(_playerPosition, _player.IsInCoverAny() ? _player.GetCoverAny().outside.position : _playerTransform.position, Time.deltaTime * playerPositionDamping);

		// calc target point
		Vector3 target = _playerPosition + _playerTransform.TransformDirection(targetCenterOffset) + transform.right*_rightOffset; 

		// The pull-back direction is flattened to horizontal, so pitch never shortens the
		// distance; height is added separately.
		Vector3 normalized = Util.ZeroY(-transform.forward).normalized;
		Vector3 newPosition = target;
		newPosition += Vector3.up * _height * heightModifier;
		newPosition += normalized * _distance * distanceModifier;
		
		// Shake is added after the collision sweep.
		newPosition = AdjustLineOfSight(newPosition);

		if(_shakingTimer != null)
		{
			// Amplitude decays as (1 − progress)^decrease, so decrease 3 leaves 1/8 at half time;
			// the sine phase uses elapsed time.
			float shakingCurrentAmplitude = _shakingAmplitude * Mathf.Pow(1-_shakingTimer.Progress(), _shakingDecrease);
			newPosition += transform.TransformDirection(_shakingDir) * shakingCurrentAmplitude * Mathf.Sin(_shakingFrequency*(_shakingTimer.TotalTime()-_shakingTimer.LeftTime()));
			if(!_shakingTimer.IsRunning())_shakingTimer = null;
		}

		// move
		if((transform.position - newPosition).sqrMagnitude > maxMovementDampingDistance * maxMovementDampingDistance)
		{
			_moveDampingEnabledCountdownTimer.Reset();
		}

		// Priority: post-enable speed cap, then collision damping, otherwise snap to the target.
		if(_onEnableDamping.IsRunning())
		{
			transform.position = Vector3.MoveTowards(transform.position, newPosition, Time.deltaTime * onEnableSmoothedMoveSpeed);
		}
		else if (_moveDampingEnabledCountdownTimer.IsRunning())
		{
			float extraCoeff = 1+_moveDampingEnabledCountdownTimer.Progress() * 5;
			transform.position = Vector3.Lerp(transform.position, newPosition, Time.deltaTime * collidedMovementDamping * extraCoeff);
		}
		else
		{
			transform.position = newPosition;
		}

		camera.fieldOfView = _fov;
	}

	void OnEnable()
	{
		// Starts from the camera's current fov so enabling causes no jump.
		_fov = camera.fieldOfView;

		_onEnableDamping.Run(0.5f);
		if(_playerTransform != null)
		{
			_playerPosition = _playerTransform.position;
		}
	}

	/// <summary>
	/// Degrees per second, written in each active LateUpdate.
	/// </summary>
	public Vector2 currentRotationSpeed = Vector2.zero;

	private void OnDestroy()
	{
		instance = null;
	}

	// for debug only: 180 * sign
	public void AutoRotate180()
	{
		Vector3 targetOldPos = transform.forward; 

		Vector3 x = _playerTransform.position;

		float angle = 180;

		AutoRotate(180 * Mathf.Sign(angle), null);
	}

	public void AutoRotate(float angle, Transform target)
	{
		// Ignored while a turn is already active.
		if(_targetedRotation.enabled) return;

		_targetedRotation.targetTransform = target;

		// LateUpdate moves toward this with Mathf.Lerp, not LerpAngle, so the turn covers the
		// given number of degrees rather than the shortest way.
		_targetedRotation.targetAngleY = _cameraAngleY + angle;
		_targetedRotation.lastAngleWithTarget = 180;
		_targetedRotation.enabled = true;
	}

	/// <summary>
	/// Sweeps the probe with CharacterController.Move from one unit above the player's feet toward
	/// the requested position; Move stops at colliders, and the stop point is returned.
	/// </summary>
	Vector3 AdjustLineOfSight(Vector3 newPosition)
	{
		if( _collisionTester != null  && _collisionTester.enabled)
		{
			// The probe shares this object's transform, so the camera position is saved and put
			// back; LateUpdate applies the result afterward.
			Vector3 oldTransformPosition = _collisionTester.transform.position;

			Vector3 anchor = _playerTransform.position + Vector3.up;

			_collisionTester.transform.position = anchor;

 			Vector3 anchorToNewRelative = newPosition - anchor;
			_collisionTester.Move(anchorToNewRelative);

			Vector3 newTransformPosition = _collisionTester.transform.position;

			// Reset all to original position
			_collisionTester.transform.position = transform.position;
			_collisionTester.Move(newTransformPosition - _collisionTester.transform.position); // this is needed to reset CharacterController state 

			Vector3 resultTransform = _collisionTester.transform.position;

			_collisionTester.transform.position = oldTransformPosition;

			// An exact comparison: any change, however small, starts collision damping.
			if(resultTransform != newPosition)
			{
				_moveDampingEnabledCountdownTimer.Run(collidedMovementDampingDuration);
			}

			return resultTransform;
		}

	 	return newPosition;
	}

	public void OnWeaponShot()
	{
		_sightAdditionalSpreadCoeff = sightOnShootScaleCoeff;
	}

	public void OnExplosion(Vector3 epicenter)
	{
		OnExplosion(epicenter, 1);
	}

	public void OnExplosion(Vector3 epicenter, float power)
	{
		// Shake parameters blend by distance: amplitude 0.3 and frequency 40 at the epicenter,
		// 0.03 and 120 at 25 units or more; 12.5 units gives 0.165 and 80.
		float distance = (epicenter - transform.position).magnitude;
		
		float distanceCoeff = Mathf.Clamp01(distance / 25);

		float amplitudeClose = 0.3f;
		float frequencyClose = 40;
		
		float amplitudeFar = 0.03f;
		float frequencyFar = 120;

		float amplitude = amplitudeClose*(1-distanceCoeff) + amplitudeFar*distanceCoeff;
		float frequency = frequencyClose*(1-distanceCoeff) + frequencyFar*distanceCoeff;
		
		Shake(0.5f, amplitude*power, frequency, 3);
	}

	public void Shake(float time, float amplitude, float frequency, float decrease)
	{
		// A random, unnormalized direction in the camera's XY plane, with each component in −1..1.
		Shake(new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), 0), time, amplitude, frequency, decrease);
	}

	public void Shake(Vector3 dir, float time, float amplitude, float frequency, float decrease)
	{
		// A new shake replaces any running one, and a new flinch does the same.
		_shakingTimer = new CountdownTimer(time);
		_shakingAmplitude = amplitude;
		_shakingFrequency = frequency;
		_shakingDecrease = decrease;
		_shakingDir = dir;
	}

	public void Flinch(float time, Vector3 angles)
	{
		_flinchTimer = new CountdownTimer(time);
		_flinchAngles = angles;
	}

	public void SetAngleYLock(bool enabled)
	{
		// The 0, 0 bounds still feed the step limiter in LateUpdate.
		SetAngleYLock(enabled, 0, 0);
	}

	public void SetAngleXLock(bool enabled, float angleXFrom, float angleXTo)
	{
		// X bounds are stored as given, while Y bounds are normalized with Util.NormAngle.
		_angleXLockEnabled = enabled;
		_angleXLockFrom = angleXFrom;
		_angleXLockTo = angleXTo;
	}

	public void SetAngleYLock(bool enabled, float angleYFrom, float angleYTo)
	{
		_angleYLockEnabled = enabled;
		_angleYLockFrom = Util.NormAngle(angleYFrom);
		_angleYLockTo = Util.NormAngle(angleYTo);
	}

	public void FallOnGround()
	{
		// Disabling stops LateUpdate. The camera becomes a physics body: probe removed, ragdoll
		// layer, sphere collider, and a rigidbody of mass 10 with random spin.
		enabled = false;

		if(_collisionTester != null)
		{
			Destroy(_collisionTester);
		}
		gameObject.layer = Const.LayerRagdoll;
		SphereCollider collider = gameObject.AddComponent<SphereCollider>();
		Rigidbody ragdollRigidBody = Util.GetOrAddComponent<Rigidbody>(gameObject);

		ragdollRigidBody.mass = 10;
		ragdollRigidBody.angularVelocity = new Vector3(0.2f, UnityEngine.Random.Range(-0.4f, 0.4f), UnityEngine.Random.Range(-1.0f, 1.0f));
		ragdollRigidBody.angularDrag = 2.4f;

	}

	public void ShowHitFeedback(int numRays, float time)
	{
		_numFeedbackRays = numRays;
		_feedbackStartRealTime = TimeControl.realTime;
		// Duration is at least 0.01 s.
		_feedbackDuration = time > 0.01f ? time : 0.01f;
	}

	/// <summary>
	/// Ray count is 3 + truncated damageRate × 4; damageRate 0.6 gives 5.
	/// </summary>
	public void ShowHitFeedback(float damageRate, float time)
	{
		// minimum 3 lines, maximum 7 lines
		ShowHitFeedback(3 + (int)(Mathf.Clamp01(damageRate)*4), time);
	}
}
