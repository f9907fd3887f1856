using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using data=Data;
using Text = System.Text;
using IO = System.IO;
using Zenmetor.Localization;
using Zenmetor.SoundManager;

public class Player : Human
{
    #region Types and Constants
    public const float fireDelaySec = 0.01f;
    private struct AimingTarget
    {
        public GameObject target;
        public float dt;
        public AimingTarget(GameObject _target, float _dt)
        {
            target = _target;
            dt = _dt;
        }
    }

    public enum DualWieldMode
    {
        RightHand = 0,
        LeftHand = 1,
        BothHands = 2,
    }
    #endregion

    #region Fields set externally
    public float fireStateSpeedCoeff = 0.5f;
    public float runningSpeedCoeff = 2f;
    public float fireStateDelaySec = 0.4f;

    public string[] footStepSound;

    public GameObject groundTrigger;
    public GameObject leftFootCollider;
    public GameObject rightFootCollider;

    public Renderer[] renderersToSetMaterial;

    public LensFlare rearLightFlare;
    public float rearLightBrightnessFrom = 0.7f;
    public float rearLightBrightnessTo = 1f;
    public float rearLightBrightnessFreq = 5f;

    public float missionFinalFade = 0.46f;
    #endregion

    #region Private fields
    private HudScreen _hud;

    public CostumeData costumeData { get; set; }

    private CountdownTimer _coverTimer = new CountdownTimer();
    private bool _isVictimLocked;
    private float _fireDelayCountDown;
    private Cover _lastCover;

    private List<AimingTarget> _aimingHistory = new List<AimingTarget>();
    private float _isWeaponRightBool = 0f, _isWeaponRightBoolSmoothed = 0f;
    private float _lookWeightX = 0f, _lookWeightY = 0f;
    private Transform _aimLeftDummy;
    private Transform _aimRightDummy;
    
    private float _lastTargetDetectionTime;
    private float _lastTargetDetectionDistance;
    private Vector3 _lastTargetDetectionPoint = Vector3.zero;
    private GameObject _lastTargetDetectionObject = null;
    private Vector3 _lastTargetDetectionObjectPos = Vector3.zero;

    private Projector _gridProjector;

    private DualWieldMode _dualWieldMode;

    #region Defense fields
    private GameObject _defenseField;
    private Material _defenseFieldMaterial;
    private float _defenseFieldDuration;
    private float _defenseFieldFadeInDuration;
    private float _defenseFieldFadeOutDuration;
    private float _defenseFieldTime;
    private float _defenseFieldHP;
    private float _defenseFieldStability;
    private ISoundEffectInstance _defenseFieldSound;
    #endregion

    #region Hostile responses
    private Material _hostileResponseMaterial;
    private float _hostileResponseDuration;
    private float _hostileResponseFadeInDuration;
    private float _hostileResponseFadeOutDuration;
    private float _hostileResponseTime;
    private float _hostileResponseDamageToEnemies;
    private float _hostileResponseDamageToCovers;
    #endregion
    #endregion

    #region Animator parameter hashes
    static int _lookXHash = Animator.StringToHash("lookX");
    static int _lookYHash = Animator.StringToHash("lookY");
    static int _isTwoHandsAimingHash = Animator.StringToHash("isTwoHandsAiming");
    static int _isWeaponRightBoolHash = Animator.StringToHash("isWeaponRightBool");
    #endregion

    #region Unity callbacks
    protected override void Awake()
    {
        base.Awake();

        Init(null);
        LogTo("Char.Player");
        gizmoBase = c => { return "player"; };

        _hud = Singleton.nui.hud;

        consumables = Util.GetOrAddComponent<PlayerConsumables>(gameObject);

        if (groundTrigger && leftFootCollider && rightFootCollider)
        {
            Physics.IgnoreCollision(collider, groundTrigger.collider);
            Physics.IgnoreCollision(collider, leftFootCollider.collider);
            Physics.IgnoreCollision(collider, rightFootCollider.collider);
        }

        _aimRightDummy = Util.FindChildInHierarchy(gameObject, "aim1").transform;
        _aimLeftDummy = Util.FindChildInHierarchy(gameObject, "aim2").transform;

        inventory.startWeapons = null;

        Singleton.events.onTaskChanged += OnTaskChanged;
        localHitEffects = false;

        dualWieldMode = DualWieldMode.BothHands;
    }

    protected override void Start()
    {
        base.Start();

        bool givenNoDailyWeapon = true;
        if (Scene.Mission.mission.giveWeapon != string.Empty)
        {
            var weapons = Util.HumanListToList(Scene.Mission.mission.giveWeapon).Select(weaponName => Singleton.data.weapons[weaponName])
                .Where(weaponData => !Singleton.playerInfo.weapons.HasWeapon(weaponData.name));
            if (weapons.Any())
            {
                if (Singleton.statistics.globalStatistics.dailyMissionWeapon > weapons.Count() - 1)
                {
                    Singleton.statistics.globalStatistics.dailyMissionWeapon = 0;
                }
                inventory.AddWeapon(weapons.ElementAt(Singleton.statistics.globalStatistics.dailyMissionWeapon).name);
                inventory.weapon.data.SetupFullUpgradedWeapon();
                givenNoDailyWeapon = false;
            }
        }
        if (givenNoDailyWeapon)
        {
            inventory.AddWeapon(Singleton.playerInfo.weapons.GetEquippedWeapon());
        }
        health = healthTotal;

        _hud.RegisterPlayer(this);

        Scene.Camera.RegisterPlayer(this);

        _gridProjector = GetComponentInChildren<Projector>();
        if (_gridProjector)
        {
            _gridProjector.gameObject.SetActive(false);
        }

        _animatorHelper.secondLayerIndex = -1;
        _animatorHelper.baseLayerIndex = inventory.weapon.operation == WeaponData.OperationType.TwoHanded ? 1 : 0;
    }

