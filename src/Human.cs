/*
 * Drives a humanoid character's cover, reload, grenade-throw, stun and jump behaviour on top of
 * Character, using two state machines: the inherited body machine `states` and an upper-body
 * machine `upperStates` for reloading and throwing. Both machines share the OnEnter, OnUpdate and
 * OnLeave callbacks, so each callback tests the state's type rather than which machine sent it.
 * Animator callbacks on the base and second layers advance both machines, match the root to cover
 * positions and release held grenades. After animation, LateUpdate bends the spine and chest of
 * non-player characters toward `shootingTo`, and the resulting blend weights decide when
 * CanActuallyShoot allows firing.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Implements IShooter by handing the weapon code the aim point, the muzzles and a readiness check
/// (CanActuallyShoot, IsActuallyShooting).
/// </summary>
public class Human : Character, IShooter
{
  /// <summary>
  /// Each event starts with an empty handler, so it can be raised without a null check.
  /// </summary>
  public event Action<Character> onReloadingFinished = (a) => { };
  public event Action<Character> onCoverStateChange = (a) => { };
  public event Action<Character> onWeaponShot = (a) => { };

  /// <summary>
  /// These values are written to the animator's "action" integer by StartAnimatorAction, so
  /// ChangeWeapon through Pain count up from 2 to 7. FinishAnimatorAction resets it to 0, and the
  /// Feared state and the Stun transition set it to -1.
  /// </summary>
  protected enum AnimatorActions
  {
    Reload = 1,
    ChangeWeapon, Throw, Stun, Fear, Win, Pain
  }

  /// <summary>
  /// Sent to the animator's "enterDirection" integer; EnterDirectionFromAngle picks a value from
  /// the approach angle while moving to a cover.
  /// </summary>
  private enum CoverEnterDirection
  {
    Right = 1,
    FrontBack = 2,
    Left = 3
  }

  protected class UpperNone : UpperState { }

  /// <summary>
  /// Specify maps a plain Staying state to Standing, so a generic stand request becomes this
  /// Human-specific state.
  /// </summary>
  protected class Standing : Staying { }
  /// <summary>
  /// The cover may be left null when the state is planned; OnEnter then fills it from the previous
  /// state's cover.
  /// </summary>
  protected class CoverAny : Staying { public Cover cover; }

  protected class CoveredIn : CoverAny { }
  protected class CoveredOut : CoverAny { }
  protected class CoveringIn : CoverAny { }
  protected class CoveringOut : CoverAny { }
  /// <summary>
  /// Walks toward the cover's inside point; GetCoverAny reports this target cover while on the way.
  /// </summary>
  protected class MovingToCover : Moving {
    public Cover cover;
    public MovingToCover(Cover cover) : base(cover.inside.position) { this.cover = cover; }
  }

  /// <summary>
  /// The mode picks the duration and the animator action in OnEnter. oldCover keeps the last cover
  /// from the history, so GetCoverAny still returns it while the character is stunned.
  /// </summary>
  protected class Stunned : Staying {
    public enum Mode
    {
      Stun, Pain
    }
    public Mode mode;
    public Cover oldCover;
    public Stunned(Mode mode) { this.mode = mode; }
  }

  protected class Firing : UpperState { }
  /// <summary>
  /// Set when the reload is cut short by leaving CoveredIn; OnLeave of Reloading then skips a
  /// second OnReloadCompleted.
  /// </summary>
  protected class Reloading : UpperState { public bool settled; }
  /// <summary>
  /// `to` is the landing point. `thrown` turns true once ActuallyThrow releases the grenade.
  /// preThrownProjectile is the inert grenade held in the right hand until release.
  /// </summary>
  protected class Throwing : UpperState
  {
    public Vector3 to;
    public bool thrown = false;
    public GameObject preThrownProjectile;

    public Throwing(Vector3 to) { this.to = to; }
  }

  /// <summary>
  /// Hashes are computed once per type. The strings must match animator parameter names, state
  /// names or tags exactly, or the lookups silently miss.
  /// </summary>
  private static int _actionHash = Animator.StringToHash("action");
  private static int _aimingPlaceDistanceHash = Animator.StringToHash("aimingPlaceDistance");
  private static int _coveredInHash = Animator.StringToHash("CoveredIn");
  private static int _coveredOutHash = Animator.StringToHash("CoveredOut");
  private static int _distanceToCoverHash = Animator.StringToHash("distanceToCover");
  private static int _enterDirectionHash = Animator.StringToHash("enterDirection");
  private static int _fearedHash = Animator.StringToHash("Feared");
  private static int _isAimingHash = Animator.StringToHash("isAiming");
  private static int _isAimingPlaceLowHash = Animator.StringToHash("isAimingPlaceLow");
  private static int _isCoveredHash = Animator.StringToHash("isCovered");
  private static int _isCoverLowHash = Animator.StringToHash("isCoverLow");
  private static int _isCoverNakedHash = Animator.StringToHash("isCoverNaked");
  private static int _isCoverRightHash = Animator.StringToHash("isCoverRight");
  private static int _jumpHash = Animator.StringToHash("jump");
  private static int _jumpingEndHash = Animator.StringToHash("Jumping.End");
  private static int _jumpingMiddleHash = Animator.StringToHash("Jumping.Middle");
  private static int _jumpingStartHash = Animator.StringToHash("Jumping.Start");
  private static int _jumpRangeHash = Animator.StringToHash("jumpRange");
  private static int _makeShotHash = Animator.StringToHash("makeShot");
  private static int _matchCoverOutHash = Animator.StringToHash("MatchCoverOut");
  private static int _randomPercentHash = Animator.StringToHash("randomPercent");
  private static int _reloadedHash = Animator.StringToHash("reloaded");
  private static int _returningInCoverHash = Animator.StringToHash("ReturningInCover");
  private static int _shootingHash = Animator.StringToHash("Shooting");
  private static int _stunHash = Animator.StringToHash("Stun");
  private static int _takingCoverHash = Animator.StringToHash("TakingCover");
  private static int _wasThrownHash = Animator.StringToHash("WasThrown");
  private static int _winHash = Animator.StringToHash("Win");

  public HumanInventory inventory { get; private set; }
  public HumanWeapon humanWeapon { get; private set; }

  protected List<Cover> covers;

  /// <summary>
  /// Upper-body machine, running alongside the body machine `states`; upperState is always its
  /// current state.
  /// </summary>
  protected StateMachine<UpperState> upperStates { get; private set; }
  protected UpperState upperState { get { return upperStates.current; } }
  /// <summary>
  /// wantToShoot drives the procedural aiming weights, and isShooting together with
  /// CanActuallyShoot decides IsActuallyShooting.
  /// </summary>
  public bool wantToShoot { get; protected set; }
  protected bool wantToReload { get; private set; }
  protected bool isShooting { get; set; }
  public Vector3 shootingTo { get; protected set; }
  public GameObject shootingToObject { get; protected set; }
  public Character shootingToCharacter { get; protected set; }

  protected float _aimingIKWeight = 0.0f;

  /// <summary>
  /// Reset to float.MaxValue in every full update and measured only while moving to a cover, so the
  /// animator sees a huge distance otherwise.
  /// </summary>
  private float _distanceToCover = float.MaxValue;

  // for the procedural animation
  public float procAimingAnimWeightV { get { return _procAimingAnimWeightV; } }
  /// <summary>
  /// Blend weights in the range 0 to 1: the H weight scales the yaw bone rotation, and the V weight
  /// scales the pitch rotation, which is raised only when firing out of cover or throwing.
  /// </summary>
  public float procAimingAnimWeightH { get { return _procAimingAnimWeightH; } }

  private float _procAimingAnimWeightV = 0;
  private float _procAimingAnimWeightH = 0;

  /// <summary>
  /// The angles from the last computed frame; while the character shoots in place or throws, the
  /// bones reuse them instead of re-aiming.
  /// </summary>
  private float _lastSpineAngleV = 0, _lastSpineAngleH = 0;
  private float _lastChestAngleV = 0, _lastChestAngleH = 0;

  private Transform _spine, _chest;

  /// <summary>
  /// Recomputed every LateUpdate from the blend weights; CanActuallyShoot returns it.
  /// </summary>
  private bool procAimingReadyToShoot = false;

  private Cover _currentCover = null;

  protected override void Awake()
  {
    base.Awake();

    // Created here so that Init, which calls humanWeapon.Init, always finds it.
    humanWeapon = Util.GetOrAddComponent<HumanWeapon>(gameObject);
  }

  public override void Init(Hive.EnemyInfo newEnemyInfo)
  {
    // Set before base.Init, so it is already in place when the base initialisation runs.
    _movementType = MovementType.AgentAnimator;

    base.Init(newEnemyInfo);
    LogTo("Char.Human");

    inventory = Util.GetOrAddComponent<HumanInventory>(gameObject);
    humanWeapon.Init();

    // Shares the body machine's callbacks; the Specify wrapper casts the result back to
    // UpperState, so Specify must return an UpperState for any upper state passed in.
    upperStates = new StateMachine<UpperState>(new UpperNone(), OnEnter, OnUpdate, OnLeave,
      s => (UpperState) Specify(s));

    gizmoText += c => upperState is UpperNone ? "" : Util.ToStringShort(upperState);
    gizmoSelected += c => "u-plan: " + upperStates.planStr;
    gizmoSelected += c => "u-history: " + upperStates.historyStr;
  }

  protected override void Start()
  {
    // The rig must contain bones with exactly these names, since the procedural aiming rotates
    // them every LateUpdate.
    GameObject spine = Util.FindChildInHierarchy(this, "spine_Bone");
    _spine = spine.transform;

    GameObject chest = Util.FindChildInHierarchy(this, "chest_Bone");
    _chest = chest.transform;

    base.Start();
  }

  protected override void Update()
  {
    // The upper machine ticks before the body machine on each frame.
    upperStates.Update();
    base.Update();
  }

  /// <summary>
  /// Counts as shooting when either the first or the second animator layer plays an animation
  /// tagged "Shooting".
  /// </summary>
  private bool IsDuringShooting()
  {
    return _animatorHelper.IsFirstLayerPlayingAnimWithTag(_shootingHash)
      || _animatorHelper.IsSecondLayerPlayingAnimWithTag(_shootingHash);
  }

  /// <summary>
  /// Turns the bone around the axis Cross(-right, up) by the angle between world up and the bone's
  /// -right axis, scaled by the average of the two aiming weights; at full weights -right ends up
  /// along world up.
  /// </summary>
  private void MakeBoneOrthogonalToGround(Transform bone)
  {
    Vector3 bonePosition = bone.position;
    Vector3 boneZ = bone.forward;
    Vector3 boneX = -bone.right;
    Vector3 boneY = -bone.up;

    Vector3 groundNormal = Vector3.up;

    Vector3 axisOfRotation = Vector3.Cross(boneX, groundNormal);
    axisOfRotation.Normalize();

    float angle = Firearm.GetAngle(groundNormal, boneX, axisOfRotation);

    bone.Rotate(axisOfRotation, -angle * (_procAimingAnimWeightV + _procAimingAnimWeightH)/2, Space.World);
  }

  /// <summary>
  /// Projects the target direction onto the plane of the barrel's right and down axes and measures
  /// its angle from the down axis around the barrel's forward axis. In read mode the cached angle
  /// is reused. The bone then turns about its -right axis by that angle times yawFactor times the H
  /// weight.
  /// </summary>
  private void YawBone(Transform barrel, Transform bone, float yawFactor, bool lastAngleReadMode, ref float lastAngleH)
  {
    Vector3 bonePosition = bone.position;
    Vector3 boneZ = bone.forward;
    Vector3 boneX = -bone.right;
    Vector3 boneY = -bone.up;

    if (!lastAngleReadMode) {
      Vector3 weaponPosition = barrel.position;
      Vector3 weaponX = barrel.right;
      Vector3 weaponZ = barrel.forward;
      Vector3 weaponY = -barrel.up;

      Vector3 dirToTarget = shootingTo - barrel.position;
      Vector3 dir = dirToTarget.normalized;

      Vector3 weaponDir = weaponX * Vector3.Dot(weaponX, dir) + weaponY * Vector3.Dot(weaponY, dir);
      weaponDir.Normalize();

      lastAngleH = Firearm.GetAngle(weaponDir, weaponY, weaponZ);

      // In cover the yaw is capped at 45 degrees and the whole body turns at 180 degrees per
      // second instead. For example, at 60 degrees with deltaTime 0.02 the angle is capped to 45,
      // the body turns -3.6 degrees, and the bones use 41.4.
      if (state is CoverAny && Mathf.Abs(lastAngleH) > 45.0f) {
        lastAngleH = Mathf.Sign(lastAngleH) * 45.0f;
        // turn the character
        float toTurn = -Mathf.Sign(lastAngleH) * 180 * Time.deltaTime;
        transform.Rotate(Vector3.up, toTurn);
        lastAngleH += toTurn;
      }
    }

    bone.Rotate(boneX, -lastAngleH * yawFactor * _procAimingAnimWeightH, Space.World);
  }

  /// <summary>
  /// Same projection as YawBone but onto the barrel's forward/down plane, measured around the
  /// barrel's right axis. The angle is capped at ±45 degrees in every state, and the bone turns
  /// about its forward axis scaled by the V weight.
  /// </summary>
  private void PitchBone(Transform barrel, Transform bone, float pitchFactor, bool lastAngleReadMode, ref float lastAngleV)
  {
    Vector3 bonePosition = bone.position;
    Vector3 boneZ = bone.forward;
    Vector3 boneX = -bone.right;
    Vector3 boneY = -bone.up;

    if (!lastAngleReadMode) {
      Vector3 weaponPosition = barrel.position;
      Vector3 weaponX = barrel.right;
      Vector3 weaponZ = barrel.forward;
      Vector3 weaponY = -barrel.up;

      Vector3 dirToTarget = shootingTo - barrel.position;
      Vector3 dir = dirToTarget.normalized;

      Vector3 weaponDir = weaponZ * Vector3.Dot(weaponZ, dir) + weaponY * Vector3.Dot(weaponY, dir);
      weaponDir.Normalize();

      lastAngleV = Firearm.GetAngle(weaponDir, weaponY, weaponX);

      if (Mathf.Abs(lastAngleV) > 45.0f) {
        lastAngleV = Math.Sign(lastAngleV) * 45.0f;
      }
    }

    bone.Rotate(boneZ, -lastAngleV * pitchFactor * _procAimingAnimWeightV, Space.World);
  }

  /// <summary>
  /// Projects world up onto the bone's -right/forward plane and turns the bone about its -up axis
  /// until its -right axis lines up with that projection, undoing roll added by the yaw and pitch
  /// steps.
  /// </summary>
  private void ReduceRoll(Transform bone)
  {
    Vector3 bonePosition = bone.position;
    Vector3 boneZ = bone.forward;
    Vector3 boneX = -bone.right;
    Vector3 boneY = -bone.up;

    Vector3 characterDir = boneX * Vector3.Dot(boneX, Vector3.up) + boneZ * Vector3.Dot(boneZ, Vector3.up);
    characterDir.Normalize();

    float angle = Firearm.GetAngle(characterDir, boneX, boneY);

    bone.Rotate(boneY, -angle, Space.World);
  }

  /// <summary>
  /// Runs after the animator pose each frame: eases the two weights, bends spine and chest toward
  /// shootingTo, then decides whether the aim is settled enough to shoot.
  /// </summary>
  private void UpdateProceduralAimingAnimation()
  {
    // Only bots predict grenade throws, and only while the second animator layer has some weight.
    bool willThrowGrenade = this is Bot && (this as Bot).WillThrowGrenade() && (_animatorHelper.secondLayerWeight > 0);
    bool wantToTakeWeaponIn = wantToShoot || willThrowGrenade;
    // Reads as (wantToShoot && CoveredOut) || willThrowGrenade: pitching the weapon out is only
    // wanted when firing out of cover or throwing.
    bool wantToTakeWeaponOut = wantToShoot && state is CoveredOut || willThrowGrenade;

    // Weights rise at 5 per second and fall at 10 per second, so a full raise takes 0.2 s and a
    // full drop 0.1 s.
    _procAimingAnimWeightV = Mathf.MoveTowards(_procAimingAnimWeightV, wantToTakeWeaponOut ? 1.0f : 0.0f,
      (wantToTakeWeaponOut ? 5.0f : 10.0f) * Time.deltaTime);
    _procAimingAnimWeightH = Mathf.MoveTowards(_procAimingAnimWeightH, wantToTakeWeaponIn ? 1.0f : 0.0f,
      (wantToTakeWeaponIn ? 5.0f : 10.0f) * Time.deltaTime);

    if (_procAimingAnimWeightH > 0.0f || _procAimingAnimWeightV > 0.0f) {
      if (humanWeapon) {
        bool aiming = IsDuringShooting();
        bool moving = IsMoving();

        // Both bones aim from the first barrel's muzzle of the current weapon.
        Transform muzzle = GetMuzzle(inventory.weapon, 0);

        // Read mode (reuse the cached angle) applies while a shooting animation plays without
        // movement, or when a grenade throw is coming, so the pose holds still during the shot.
        if (_procAimingAnimWeightH > 0.0f && state is Alive) // if aiming and not dying
          YawBone(muzzle, _spine, 0.5f, aiming && !moving || willThrowGrenade, ref _lastSpineAngleH);

        if (_procAimingAnimWeightV > 0.0f && state is Alive) // if aiming and not dying
          PitchBone(muzzle, _spine, 0.5f, aiming && !moving || willThrowGrenade, ref _lastSpineAngleV);

        // Spine first with half strength, then chest with full strength, each with its own cached
        // angles and a roll correction right after.
        ReduceRoll(_spine);

        if (_procAimingAnimWeightH > 0.0f && state is Alive) // if aiming and not dying
          YawBone(muzzle, _chest, 1, aiming && !moving || willThrowGrenade, ref _lastChestAngleH);

        if (_procAimingAnimWeightV > 0.0f && state is Alive) // if aiming and not dying
          PitchBone(muzzle, _chest, 1, aiming && !moving || willThrowGrenade, ref _lastChestAngleV);

        ReduceRoll(_chest);
      }
    }

    // Each wanted weight must reach 0.9 before firing. For example, shooting from CoveredIn needs
    // only the H weight, which climbs from 0 to 0.9 in 0.18 s.
    procAimingReadyToShoot =
      (!wantToTakeWeaponIn || _procAimingAnimWeightH >= 0.9f) &&
      (!wantToTakeWeaponOut || _procAimingAnimWeightV >= 0.9f);
  }

  protected override void LateUpdate()
  {
    // Players are skipped; running in LateUpdate lets the bone rotations override the animator's
    // pose for this frame.
    if (!(this is Player))
      UpdateProceduralAimingAnimation();

    base.LateUpdate();
  }

  /// <summary>
  /// The exact type check leaves Staying subclasses untouched and only swaps a plain Staying.
  /// </summary>
  protected override CharState Specify(CharState state)
  {
    if (state.GetType() == typeof(Staying))
      return new Standing();

    return base.Specify(state);
  }

  /// <summary>
  /// Called for both body and upper states, so body and upper cases sit side by side.
  /// </summary>
  protected override void OnEnter(CharState state)
  {
    // Dying or leaving life cancels any upper-body action.
    if (state is NotAlive) {
      if (!(upperState is UpperNone))
        upperStates.Change(new UpperNone());
    }

    CoverAny coverAny = state as CoverAny;

    // A cover state planned without a cover takes it from the previous state, e.g. CoveringIn
    // after MovingToCover inherits the target cover.
    if (coverAny != null && coverAny.cover == null) {
      Cover cover = GetCoverAny(states.previous);
      coverAny.cover = cover;
    }

    if (state is Reloading) {
      inventory.weapon.OnReloadBegins();
      StartAnimatorAction(AnimatorActions.Reload);
    }

    if (state is Throwing) {
      StartAnimatorAction(AnimatorActions.Throw);
    }

    Stunned stunned = state as Stunned;
    if (stunned != null) {
      bool nowStunned = stunned.mode == Stunned.Mode.Stun;
      // A real stun lasts lastDamageInfo.stunTime; a pain flinch lasts a fixed 0.5 s.
      stunned.duration = nowStunned ? lastDamageInfo.stunTime : 0.5f;
      // Takes the cover of the first state in states.xhistory that has one, so the character can
      // be returned to it.
      stunned.oldCover = GetCoverAny(states.xhistory.FirstOrDefault(s => GetCoverAny(s) != null));

      StartAnimatorAction(nowStunned ? AnimatorActions.Stun : AnimatorActions.Pain);
    }

    // Runs after the Throw action is started, attaching the inert grenade to the hand.
    if (state is Throwing) {
      PreThrow();
    }

    if (state is CoverAny)
      onCoverStateChange(this);

    // While jumping the character cannot die, and it does not move until the animator reaches the
    // jump's middle; jumpRange starts at float.MaxValue.
    if (state is Jumping) {
      _dyingEnabled = false;

      Jumping jumping = state as Jumping;

      jumping.move = false;
      transform.forward = Util.ZeroY(jumping.to - transform.position);
      _animator.SetBool(_jumpHash, true);
      _animator.SetFloat(_jumpRangeHash, float.MaxValue);
    }

    base.OnEnter(state);
  }

  protected override void OnUpdate(CharState state)
  {
    // An empty clip on a weapon with a positive clip size requests a reload automatically.
    if (inventory.weapon != null && inventory.weapon.GetAmmoClipSize() > 0 && inventory.weapon.GetAmmoInClip() == 0)
      WantToReload();

    // Reloading only starts from CoveredIn: from CoveredOut the character first covers in, and a
    // later update begins the Reloading upper state.
    if (wantToReload && state is CoveredOut) {
      CoverIn();
      return;
    }
    if (wantToReload && state is CoveredIn && !IsReloading()) {
      wantToReload = false;
      upperStates.Change(new Reloading());
      return;
    }

    // Stuns end when their duration has fully elapsed.
    if (state is Stunned && (state.progress >= 1.0f))
      states.Done();

    if (state is FullState) {
      _distanceToCover = float.MaxValue;
      float angle = 0.0f;

      MovingToCover moveToCover = state as MovingToCover;
      if (moveToCover != null) {
        // Distance and angle to the cover are only measured while moving to it; otherwise they
        // stay at MaxValue and 0.
        _distanceToCover = Vector3.Distance(transform.position, moveToCover.cover.inside.position);
        angle = Util.SignedAngleXZ(moveToCover.cover.inside.forward, transform.forward);
      }

      _animator.SetBool(_isCoveredHash, IsInCoverAny());

      Cover coverAny = GetCoverAny();
      if (coverAny != null) {
        _animator.SetBool(_isCoverNakedHash, !coverAny.IsCovered());
        _animator.SetBool(_isCoverLowHash, coverAny.IsSittingIn());
        _animator.SetBool(_isCoverRightHash, coverAny.side == Cover.Side.Right);
        _animator.SetBool(_isAimingPlaceLowHash, coverAny.IsSittingOut());
        _animator.SetInteger(_aimingPlaceDistanceHash, coverAny.OutRangeAsInt());

        // When the tracked cover changes to a cover whose destructible list is empty, it is
        // remembered and onCurrentCoverDestroyed is raised if anyone listens.
        if (_currentCover != coverAny && coverAny != null && coverAny.GetDestructibles().Count == 0) {
          _currentCover = coverAny;
          if (onCurrentCoverDestroyed != null)
            onCurrentCoverDestroyed(this);
        }
      }

      // Aiming in the animator means covering out, covered out, or moving while wanting to shoot.
      _animator.SetBool(_isAimingHash, state is CoveringOut || state is CoveredOut || state is Moving && wantToShoot);
      _animator.SetFloat(_distanceToCoverHash, _distanceToCover);
      _animator.SetInteger(_enterDirectionHash, (int) EnterDirectionFromAngle(angle));
      _animator.SetBool(_makeShotHash, inventory.weapon ? inventory.weapon.IsShooting() : false);
      // Bots animate at their speed divided by 5.5, clamped to 0.5 to 1: speed 4.4 gives 0.8,
      // speed 2 gives 0.36, which is raised to 0.5.
      _animator.speed = state is Moving && this is Bot ? Mathf.Clamp(((Bot) this).data.speed / 5.5f, 0.5f, 1.0f) : 1.0f;
    }

    if (state is Jumping) {
      Jumping jumping = state as Jumping;

      // While waiting for the jump animation, the jump bool is cleared so it fires once, and the
      // camera flinches on each update.
      if (jumping.state == Jumping.State.WaitForStart) {
        _animator.SetBool(_jumpHash, false);
        Scene.Camera.Flinch(0.4f, new Vector3(Util.Range(-1, 1), Util.Range(-1, 1), 0));
      }

      if (jumping.state == Jumping.State.WaitForStart) {
        // The flight starts once the base layer is in Jumping.Middle, or is in Jumping.Start and
        // already transitioning out.
        if (_animator.GetCurrentAnimatorStateInfo(_animatorHelper.baseLayerIndex).nameHash == _jumpingMiddleHash ||
            _animator.GetCurrentAnimatorStateInfo(_animatorHelper.baseLayerIndex).nameHash == _jumpingStartHash && _animator.IsInTransition(_animatorHelper.baseLayerIndex)) {
          jumping.state = Jumping.State.Middle;
          jumping.move = true;

          // Ballistic launch with triple gravity: 5.5 units per second along the jump direction
          // plus an upward speed of half the flight time times gravity. A jump 11 units long takes
          // 2 s, launches upward at about 29.4, and sets the state's duration to now plus 2 s.
          jumping.gravity = Physics.gravity.y * 3.0f;

          Vector3 from = transform.position;
          Vector3 delta = (jumping.to - from);

          float gravityVelocity = delta.magnitude / 2 / 5.5f * -jumping.gravity;
          jumping.velocity = 5.5f * delta.normalized + gravityVelocity * Vector3.up;
          state.duration = state.time + delta.magnitude / 5.5f;
        }
      }

      if (jumping.state == Jumping.State.Middle) {
        // jumpRange is the remaining distance, made negative in the second half of the flight
        // while still below the landing height.
        _animator.SetFloat(_jumpRangeHash, Vector3.Distance(transform.position, jumping.to) * (state.progress > 0.5f && transform.position.y < jumping.to.y ? -1 : 1));

        // At the end of the flight time the character is snapped exactly onto the landing point.
        if (state.progress >= 1.0f) {
          jumping.move = false;
          transform.position = jumping.to;
        }
      }

      if (jumping.state == Jumping.State.Middle) {
        // On reaching Jumping.End, the root is matched to the landing point over the first 20% of
        // the clip, with a heavy camera flinch and a step sound.
        if (_animator.GetCurrentAnimatorStateInfo(_animatorHelper.baseLayerIndex).nameHash == _jumpingEndHash) {
          jumping.state = Jumping.State.End;
          jumping.move = false;
          _animator.MatchTarget(jumping.to, Quaternion.identity, AvatarTarget.Root,
              new MatchTargetWeightMask(Vector3.one, 0), 0.0f, 0.2f);
          Scene.Camera.Flinch(0.8f, new Vector3(Util.Range(-4, 4), Util.Range(-8, 8), 0));
          Scene.EffectsManager.PlayCachedSound("ED290_step", transform.position);
        }
      }

      // The jump is done once the animator has left all three jump states after takeoff, or once
      // it has run 0.5 s past its duration.
      if ((jumping.state == Jumping.State.Middle || jumping.state == Jumping.State.End) &&
          _animator.GetCurrentAnimatorStateInfo(_animatorHelper.baseLayerIndex).nameHash != _jumpingStartHash &&
          _animator.GetCurrentAnimatorStateInfo(_animatorHelper.baseLayerIndex).nameHash != _jumpingMiddleHash &&
          _animator.GetCurrentAnimatorStateInfo(_animatorHelper.baseLayerIndex).nameHash != _jumpingEndHash ||
        state.duration != 0 && state.timeLeft < -0.5f) {
        states.Done();
        return;
      }
    }

    base.OnUpdate(state);
  }

  protected override void OnLeave(CharState state)
  {
    // Leaving cover mid-reload keeps the reload only if it was at least 80% done; settled stops
    // the Reloading OnLeave below from completing it again.
    if (state is CoveredIn && upperState is Reloading) {
      if (upperState.progress >= 0.8f)
        inventory.weapon.OnReloadCompleted();
      (upperState as Reloading).settled = true;
      upperStates.Done();
    }

    // Non-player characters are snapped onto the cover's inside position, keeping their own
    // height, and turned to the cover rotation.
    if (state is CoveringIn) {
      Cover from = GetCover();
      if (!(this is Player)) {
        transform.position = new Vector3(from.insideCharacterPosition.x, transform.position.y, from.insideCharacterPosition.z);
        transform.rotation = GetCoverRotation(from);
      }
    }

    // A reload that ends normally completes the weapon reload; onReloadingFinished is raised
    // either way.
    if (state is Reloading) {
      if (!(state as Reloading).settled)
        inventory.weapon.OnReloadCompleted();

      onReloadingFinished(this);
    }

    if (state is Reloading)
      FinishAnimatorAction();

    // A throw that ends before release, or is cut off by a stun, drops the held grenade as a live
    // one.
    if (state is Throwing && !(state as Throwing).thrown)
      DropThrown();

    if (state is Stunned && upperState is Throwing && !(upperState as Throwing).thrown)
      DropThrown();

    // Landing or an aborted jump restores the animator flags and re-enables dying.
    if (state is Jumping) {
      _animator.SetBool(_jumpHash, false);
      _animator.SetFloat(_jumpRangeHash, 0);

      _dyingEnabled = true;
    }

    base.OnLeave(state);
  }

  protected override float ModifyDamage(float damage, DamageInfo info)
  {
    // Damage from a member of the same group is zeroed, except for explosions.
    if (info.source != null && !(info is ExplosionInfo) && IsSameGroupAs(info.source))
      damage = 0;

    return base.ModifyDamage(damage, info);
  }

  protected override bool CanBeStunned(DamageInfo info)
  {
    // Robots are never stunned.
    return !IsRobot() && base.CanBeStunned(info);
  }

  protected override void OnHurt()
  {
    DamageInfo info = lastDamageInfo;

    // Only an exposed CoveredOut character at a cover that is not sitting-out gets knocked into
    // Stunned. Otherwise the current state is extended by stunTime minus its timeLeft, e.g.
    // timeLeft 0.3 and stunTime 1 add 0.7.
    if (CanBeStunned(info)) {
      if (state is CoveredOut && !GetCover().IsSittingOut())
        states.Interrupt(new Stunned(info.stunned ? Stunned.Mode.Stun : Stunned.Mode.Pain));
      else
        state.duration += info.stunTime - state.timeLeft;
    }

    base.OnHurt();
  }

  /// <summary>
  /// An angle strictly between -90 and -60 degrees gives Right, -60 to 60 gives FrontBack, and
  /// above 60 up to 90 gives Left. Exactly 60 is caught by the FrontBack test first, and anything
  /// outside ±90 also falls back to FrontBack; for example -75 gives Right.
  /// </summary>
  static CoverEnterDirection EnterDirectionFromAngle(float angle)
  {
    if (angle > -90 && angle < -60)
      return CoverEnterDirection.Right;
    if (angle >= -60 && angle <= 60)
      return CoverEnterDirection.FrontBack;
    if (angle >= 60 && angle < 90)
      return CoverEnterDirection.Left;

    return CoverEnterDirection.FrontBack;
  }

  protected override void OnBaseLayerStateChanged(AnimatorStateInfo from, AnimatorStateInfo to)
  {
    // On entering a TakingCover-tagged state, the root's X/Z and rotation are matched to the cover
    // between 10% and 98% of the clip, and the cover-in plan starts.
    if (to.tagHash == _takingCoverHash && CanCoverIn()) {
      Cover cover = GetCoverAny();

      _animator.MatchTarget(
        cover.insideCharacterPosition, GetCoverRotation(cover),
        AvatarTarget.Root, new MatchTargetWeightMask(new Vector3(1, 0, 1), 1), 0.1f, 0.98f);

      CoverIn();
    } else if (to.tagHash == _returningInCoverHash && (state is CoveringIn || state is CoveredIn)) {
      Cover cover = GetCover();

      _animator.MatchTarget(
        cover.insideCharacterPosition, GetCoverRotation(cover),
        AvatarTarget.Root, new MatchTargetWeightMask(new Vector3(1, 0, 1), 1), 0, 0.99f);
    } else if (to.tagHash == _coveredInHash && (state is CoveringIn || state is CoveredIn)) {
      // Reaching the CoveredIn tag finishes CoveringIn, moving on to the planned CoveredIn.
      if (state is CoveringIn)
        states.Done();
    } else if (to.tagHash == _coveredOutHash && state is CoveringOut) {
      states.Done();
    } else if (to.tagHash == _matchCoverOutHash && state is CoveringOut) {
      // there are some cases when automatically we're covering out but
      // we are not moving out so we need to match the future position

      Cover cover = GetCoverAny();

      // A player keeps facing the camera's yaw when stepping out; other characters take the
      // cover's outside rotation.
      Quaternion rotation = (this is Player) ?
      Quaternion.Euler(0f, Scene.Camera.transform.rotation.eulerAngles.y, 0f) :
        cover.outside.rotation;

      _animator.MatchTarget(cover.outside.position, rotation,
        AvatarTarget.Root, new MatchTargetWeightMask(new Vector3(1f, 0f, 1f), 1), 0.1f, 0.99f);
    } else if (to.tagHash == _fearedHash) {
      _animator.SetInteger(_actionHash, -1);
    }

    base.OnBaseLayerStateChanged(from, to);
  }

  protected override void OnSecondLayerStateChanged(AnimatorStateInfo from, AnimatorStateInfo to)
  {
    // Entering the WasThrown tag releases the grenade; leaving it ends the Throwing state if the
    // grenade was released without ending it.
    if (to.tagHash == _wasThrownHash) {
      FinishAnimatorAction();

      if (upperState is Throwing) {
        ActuallyThrow();
      }
    }

    if (from.tagHash == _wasThrownHash && upperState is Throwing)
      upperStates.Done();

    base.OnSecondLayerStateChanged(from, to);
  }

  protected override void OnBaseLayerTransitionStarted(AnimatorTransitionInfo transitionInfo)
  {
    // The cover-in plan and root matching can also start at the TakingCover transition, before the
    // target state is entered.
    if (transitionInfo.userNameHash == _takingCoverHash) {
      if (CanCoverIn()) {
        CoverIn();

        _animatorHelper.MatchRootTarget(GetCover().insideCharacterPosition,
          GetCoverRotation(GetCover()), 0.2f);
      }
    } else if (transitionInfo.userNameHash == _stunHash) {
      _animator.SetInteger(_actionHash, -1);
    } else if (transitionInfo.userNameHash == _winHash) {
    }

    base.OnBaseLayerTransitionStarted(transitionInfo);
  }

  protected override void OnSecondLayerTransitionStarted(AnimatorTransitionInfo transitionInfo)
  {
    // The reloaded transition ends Reloading, clears the action, and drops the second layer's
    // weight to 0.
    if (transitionInfo.userNameHash == _reloadedHash) {
      if (upperState is Reloading)
        upperStates.Done();

      FinishAnimatorAction();

      _animatorHelper.secondLayerWeight = 0;
    }

    base.OnSecondLayerTransitionStarted(transitionInfo);
  }

  /// <summary>
  /// A random percent from 0 to 100 is set alongside each action, for the animator's use.
  /// </summary>
  protected void StartAnimatorAction(AnimatorActions action)
  {
    _animator.SetFloat(_randomPercentHash, Util.Range(0f, 100f));
    _animator.SetInteger(_actionHash, (int) action);
  }

  protected void FinishAnimatorAction()
  {
    _animator.SetInteger(_actionHash, 0);
  }

  /// <summary>
  /// Subclasses may override where the character faces inside a cover.
  /// </summary>
  protected virtual Quaternion GetCoverRotation(Cover cover)
  {
    return cover.insideCharacterRotation;
  }

  public virtual void OnCoverWasChanged(Cover cover, Cover.Change change)
  {
  }

  /// <summary>
  /// Toggles between covered in and covered out, including mid-transition.
  /// </summary>
  public void TryCoverInOut()
  {
    if (state is CoveredIn || state is CoveringIn)
      TryCoverOut();
    else if (state is CoveredOut || state is CoveringOut)
      TryCoverIn();
  }

  /// <summary>
  /// A posing player keeps its plan (keepPlan 1). The nav mesh agent is disabled around the direct
  /// transform write, so it cannot pull the character back to its old spot.
  /// </summary>
  public void TeleportIntoCover(Cover cover)
  {
    var coveredIn = new CoveredIn();
    coveredIn.cover = cover;
    states.Change(this is Player && (this as Player).IsPosing() ? 1 : 0 , coveredIn);

    if (_navMeshAgent != null)
      _navMeshAgent.enabled = false;

    transform.position = cover.inside.position;
    transform.rotation = cover.insideCharacterRotation;

    if (_navMeshAgent != null)
      _navMeshAgent.enabled = true;
  }

  public bool CanCoverIn()
  {
    return state is CoveredOut || state is MovingToCover;
  }

  public void TryCoverIn()
  {
    if (CanCoverIn())
      CoverIn();
  }

  /// <summary>
  /// Both cover-in states are queued before Done ends the current state, so the machine proceeds
  /// through CoveringIn and then CoveredIn.
  /// </summary>
  protected void CoverIn()
  {
    states.Plan(new CoveringIn());
    states.Plan(new CoveredIn());
    states.Done();
  }

  public bool CanCoverOut()
  {
    return state is CoveredIn;
  }

  public void TryCoverOut()
  {
    // Covering out is refused during a reload, since reloading needs CoveredIn.
    if (CanCoverOut() && !IsReloading())
      CoverOut();
  }

  protected void CoverOut()
  {
    states.Plan(new CoveringOut());
    states.Plan(new CoveredOut());
    states.Done();
  }

  public bool CanCoverLeft()
  {
    return CanCoverLeftRight(-1);
  }

  public bool CanCoverRight()
  {
    return CanCoverLeftRight(+1);
  }

  /// <summary>
  /// Neighbouring covers are found by index in `covers`: -1 is left, +1 is right.
  /// </summary>
  public bool CanCoverLeftRight(int delta)
  {
    return state is CoverAny && GetCoverLeftRight(delta) != null;
  }

  public void CoverLeft()
  {
    CoverLeftRight(-1);
  }

  public void CoverRight()
  {
    CoverLeftRight(+1);
  }

  public void CoverLeftRight(int delta)
  {
    Cover from = GetCoverAny();
    Cover to = GetCoverLeftRight(delta);

    // The current plan is kept while covering in; the move is skipped when there is no neighbour
    // or it is the same cover.
    if (to != null && to != from)
      MoveToCover(to, IsCoveringIn() ? 1 : 0);
  }

  private Cover GetCoverLeftRight(int delta)
  {
    Cover from = GetCoverAny();
    // If the current cover is not in the list, IndexOf gives -1, so moving right picks covers[0]
    // and moving left gives null.
    int toIndex = covers.IndexOf(from) + delta;

    return  0 <= toIndex && toIndex < covers.Count ? covers[toIndex] : null;
  }

  public override void Surrender()
  {
    base.Surrender();
    // The weapon is dropped after the base surrender runs.
    humanWeapon.DropWeapon();
  }

  protected void MoveToCover(Cover cover)
  {
    MoveToCover(cover, 0);
  }

  /// <summary>
  /// keepPlan is passed through to states.Change; 0 is used for a plain move.
  /// </summary>
  protected void MoveToCover(Cover cover, int keepPlan)
  {
    states.Change(keepPlan, new MovingToCover(cover));
  }

  /// <summary>
  /// A reload is not requested for negative clip sizes, a full clip, limited ammo (GetMaxAmmo not
  /// -1) with an empty backpack, or while already reloading.
  /// </summary>
  public virtual void WantToReload()
  {
    if (inventory.weapon.GetAmmoClipSize() < 0)
      return;
    if (inventory.weapon.GetAmmoInClip() == inventory.weapon.GetAmmoClipSize())
      return;
    if (inventory.weapon.GetMaxAmmo() != -1 && inventory.weapon.GetAmmoInBackpack() <= 0)
      return;
    if (IsReloading())
      return;

    wantToReload = true;
  }

  protected void Throw()
  {
    Character target = Hive.GetTarget(this);
    // A human target in or heading to cover is aimed at its cover's inside point; other targets at
    // their position.
    Vector3 to = target && target is Human && (target as Human).GetCoverAny() ?
      (target as Human).GetCoverAny().inside.position : target.transform.position;

    upperStates.Change(new Throwing(to));
  }

  /// <summary>
  /// Attaches an inert grenade to the right hand: its projectile script is disabled, its body is
  /// kinematic, and MotionCapture records its motion for DropThrown.
  /// </summary>
  private void PreThrow()
  {
    Throwing throwing = upperState as Throwing;
    GameObject _rHand = Util.FindChildInHierarchy(this, "R_hand_Bone");
    GameObject prefab = Resources.Load("GrenadeBeacon") as GameObject;

    GameObject preThrownProjectile = Instantiate(prefab, _rHand.transform.position, Quaternion.identity) as GameObject;
    Util.SetParent(preThrownProjectile, _rHand);
    preThrownProjectile.transform.localPosition = Vector3.zero;

    // fake it
    preThrownProjectile.GetComponent<AbstractProjectile>().enabled = false;
    preThrownProjectile.rigidbody.isKinematic = true;
    preThrownProjectile.AddComponent<MotionCapture>();

    throwing.preThrownProjectile = preThrownProjectile;
  }

  private void ActuallyThrow()
  {
    Throwing throwing = upperState as Throwing;

    // Ballistic throw at 8 units per second: the flight time is the distance divided by 8, and the
    // upward speed is half that time times gravity. A 16-unit throw flies 2 s and starts about 9.8
    // upward.
    float GRAVITY = Physics.gravity.y;

    throwing.thrown = true;

    GameObject preThrownProjectile = throwing.preThrownProjectile;
    Vector3 throwingTo = throwing.to;

    Vector3 position = preThrownProjectile.transform.position;

    Vector3 delta = (throwingTo - position + 0 * Util.RandomInCircle());
    float gravityVelocity = delta.magnitude / 2 / 8 * -GRAVITY;
    Vector3 velocity = 8f * delta.normalized + gravityVelocity * Vector3.up;

    GameObject prefab = Resources.Load("GrenadeBeacon") as GameObject;
    GameObject projectile = AbstractProjectile.Create(prefab, position, velocity, this, null);

    projectile.rigidbody.position = preThrownProjectile.transform.position;
    projectile.rigidbody.rotation = preThrownProjectile.transform.rotation;
    // Random spin, up to 360 on each axis.
    projectile.rigidbody.angularVelocity = new Vector3(
      Util.Range(0.0f, 360.0f), Util.Range(0.0f, 360.0f), Util.Range(0.0f, 360.0f));
    projectile.GetComponent<GrenadeBeacon>().flyingTo = throwingTo;

    // The grenade is kept out of raycasts and ignores every collider of the thrower.
    projectile.layer = LayerMask.NameToLayer("Ignore Raycast");

    (gameObject.GetComponentsInChildren<Collider>()).Concat(new [] { collider })
      .ToList().ForEach(c => Physics.IgnoreCollision(c, projectile.collider));

    // The last callback given to MiniScript.Charge, with the flight time, puts the grenade exactly
    // on the target and freezes its body.
    projectile.AddComponent<MiniScript>().Charge(delta.magnitude / 8f, null, null, null, s =>
    {
      s.transform.position = throwingTo;
      s.rigidbody.velocity = Vector3.zero;
      s.rigidbody.angularVelocity = Vector3.zero;
      s.rigidbody.isKinematic = true;
    });

    Destroy(preThrownProjectile);
    PostActuallyThrow(projectile);

    // Shows the weapon again after the throw.
    humanWeapon.ShowWeapon(true);
  }

  /// <summary>
  /// Subclasses may hook the released grenade; the base version ends the Throwing state.
  /// </summary>
  protected virtual void PostActuallyThrow(GameObject projectile)
  {
    if (upperState is Throwing)
      upperStates.Done();
  }

  /// <summary>
  /// Nothing happens if no grenade is held. Otherwise it is replaced by a live grenade that keeps
  /// the hand's captured motion and explodes on contact.
  /// </summary>
  private void DropThrown()
  {
    Throwing throwing = upperState as Throwing;

    GameObject preThrownProjectile = throwing.preThrownProjectile;
    if (!preThrownProjectile)
      return;

    // Unity's Destroy takes effect at the end of the frame, so the held grenade's transform and
    // MotionCapture are still read below.
    Destroy(preThrownProjectile);
    throwing.preThrownProjectile = null;

    GameObject prefab = Resources.Load("GrenadeBeacon") as GameObject;
    GameObject projectile = AbstractProjectile.Create(prefab, Vector3.zero, Vector3.zero, this, null);

    projectile.rigidbody.position = preThrownProjectile.transform.position;
    projectile.rigidbody.rotation = preThrownProjectile.transform.rotation;

    projectile.rigidbody.velocity = preThrownProjectile.GetComponent<MotionCapture>().Velocity();
    projectile.rigidbody.angularVelocity = preThrownProjectile.GetComponent<MotionCapture>().AngularVelocity();

    projectile.GetComponent<GrenadeBeacon>().explodeOnContanct = true;

    PostActuallyThrow(projectile);
  }

  public virtual bool CanActuallyShoot()
  {
    return procAimingReadyToShoot;
  }

  public virtual void OnWeaponShot()
  {
    onWeaponShot(this);
  }

  /// <summary>
  /// Shooting counts only when the shooting flag is set and the aim weights have settled.
  /// </summary>
  public bool IsActuallyShooting(Weapon weapon)
  {
    return isShooting && CanActuallyShoot();
  }

  public Vector3 ShootingTo()
  {
    return shootingTo;
  }

  public Transform GetMuzzle(Weapon weapon, int barrel)
  {
    return humanWeapon.GetMuzzle(weapon, barrel);
  }

  protected override void UpdateColliderSizes()
  {
    // In cover the first collider size becomes 0; otherwise it is 0.25.
    bool inCover = IsInCover();
    SetColliderSizes(inCover ? 0 : 0.25f, 0.2f);
  }

  public bool IsInCoverAny()
  {
    return state is CoverAny;
  }

  public bool IsInCover()
  {
    // Covered out counts as exposed, so it is left out here.
    return state is CoveredIn || state is CoveringIn || state is CoveringOut;
  }

  public bool CanFire()
  {
    return state is CoveredOut;
  }

  public bool IsCoveringIn()
  {
    return state is CoveringIn;
  }

  public bool IsCoveringOut()
  {
    return state is CoveringOut;
  }

  public bool IsCoveredIn()
  {
    return state is CoveredIn;
  }

  public bool IsCoveredOut()
  {
    return state is CoveredOut;
  }

  public bool IsReloading()
  {
    return upperState is Reloading;
  }

  public Cover GetCover()
  {
    // Only cover states report a cover here; GetCoverAny also covers moving to one and being
    // stunned.
    return state is CoverAny ? (state as CoverAny).cover : null;
  }

  public Cover GetCoverAny()
  {
    return GetCoverAny(state);
  }

  protected Cover GetCoverAny(CharState state)
  {
    // Returns the target while moving to a cover, the current cover inside one, and the remembered
    // cover while stunned; any other state gives null.
    return state is MovingToCover ? (state as MovingToCover).cover :
      state is CoverAny ? (state as CoverAny).cover :
      state is Stunned ? (state as Stunned).oldCover :
      null;
  }

  public bool IsStunned()
  {
    return state is Stunned;
  }
}