    protected override void OnDestroy()
    {
        if (Scene.Mission.mission.giveWeapon != string.Empty && inventory != null && inventory.weapon != null)
        {
            inventory.weapon.data.RefreshUpgrades();
        }
        if (IsDefenseFieldActive())
        {
            DeactivateDefenseField();
        }

        if (Singleton.Exists())
        {
            Singleton.events.onTaskChanged -= OnTaskChanged;
        }
        _hud.UnregisterPlayer();
        base.OnDestroy();
    }

    public override void Init(Hive.EnemyInfo info)
    {
        base.Init(info);
        health += Singleton.playerInfo.stats.hpFromBTNodes;
        healthTotal += Singleton.playerInfo.stats.hpFromBTNodes;
    }

    protected override void Update()
    {
        if(_capsuleCollider != null)
        {
            bool pause = TimeControl.IsPaused(TimeControl.PauseTypes.Dialog);
            _capsuleCollider.enabled = !pause;
            _animator.enabled = !pause;
        }

        if (rearLightFlare)
        {
            float brightness = Mathf.Clamp01(-Vector3.Dot(Scene.Camera.transform.forward.normalized, rearLightFlare.transform.up.normalized));
            brightness = Mathf.Pow(brightness, 4);
            brightness *= Mathf.Lerp(rearLightBrightnessFrom, rearLightBrightnessTo, (Mathf.Sin(Time.time * rearLightBrightnessFreq) + 1) * 0.5f);
            rearLightFlare.brightness = 2.0f * brightness;
        } 

        if (TimeControl.IsPaused())
        {
            return;
        }

        base.Update();
    }

    protected override void LateUpdate()
    {
        if (_gridProjector && _gridProjector.gameObject.activeSelf)
        {
            int size = 7;

            float orthographicSize = _gridProjector.orthographicSize * 2 / size;

            Vector3 pos = transform.position;
            pos.x = Mathf.Round(pos.x / orthographicSize) * orthographicSize;
            pos.z = Mathf.Round(pos.z / orthographicSize) * orthographicSize;
            pos.y += 1;
            _gridProjector.transform.parent = null;
            _gridProjector.transform.rotation = Quaternion.Euler(new Vector3(90, 0, 0));
            _gridProjector.transform.position = pos;
            _gridProjector.transform.parent = transform;
        }

        UpdateDefenseField();
        UpdateHostileResponse();

        base.LateUpdate();
    }
    #endregion

    public virtual void Aim()
    {
        Weapon currentWeapon = inventory.weapon;
        if (!currentWeapon) return;

        if (isPointShooting) // Point shooting
        {
            if (!IsReloading())
            {
                HudPointShooting.ShootingPoint pointData = _hud.GetCurrentShootingPoint();
                if (pointData != null && pointData.target != null)
                {
                    shootingTo = pointData.GetWorldPos();
                    shootingToObject = pointData.target.gameObject;
                    shootingToCharacter = pointData.target;
                    isShooting = true;
                    RotateTo(shootingTo, deltaTime * _rotationSpeed * 5f);
                }
            }
        }
        else // Not point shooting
        {
            Ray ray = Scene.Camera.camera.ViewportPointToRay(Singleton.nui.hud.GetSightViewportPosition());
            shootingTo = ray.origin + ray.direction * Scene.Camera.camera.far;
            shootingToObject = null;
            shootingToCharacter = null;

            bool autoFire = Singleton.settings.AutoFire;

            if(autoFire)
            {
                AutoFireAim(currentWeapon, ray);
            }
            else
            {
                ButtonFireAim(currentWeapon, ray);
            }
        }

        Bot shootingAtBot = shootingToCharacter ? shootingToCharacter as Bot : null;

        if (currentWeapon.operation == WeaponData.OperationType.DualWield)
        {
            PlayerCover cover = GetCoverAny() as PlayerCover;
            bool shootingFromRightCover = (cover.side == Cover.Side.Right);
            bool shootingAtEnemyRobot = (shootingAtBot ? shootingAtBot.IsRobot() : false);
            dualWieldMode = (shootingFromRightCover ? DualWieldMode.RightHand : DualWieldMode.LeftHand);
        }
        else
        {
            dualWieldMode = DualWieldMode.RightHand;
        }
        bool switchOnStun = (shootingAtBot != null && !shootingAtBot.IsRobot());
        if (isShooting)
        {
            inventory.weapon.SwitchCustomModifier("stun", switchOnStun);
        }
    }

    private void AutoFireAim(Weapon currentWeapon, Ray ray)
    {
        if (wantToShoot && !IsReloading())
        {
            GameObject hitObject;
            Vector3 hitPoint;
            bool victimFound = SpreadAim(this, ray.origin, ray.direction * Scene.Camera.camera.far, inventory.weapon.GetSpreadAngle(), out hitPoint, out hitObject);
            shootingTo = hitPoint;
            shootingToObject = hitObject;
            shootingToCharacter = Util.FindComponentUpwards<Character>(shootingToObject);

            if (victimFound)
            {
                _lastTargetDetectionTime = Time.time;
                _lastTargetDetectionDistance = (shootingTo - ray.origin).magnitude;
                _lastTargetDetectionPoint = shootingTo;
                _lastTargetDetectionObject = hitObject;
                _lastTargetDetectionObjectPos = hitObject.transform.position;
            }
            else
            {
                float maxTime = Mathf.Lerp(0.125f, 0.25f, Mathf.Clamp01((_lastTargetDetectionDistance - 1f) / 24f));
                if (Time.time - _lastTargetDetectionTime <= maxTime)
                {
                    victimFound = _lastTargetDetectionObject != null;
                    shootingTo = _lastTargetDetectionPoint + (_lastTargetDetectionObject ? _lastTargetDetectionObject.transform.position - _lastTargetDetectionObjectPos : Vector3.zero);
                    hitObject = _lastTargetDetectionObject;
                    shootingToObject = _lastTargetDetectionObject;
                    shootingToCharacter = Util.FindComponentUpwards<Character>(shootingToObject);
                }
            }

            Vector3 dirFromPlayerToCrosshair = ray.direction;
            dirFromPlayerToCrosshair.y = 0;
            dirFromPlayerToCrosshair.Normalize();
            Vector3 playerDir = transform.forward;
            playerDir.y = 0;
            playerDir.Normalize();

            if (CanActuallyShoot())
            {
                GameObject target = hitObject;
                while (target && target.GetComponent<Character>() == null && target.GetComponent<Destructible>() == null)
                {
                    target = Util.GetParent(target);
                }

                float horizontalShootingRange = 0f;
                if(target)
                {
                    horizontalShootingRange = ((target.transform.position - transform.position).magnitude - 2.5f) / 47.5f;
                }
                horizontalShootingRange = Mathf.Clamp01(horizontalShootingRange);
                float minAimTime = Mathf.Lerp(0.1f, 0.5f, horizontalShootingRange);

                _aimingHistory.Add(new AimingTarget(target, Time.deltaTime));

                bool sameTargetsHistory = true;
                float currentAimTime = 0;
                GameObject tgt = _aimingHistory[0].target;

                foreach (AimingTarget a in _aimingHistory)
                {
                    if(a.target != tgt)
                    {
                        sameTargetsHistory = false;
                    }

                    currentAimTime += a.dt;
                }

                if(!sameTargetsHistory)
                {
                    _aimingHistory.Clear();
                }

                if(currentAimTime >= minAimTime && _aimingHistory.Count > 0)
                {
                    _aimingHistory.RemoveAt(0);
                }
                else
                {
                    sameTargetsHistory = false;
                }

                while (hitObject != null && hitObject.GetComponent<Character>() == null && hitObject.GetComponent<Destructible>() == null)
                {
                    hitObject = Util.GetParent(hitObject);
                }

                if (hitObject && hitObject.GetComponent<Destructible>() && hitObject.GetComponent<Destructible>().IsDestroyed())
                {
                    hitObject = null;
                }

                if (hitObject && victimFound && sameTargetsHistory)
                {
                    float sqrDist = (hitObject.transform.position - transform.position).sqrMagnitude;
                    Character currentTargetCharacter = hitObject.GetComponent<Character>();

                    if (sqrDist > currentWeapon.maxAutofireDistance * currentWeapon.maxAutofireDistance)
                    {
                        _hud.ShowCursorInfo(Strings.GetString("out of range"));
                    }
                    else if (currentTargetCharacter != null && currentTargetCharacter.IsFriend())
                    {
                        if (currentTargetCharacter is Bot)
                            _hud.ShowCursorInfo(Strings.GetString("protect"));
                    }
                    else if (currentWeapon.IsExplosive() && (sqrDist * 0.9f < currentWeapon.GetExplosionRadius() * currentWeapon.GetExplosionRadius()))
                    {
                        _hud.ShowCursorInfo(Strings.GetString("too close"));
                    }
                    else
                    {
                        _hud.ClearCursorInfo();

                        _isVictimLocked = true;

                        if (_fireDelayCountDown > 0)
                        {
                            _fireDelayCountDown -= deltaTime;
                        }
                        else
                        {
                            isShooting = true;
                        }
                    }
                }
            }
        }
        else
        {
            _aimingHistory.Clear();
        }

        if (!_isVictimLocked)
        {
            _fireDelayCountDown = direction.magnitude > 0.001f ? 0f : fireDelaySec;
        }
    }

    public override bool CanActuallyShoot()
    {
        bool canAim = (_aimingIKWeight > 0.95f);
        bool inCoverOut = (state is CoveredOut);

        return Tutorial.playerCanShoot && IsProperHandSelected() && canAim && inCoverOut;
    }

    private bool IsProperHandSelected()
    {
        bool whichHandSelected = Mathf.Abs(_isWeaponRightBool) < 0.1f || Mathf.Abs(_isWeaponRightBool) > 0.9f;
        bool handSwitchDelayExpired = !_dualWieldModeChangedDelayTimer.IsRunning();
        return whichHandSelected && handSwitchDelayExpired;
    }

    private void ButtonFireAim(Weapon currentWeapon, Ray ray)
    {
        RayCastAndSetShootingInfo(ray);

        if (_hud.IsFireButtonPressed())
        {
            isShooting = true;
        }
    }

    private void RayCastAndSetShootingInfo(Ray ray)
    {
        RaycastHit[] hits = Physics.RaycastAll(ray.origin, ray.direction, Scene.MainCamera.far, Const.MaskHitByProjectile);
        if (hits.Length > 0)
        {
            RaycastHit closestHit = new RaycastHit();
            closestHit.distance = float.PositiveInfinity;

            int collidersNum = 0;
            foreach (RaycastHit hit in hits)
            {
                if (hit.collider.gameObject != gameObject)
                {
                    if (closestHit.distance > hit.distance)
                    {
                        closestHit = hit;
                    }

                    ++collidersNum;
                }
            }

            if (collidersNum > 0)
            {
                shootingTo = closestHit.point;
                shootingToObject = closestHit.collider.gameObject;
                shootingToCharacter = Util.FindComponentUpwards<Character>(shootingToObject);
            }
        }
    }

    private static bool SpreadAim(Character shooter, Vector3 origin, Vector3 dir, float spreadAngle, out Vector3 hitPoint, out GameObject hitObject)
    {
        hitPoint = origin + dir;
        RaycastHit raycastHit;
        Ray ray = new Ray(origin, dir.normalized);

        float victimNear = dir.magnitude;
        float fi = (Mathf.PI * 2) * spreadAngle / 360f;
        float fiContraProto = (Mathf.PI * 2) * (90f - spreadAngle) / 360f;

        Vector3 dirFlat = dir.normalized;
        dirFlat.y = 0;
        dirFlat.Normalize();
        Vector3 colliderPos;
        Vector3 colliderDir;
        Vector3 colliderBound;

        Camera cam = Scene.Camera.camera;
        Vector3 camRight = cam.transform.right;
        float angleH = cam.aspect * cam.fieldOfView;
        float realScreenPixelsPerRealDegree = cam.GetScreenWidth() / angleH;

        Collider[] cols;
        int countVictims = 0;
        float victimNearest = float.PositiveInfinity;
        Vector3 victimNearestHit = Vector3.zero;
        GameObject victimNearestObject = null;
        foreach (Character victim in Scene.CharsAll)
        {
            if (!Scene.FilterChar(victim, false) || victim == shooter || victim.IsFriend())
            {
                continue;
            }

            colliderPos = victim.transform.position;
            colliderBound = victim.capsuleCollider.bounds.extents;
            colliderBound.y = 0;
            float colliderSize = colliderBound.magnitude * 2f;
            float pixelOffset = (cam.WorldToScreenPoint(colliderPos - camRight * colliderSize / 2f) - cam.WorldToScreenPoint(colliderPos + camRight * colliderSize / 2f)).magnitude;
            float offsetDegree = (Mathf.PI * 2) / 2f / realScreenPixelsPerRealDegree * pixelOffset / 360;

            colliderDir = victim.gameObject.transform.position - origin;
            colliderDir.y = 0;
            colliderDir.Normalize();
            float dot = Vector3.Dot(dirFlat, colliderDir);
            float dotMax = Mathf.Cos(-fi - offsetDegree);
            
            if(dot <= dotMax)
            {
                continue;
            }
            float currentVictimNear = (victim.gameObject.transform.position - origin).magnitude;
            if(currentVictimNear > victimNear)
            {
                continue;
            }

            float smallSphereRadius = currentVictimNear * Mathf.Sin(fi) / Mathf.Sin(fiContraProto);
            Vector3 smallSpherePos = origin + dir.normalized * currentVictimNear;
            cols = Physics.OverlapSphere(smallSpherePos, smallSphereRadius, Const.MaskAllHitable);
            foreach (Collider col in cols)
            {
                if (col is SphereCollider && col.gameObject.layer == Const.LayerHitable)
                {
                    continue;
                }
                hitPoint = (smallSpherePos + col.bounds.center) * 0.5f;

                if(col.Raycast(ray, out raycastHit, victimNear))
                {
                    hitPoint = raycastHit.point;
                }
                if (victimNearest > currentVictimNear && col.gameObject != shooter.gameObject)
                {
                    victimNearest = currentVictimNear;
                    victimNearestHit = hitPoint;
                    victimNearestObject = col.gameObject;
                    ++countVictims;
                }
            }
        }
        Vector3 dir2;
        if (countVictims > 0)
        {
            dir2 = victimNearestHit - origin;
            float dist2 = dir2.magnitude;
            dir2.Normalize();

            bool hit2 = Physics.Raycast(origin, dir2, out raycastHit, dist2, Const.MaskObstacles);
            if (!hit2 || Mathf.Abs(dist2 - raycastHit.distance) < 0.1f)
            {
                hitPoint = victimNearestHit;
                hitObject = victimNearestObject;
                return true;
            }
        }

        RaycastHit[] hits = Physics.RaycastAll(ray, victimNear, Const.MaskHitByProjectile);
        RaycastHit closestHit = new RaycastHit();
        closestHit.distance = float.PositiveInfinity;
        victimNearestObject = null;
        countVictims = 0;

        foreach (RaycastHit hit in hits)
        {
            if (hit.collider.gameObject.GetComponent<Character>() == shooter)
            {
                continue;
            }

            if (closestHit.distance > hit.distance)
            {
                closestHit = hit;
                victimNearestObject = hit.collider.gameObject;
                ++countVictims;
            }
        }
        if (countVictims > 0)
        {
            hitPoint = closestHit.point;
            hitObject = victimNearestObject;

            if(Util.FindComponentUpwards<Destructible>(hitObject)) return true;

            return ((1 << closestHit.collider.gameObject.layer) & Const.MaskAllHitable) != 0;
        }
        
        hitObject = null;

        return false;
    }

    public void OnTaskChanged(Task newTask)
    {
        covers = Scene.Mission.GetCovers(Mission.CoverFilter.Player);

        if (covers.Count > 0)
        {
            Vector3 right = Quaternion.Euler(0, 90, 0) * Scene.Mission.FightingDir();
            covers = (covers.OrderBy(c => Vector3.Dot(right, c.inside.position))).ToList();

            covers.ForEach((c) => { });

            Cover cover = covers.OrderBy((c) => Vector3.Distance(transform.position, c.transform.position)).First();
            if (!WillPose())
                MoveToCover(cover);
        }

    }

    private float SolveBlendWeight(float target, float measured, float pk, float minOutput, float maxOutput)
    {
        float a = pk * (target - measured);
        return Mathf.Sign(a) * Mathf.Clamp(Mathf.Abs(a), minOutput, maxOutput);
    }

    private void BlendAimingAnimation()
    {
        bool properHandSelected = IsProperHandSelected();

        Transform aimDummy;
        bool coveringOutOrIn = (IsCoveringOut() || IsCoveringIn());
        if (coveringOutOrIn)
        {
            aimDummy = GetMuzzle(inventory.weapon, 0);
        }
        else
        {
            aimDummy = (dualWieldMode == DualWieldMode.LeftHand ? _aimLeftDummy : _aimRightDummy);
        }

        Vector3 aimDir = (shootingTo - aimDummy.position).normalized;
        Vector3 aimDirY = aimDummy.position;
        Vector3 up2 = coveringOutOrIn ? aimDummy.right : aimDummy.right;
        Vector3 forward2 = coveringOutOrIn ? aimDummy.forward : -aimDummy.forward;
        Vector3 up3 = coveringOutOrIn ? -aimDummy.up : aimDummy.up;
        float yOffset = Firearm.GetAngle(aimDir, up3, Vector3.Cross(aimDir, up3).normalized);

        Vector3 aimDirX = (up2 * Vector3.Dot(up2, aimDir) + up3 * Vector3.Dot(up3, aimDir)).normalized;
        float xOffset = Firearm.GetAngle(aimDirX, up3, forward2);

        Vector3 aimDirZ = (forward2 * Vector3.Dot(forward2, aimDir) + up3 * Vector3.Dot(up3, aimDir)).normalized;
        float zOffset = Firearm.GetAngle(aimDirZ, up3, up2);

        if (properHandSelected)
        {
            float pkTwist = Mathf.Pow(Mathf.Abs(xOffset) / 15, 1.5f);
            float pkBending = Mathf.Pow(Mathf.Abs(zOffset) / 15, 1.5f);

            const float pkCoef = 1f / (15 * 6);
            const float minOut = 0f;
            float maxOutTwist = pkTwist;
            float maxOutBending = pkBending;

            float twist = SolveBlendWeight(0f, xOffset, pkCoef, minOut, maxOutTwist);
            float bending = SolveBlendWeight(0f, -zOffset, pkCoef, minOut, maxOutBending);

            float coef1 = 4 + Mathf.Abs(twist) / 0.1f;
            float coef2 = 4 + Mathf.Abs(bending) / 0.1f;

            _lookWeightX = Mathf.MoveTowards(_lookWeightX, _lookWeightX + twist, deltaTime * coef1);
            _lookWeightY = Mathf.MoveTowards(_lookWeightY, _lookWeightY + bending, deltaTime * coef2);
        }

        float yaw = 0;
        if (_lookWeightX < -1 * 0.9f)
        {
            yaw = (_lookWeightX + 0.9f) / 0.05f;
        }
        if (_lookWeightX > 0.9f)
        {
            yaw = (_lookWeightX - 0.9f) / 0.05f;
        }
        transform.Rotate(Vector3.up, yaw * 180 * deltaTime);

        _lookWeightX = Mathf.Clamp(_lookWeightX, -1f, 1f);
        _lookWeightY = Mathf.Clamp(_lookWeightY, -1f, 1f);

        _animator.SetFloat(_lookXHash, _lookWeightX);
        _animator.SetFloat(_lookYHash, _lookWeightY);

        float kEnterCover = 1 - Mathf.Clamp01(yOffset / 30f);
        _aimingIKWeight = Mathf.Pow(kEnterCover, 0.125f);
    }

    protected override void OnEnter(CharState state)
    {
        if (state is Posing && (state as Posing).start)
        {
            Cover startCover = covers.FirstOrDefault(c => c is PlayerCover && (c as PlayerCover).missionStartsHere) ?? covers.First();
            TeleportIntoCover(startCover);
            return;
        }
        else if (state is CoveringOut)
        {
            Scene.EffectsManager.PlayCachedSound("rbc_exit_cover", transform.position);
        } 
        else if (state is CoveringIn)
        {
            Scene.EffectsManager.PlayCachedSound("rbc_enter_cover", transform.position);
        }

        base.OnEnter(state);
    }

    protected override void OnUpdate(CharState state)
    {
        wantToShoot = (state is CoveredOut && (_hud.IsPlayerAiming() || isPointShooting));
        _animator.speed = isPointShooting ? pointShootingAnimatorSpeedFactor : 1;
        isShooting = false;
        _isVictimLocked = false;

        if (state is CoveredOut || state is CoveringOut)
        {
            Aim();
        }

        if (state is FullState)
        {
            if (dualWieldMode == DualWieldMode.RightHand)
            {
                _isWeaponRightBool = 1;
            }
            else if (dualWieldMode == DualWieldMode.LeftHand)
            {
                _isWeaponRightBool = 0;
            }

            _isWeaponRightBoolSmoothed = Mathf.MoveTowards(_isWeaponRightBoolSmoothed, _isWeaponRightBool, deltaTime * 3);

            _animator.SetBool(_isTwoHandsAimingHash, dualWieldMode == DualWieldMode.BothHands);
            _animator.SetFloat(_isWeaponRightBoolHash, _isWeaponRightBoolSmoothed);
        }

        if (state is CoveringOut && !_animatorHelper.isBaseLayerInTransition)
        {
            _lookWeightX = 0.9f;
            _lookWeightY = 0f;
        }
        else if (state is CoveredOut || state is CoveringOut)
        {
            BlendAimingAnimation();
        }


        if (state is CoveredIn && _hud.IsFireButtonPressed())
        {
            CoverOut();
        }
        else
        {
            base.OnUpdate(state);
        }
    }

    protected override void OnLeave(CharState state)
    {
        base.OnLeave(state);
    }

    protected override float ModifyDamage(float damage, DamageInfo info)
    {
        return base.ModifyDamage(damage, info);
    }

    protected override bool CanBeHurt()
    {
        return !Singleton.settings.InvulnerablePlayer && base.CanBeHurt();
    }

    protected override bool CanBeStunned(DamageInfo info)
    {
        return false;
    }

    public override void OnDamage(DamageInfo damageInfo)
    {
        if (!CanBeHurt())
        {
            return;
        }

        AbsorbDamage(damageInfo);
        if (damageInfo.damage > 0)
        {
            base.OnDamage(damageInfo);
        }
    }

    protected override void OnHurt()
    {
#if !(UNITY_WEBGL || UNITY_WEBPLAYER) || UNITY_EDITOR
        if (Scene.Exists()
            && Scene.Camera
            && lastDamageInfo != null
            && lastDamageInfo.actualDamage > 0
            && lastDamageInfo.momentum.magnitude > 0)
        {
            Scene.Camera.Flinch(0.2f, new Vector3(Util.Range(-0.5f, 0.5f), Util.Range(-0.5f, 0.5f), 0));
        }

        base.OnHurt();
#endif
    }

    protected override void OnDying()
    {
        base.OnDying();
    }

    protected override void UpdateColliderSizes()
    {
        SetColliderSizes(0, 0.15f);
    }

    public void OnFootstep(Collider footCollider)
    {
        if (IsMoving() && footStepSound != null && footStepSound.Length > 0)
        {
            Scene.EffectsManager.PlayCachedSound(footStepSound[UnityEngine.Random.Range(0, footStepSound.Length)], footCollider.transform.position);
        }
    }

    public DualWieldMode dualWieldMode
    {
        get
        {
            return _dualWieldMode;
        }
        private set
        {
            if(_dualWieldMode != value)
            {
                _dualWieldModeChangedDelayTimer.Run(0.3f);
            }
            _dualWieldMode = value;
        }
    }

    protected override float GetDyingDuration()
    {
        return 1f;
    }

    public void Consume(string itemName)
    {
        consumables.Consume(itemName);
    }

    #region Player.Posing type
    protected class Posing : Staying
    {
        public bool start;
        public Posing(bool start) { this.start = start; }
    }
    #endregion

    public bool isPointShooting
    {
        get
        {
            return Singleton.nui.hud != null && Singleton.nui.hud.IsPlayerShootingWithPointShooting();
        }
    }

    private float deltaTime
    {
        get
        {
            return Time.deltaTime * (isPointShooting ?
                pointShootingTimeSpeedFactor : 1f);
        }
    }
    private CountdownTimer _dualWieldModeChangedDelayTimer = new CountdownTimer();
    public float pointShootingAnimatorSpeedFactor = 10;
    public float pointShootingTimeSpeedFactor = 5;

    public PlayerConsumables consumables { get; private set; }
    public bool IsVictimLocked
    {
        get { return _isVictimLocked; }
    }

    public void PlayWin(bool start)
    {
        states.Interrupt(new Posing(start));
        StartAnimatorAction(AnimatorActions.Win);
    }

    public void StopWin()
    {
        states.Done();
        FinishAnimatorAction();
    }

    protected override void ProcessName()
    {
        base.ProcessName();
        if (gameObject.name == "Player2")
        {
            gameObject.name = "Player";
        }
    }

    #region Defense field
    public bool IsDefenseFieldActive()
    {
        return (_defenseField != null);
    }

    public void ActivateDefenseField(float duration, float hp)
    {
        _defenseFieldDuration = duration;
        _defenseFieldTime = 0;
        _defenseFieldHP = hp;
        _defenseFieldFadeInDuration = Mathf.Min(0.5f, _defenseFieldDuration / 3);
        _defenseFieldFadeOutDuration = Mathf.Min(0.33f, _defenseFieldDuration / 3);
        _defenseFieldStability = 0;
        _defenseField = Instantiate(Resources.Load("DefenseField") as GameObject) as GameObject;
        _defenseFieldMaterial = Instantiate(Singleton.visual.blueForceField) as Material;
        _defenseField.renderer.material = _defenseFieldMaterial;
        _defenseFieldMaterial.SetFloat("_Strength", 0.0f);
        _defenseFieldMaterial.SetFloat("_Thickness", 0.0f);
        _defenseFieldMaterial.SetFloat("_Offset", 0.01f);

        Singleton.nui.hud.isChangeCoverLeftButtonVisible = false;
        Singleton.nui.hud.isChangeCoverRightButtonVisible = false;

        ISoundEffect buttonSound = SoundManager.Instance.GetEffect("shield_button");
        buttonSound.Play();
        buttonSound.Dispose();
        using (var sound = SoundManager.Instance.GetEffect("shield_loop"))
            if (sound != null)
            {
                _defenseFieldSound = sound.SpawnInstance();
                _defenseFieldSound.Play();
            }
    }

    public void DeactivateDefenseField()
    {
        if (_defenseField)
        {
            Destroy(_defenseField);
            _defenseField = null;
            _defenseFieldMaterial = null;

            Singleton.nui.hud.isChangeCoverLeftButtonVisible = true;
            Singleton.nui.hud.isChangeCoverRightButtonVisible = true;

            if (_defenseFieldSound != null)
            {
                _defenseFieldSound.Stop();
                _defenseFieldSound.Dispose();
                _defenseFieldSound = null;
            }
        }
    }

    private void UpdateDefenseField()
    {
        if (_defenseField)
        {
            Func<float, float, float> computeStrength = delegate(float time, float duration)
            {
                float flickr = (2 - Mathf.Sin(Time.timeSinceLevelLoad * time * 25)) / 2;
                if (time < _defenseFieldFadeInDuration)
                {
                    return Mathf.Clamp01(time / _defenseFieldFadeInDuration * flickr);
                }
                else if (time > duration - _defenseFieldFadeOutDuration)
                {
                    return Mathf.Clamp01(((duration - time)) / _defenseFieldFadeOutDuration * flickr);
                }
                else
                {
                    return 1;
                }
            };
            Func<float, float, float> computeThickness = delegate(float time, float duration)
            {
                const float bottomLine = 0.5f;

                if (time < _defenseFieldFadeInDuration)
                {
                    return (bottomLine + ((1 - time / _defenseFieldFadeInDuration) * (1 - bottomLine)));
                }
                else if (time > duration - _defenseFieldFadeOutDuration)
                {
                    return (bottomLine + ((1 - ((duration - time)) / _defenseFieldFadeOutDuration) * (1 - bottomLine)));
                }
                else
                {
                    return bottomLine;
                }
            };
            float height = Height();
            _defenseField.transform.position = transform.position + Vector3.up * height / 4;
            _defenseField.transform.rotation = Quaternion.AngleAxis(90, Vector3.right);
            _defenseField.transform.SetScale(1.75f * height, 1.75f * height, 2f * height);
            _defenseFieldMaterial.SetFloat("_Strength", computeStrength(_defenseFieldTime, _defenseFieldDuration) - _defenseFieldStability * 0.75f);
            _defenseFieldMaterial.SetFloat("_Thickness", computeThickness(_defenseFieldTime, _defenseFieldDuration) + _defenseFieldStability * 0.5f);
            _defenseFieldMaterial.SetFloat("_AppearanceAltitude", transform.position.y + height);
            _defenseFieldMaterial.SetFloat("_DisappearanceAltitude", transform.position.y);
            _defenseFieldStability -= 2.0f * Time.deltaTime;
            _defenseFieldStability = Mathf.Clamp01(_defenseFieldStability);
            _defenseFieldTime += Time.deltaTime;
            if (_defenseFieldTime > _defenseFieldDuration)
            {
                DeactivateDefenseField();
            }
            else
            {
                Singleton.nui.hud.isChangeCoverLeftButtonVisible = false;
                Singleton.nui.hud.isChangeCoverRightButtonVisible = false;
            }
        }
    }

    private void AbsorbDamage(DamageInfo damageInfo)
    {
        if (_defenseField)
        {
            _defenseFieldStability += 0.33f;
            if (damageInfo is HitInfo)
            {
                float height = Height();
                HitInfo hitInfo = damageInfo as HitInfo;
                hitInfo.hitPoint += (Scene.MainCamera.transform.forward - hitInfo.momentum.normalized).normalized * height;
                hitInfo.ammoType = WeaponData.AmmoType.Cryo;
            }
            if (_defenseFieldHP >= damageInfo.damage)
            {
                _defenseFieldHP -= damageInfo.damage;
                damageInfo.damage = 0;
            }
            else
            {
                float remainingDamage = damageInfo.damage - _defenseFieldHP;
                _defenseFieldHP = 0;
                if (_defenseFieldTime < _defenseFieldDuration - _defenseFieldFadeOutDuration)
                {
                    _defenseFieldTime = _defenseFieldDuration - _defenseFieldFadeOutDuration;
                }
                damageInfo.damage = remainingDamage;
            }
        }
    }
    #endregion

    #region Hostile responses
    public bool IsHostileResponseActive()
    {
        return (_hostileResponseMaterial != null);
    }

    public float ModifyDamageToEnemies(float damageToEnemies)
    {
        if (!IsHostileResponseActive())
        {
            return damageToEnemies;
        }
        return damageToEnemies * (1 + _hostileResponseDamageToEnemies / 100);
    }

    public float ModifyDamageToCovers(float damageToCovers)
    {
        if (!IsHostileResponseActive())
        {
            return damageToCovers;
        }
        return damageToCovers * (1 + _hostileResponseDamageToCovers / 100);
    }

    public void ActivateHostileResponse(float duration, float damageToEnemies, float damageToCovers)
    {
        _hostileResponseDuration = duration;
        _hostileResponseTime = 0;
        _hostileResponseDamageToEnemies = damageToEnemies;
        _hostileResponseDamageToCovers = damageToCovers;
        _hostileResponseFadeInDuration = Mathf.Min(0.75f, _hostileResponseDuration / 3);
        _hostileResponseFadeOutDuration = Mathf.Min(0.75f, _hostileResponseDuration / 3);
        _hostileResponseMaterial = Instantiate(Singleton.visual.redForceField) as Material;
        _hostileResponseMaterial.SetFloat("_Strength", 0.0f);
        _hostileResponseMaterial.SetFloat("_Thickness", 0.0f);
        _hostileResponseMaterial.SetFloat("_Offset", 0.00625f);
        _hostileResponseMaterial.SetFloat("_AppearanceAltitude", -transform.position.y);
        _hostileResponseMaterial.SetFloat("_DisappearanceAltitude", -transform.position.y);

        for (int i = 0; i < humanWeapon.GetNumWeapons(); ++i)
        {
            Transform weaponModel = humanWeapon.GetWeaponModel(i);
            MeshRenderer meshRend = weaponModel.GetComponentInChildren<MeshRenderer>();
            Singleton.visual.AddMaterial(meshRend, _hostileResponseMaterial);
        }

        ISoundEffect buttonSound = SoundManager.Instance.GetEffect("charge_shot_button");
        buttonSound.Play();
        buttonSound.Dispose();
    }

    private void UpdateHostileResponse()
    {
        if (_hostileResponseMaterial)
        {
            Func<float, float, float> computeStrength = delegate(float time, float duration)
            {
                float flickr = (2 - Mathf.Sin(Time.timeSinceLevelLoad * time * 25)) / 2;
                if (time < _hostileResponseFadeInDuration)
                {
                    return Mathf.Clamp01(time / _hostileResponseFadeInDuration * flickr);
                }
                else if (time > duration - _hostileResponseFadeOutDuration)
                {
                    return Mathf.Clamp01(((duration - time) / _hostileResponseFadeOutDuration) * flickr);
                }
                else
                {
                    return 1;
                }
            };
            Func<float, float, float> computeThickness = delegate(float time, float duration)
            {
                const float bottomLine = 0.875f;

                if (time < _hostileResponseFadeInDuration)
                {
                    return (bottomLine + ((1 - time / _hostileResponseFadeInDuration) * (1 - bottomLine)));
                }
                else if (time > duration - _hostileResponseFadeOutDuration)
                {
                    return (bottomLine + ((1 - ((duration - time)) / _hostileResponseFadeOutDuration) * (1 - bottomLine)));
                }
                else
                {
                    return bottomLine;
                }
            };

            _hostileResponseMaterial.SetFloat("_Strength", 2.0f * computeStrength(_hostileResponseTime, _hostileResponseDuration));
            _hostileResponseMaterial.SetFloat("_Thickness", computeThickness(_hostileResponseTime, _hostileResponseDuration));
            _hostileResponseMaterial.SetFloat("_Offset", 0.00625f + Util.Range(-0.00385f, 0.00385f));
            _hostileResponseTime += Time.deltaTime;
            if (_hostileResponseTime > _hostileResponseDuration)
            {
                for (int i = 0; i < humanWeapon.GetNumWeapons(); ++i)
                {
                    Transform weaponModel = humanWeapon.GetWeaponModel(i);
                    MeshRenderer meshRend = weaponModel.GetComponentInChildren<MeshRenderer>();
                    Singleton.visual.RemoveMaterial(meshRend, _hostileResponseMaterial);
                }
                Destroy(_hostileResponseMaterial);
                _hostileResponseMaterial = null;
            }
        }
    }
    #endregion

    public int Level
    {
        get { return Singleton.playerInfo.stats.level; }
    }

    #region Grid
    public bool IsGridEnabled
    {
        get { return _gridProjector ? _gridProjector.gameObject.activeSelf : false; }
        set { if (_gridProjector) _gridProjector.gameObject.SetActive(value); }
    }

    public Color GridColor
    {
        get { return _gridProjector ? _gridProjector.material.GetColor("_Color") : Color.black; }
        set { if (_gridProjector) _gridProjector.material.SetColor("_Color", value); }
    }
    #endregion

    public bool IsPosing() { return state is Posing; }

    public bool WillPose()
    {
        return state is Posing || Util.FirstOfType<Posing, FullState>(states.xhistory) == null;
    }
}
