using UnityEngine;
using Zenmetor.SoundManager;
using System.Linq;

/// <summary>
/// Firearm registers itself with the projectile manager on Init and removes itself on destroy, so
/// the manager only ever drives firearms that have been initialised and are still alive.
/// </summary>
public class Firearm : Weapon {
    private FirearmData _data;
    private float _cooldownTime;
    private int _burstShotsLeft;
    private float _currSpreadAngle;

    /// <summary>
    /// Gets firearm's data
    /// </summary>
    public FirearmData data {
        get { return _data; }
    }

    /// <summary>
    /// Gets progessive tracer distance
    /// </summary>
    public float tracerProgressiveDistance { get { return _data.tracerProgressiveDistance; } }

    /// <summary>
    /// Gets progessive tracer width
    /// </summary>
    public float tracerProgressiveWidth { get { return _data.tracerProgressiveWidth; } }

    /// <summary>
    /// Gets tracer width
    /// </summary>
    public float tracerWidth { get { return _data.tracerWidth; } }

    /// <summary>
    /// Gets tracer length scale
    /// </summary>
    public float tracerLengthScale { get { return _data.tracerLengthScale; } }

    /// <summary>
    /// Gets a flag showing whether the burst mode is enabled or not
    /// </summary>
    public bool burstModeEnabled { get { return burstNumShots > 1; } }

    /// <summary>
    /// Gets the bullet mass
    /// </summary>
    public float bulletMass { get { return _data.bulletMass; } }

    /// <summary>
    /// Invoked whenever the weapon haveng started reloading
    /// </summary>
    public override void OnReloadBegins() {
        // If a reload effect is available, then start playing it at the muzzle
        if (reloadEffect != null) reloadEffect.Play(GetMuzzle(0).position);
    }

    /// <summary>
    /// Invoked whenever the weapon haveng reloaded
    /// </summary>
    public override void OnReloadCycle() {
    }

    /// <summary>
    /// Gets the spread angle of the weapon at the moment
    /// </summary>
    public override float GetSpreadAngle() {
        return _currSpreadAngle;
    }

    /// <summary>
    /// Gets the time left to the next shot in seconds
    /// </summary>
    public override float GetTimeToNextShot() {
        return _cooldownTime;
    }

    /// <summary>
    /// Initializes this weapon from the specified setup
    /// </summary>
    /// <param name="data">Weapon setup</param>
    public override Weapon Init(WeaponData data) {
        // Initialize the base
        base.Init(data);

        // The cast yields null when the setup is not FirearmData; every tracer and bullet mass
        // getter then dereferences null.
        _data = data as FirearmData;
        _currSpreadAngle = accuracy;
        // A negative burst count is clamped to zero so the shots-left counter never starts below
        // zero.
        _burstShotsLeft = Mathf.Max(burstNumShots, 0);
        // Add the weapon to bullet manager
        Scene.ProjectileManager.AddFirearm(this);
        return this;
    }


    /// <summary>
    /// Invoked whenever the object is destroyed
    /// </summary>
    protected override void OnDestroy() {
        // If the scene is destroyed already, don't do anything
        if (Scene.inst && Scene.ProjectileManager) {
            // Remove the weapon from bullet manager
            Scene.ProjectileManager.RemoveFirearm(this);
        }

        // Call the base
        base.OnDestroy();
    }

    /// <summary>
    /// Gets an angle between two vectors using the 3rd one as the pivot used to determine direction of clockwise angle change
    /// </summary>
    /// <param name="v1">First 3d vector</param>
    /// <param name="v2">Second 3d vector</param>
    /// <param name="axis">Third vector used as the pivot</param>
    public static float GetAngle(Vector3 v1, Vector3 v2, Vector3 axis) {
        // Get the angle between two vectors scalar product
        float trigApproximate = Vector3.Dot(v1, v2);
        // An owerflow can happen here, so we need to detect it beforehand
        if (trigApproximate > 1.0f)
            trigApproximate = 0.0f;
        else if (trigApproximate < -1.0f)
            trigApproximate = Mathf.PI;
        else
            // The angle itself is acos of trigApproximate
            trigApproximate = Mathf.Rad2Deg * Mathf.Acos(trigApproximate);

        // Check out if a normal is collinear to the pivot
        Vector3 cross = Vector3.Cross(v1, v2);
        // When the vectors are parallel or opposite the cross product is zero and has no usable
        // sign, so the unsigned angle is returned as is.
        if (!Mathf.Approximately(cross.sqrMagnitude, 0f))
            // 3rd sign multyplication shows if the two planes are in the same direction compared to the pivot
            trigApproximate *= Mathf.Sign(Vector3.Dot(cross, axis));

        // Out-of-range dot products return 0 for the above-1 case and PI (not 180) for the below
        // -1 case, so the result is in degrees except for that one branch.
        return trigApproximate;
    }

    /// <summary>
    /// Behavioral physics and game logic update callback
    /// </summary>
    protected override void Update() {
        // Restore spread angle under current conditions and with the current shot
        _currSpreadAngle = accuracy;

        // Update the base
        base.Update();
    }

    /// <summary>
    /// Gets a flag showing whether the weapon should be fired or the burst should continue
    /// </summary>
    private bool fireTrigger { get { return owner.IsActuallyShooting(this); } }


    /// <summary>
    /// Gets a flag showing whether the weapon's burst should be continued
    /// </summary>
    private bool burstTrigger { get { return burstModeEnabled && BurstShotsLeft < burstNumShots && BurstShotsLeft > 0; } }

    /// <summary>
    /// Gets a flag showing whether the weapon can be fired or not
    /// </summary>
    public override bool CanShoot() {
        bool ableToFire = true;
        ableToFire &= gameObject.activeSelf;
        // A negative clip size means an unlimited clip; a zero clip size can never fire.
        ableToFire &= (GetAmmoClipSize() < 0 || GetAmmoClipSize() > 0 && GetAmmoInClip() > 0);
        ableToFire &= !IsOverheat();

        return ableToFire;
    }

    /// <summary>
    /// Gets a flag showing whether the weapon should fire or not
    /// </summary>
    public override bool IsTriggered() {
        // Automatic weapons ignore the cooldown here, so only non-automatic ones wait until
        // CooldownTime reaches zero.
        return (burstTrigger || fireTrigger) && (isAutomatic || CooldownTime <= 0f);
    }

    /// <summary>
    /// Gets or sets the number of shots left in the burst
    /// </summary>
    public int BurstShotsLeft { get { return _burstShotsLeft; } set { _burstShotsLeft = value; } }

    /// <summary>
    /// Gets or sets the cooldown time before the next shot in seconds
    /// </summary>
    public float CooldownTime { get { return _cooldownTime; } set { _cooldownTime = value; } }

    /// <summary>
    /// Gets the position where the weapon is shooting to
    /// </summary>
    public Vector3 ShootingTo { get { return owner.ShootingTo(); } }

    /// <summary>
    /// Gets the number of barrels of the weapon
    /// </summary>
    public int NumBarrels {
        get {
            if (operation == WeaponData.OperationType.DualWield) {
                // A player fires from two barrels only in BothHands mode; any non-player
                // dual-wield owner always uses two.
                return owner is Player ? (owner as Player).dualWieldMode == Player.DualWieldMode.BothHands ? 2 : 1 : 2;
            } else {
                return 1;
            }
        }
    }

    /// <summary>
    /// Gets the muzzle location for the specified barrel
    /// </summary>
    /// <param name="barrelID">Index of the barrel</param>
    public override Transform GetMuzzle(int barrelID) {
        // If the weapon can work in different modes and the owner is a player
        if (operation == WeaponData.OperationType.DualWield && owner is Player) {
            // Switch barrels
            switch ((owner as Player).dualWieldMode) {
                case Player.DualWieldMode.LeftHand:
                    // In left-hand mode barrels 0 and 1 are swapped so barrel 0 maps to the left
                    // muzzle; any other index passes through unchanged.
                    barrelID = barrelID == 0 ? 1 : 0;
                    break;

                case Player.DualWieldMode.RightHand:
                    break;
            }
        }

        return owner.GetMuzzle(this, barrelID);
    }

    /// <summary>
    /// Invoked whenever the bullet is created
    /// </summary>
    /// <param name="projectileId">Projectile Id</param>
    public void OnCreateProjectile(int projectileId) {
        // If the owner is a player, then throw some graphics
        if (owner is Player) {
            Scene.Camera.OnWeaponShot();
            switch (cartridge) {
                case WeaponData.CartridgeType.SniperRifleCartridge:
                    Scene.Camera.Shake(0.3f, 0.055f, 50.0f, 2.5f);
                    Scene.Camera.Flinch(0.4f, new Vector3(Random.Range(-1.0f, -2.0f), Random.Range(-1.0f, 1.0f), 0.0f));
                    break;
                case WeaponData.CartridgeType.ShotgunShell:
                    Scene.Camera.Shake(new Vector3(Random.Range(-0.3f, 0.3f), Random.Range(-1.0f, 1.0f), -1.0f), 0.33f, 0.0575f, 20.0f, 2.5f);
                    break;
                default:
                    break;
            }
        }

        // Spent a bullet from the gun magazine
        SpentAmmo(1);

        // The weapon doesn't overheat while the player's hostile response is active
        if (owner is Player && (owner as Player).IsHostileResponseActive()) {
            // Do not add heat
        }
        else {
            // Add heat to the weapon
            AddHeat(1);
        }
        // Spend a burst shot
        _burstShotsLeft--;
        // Clamped at zero so extra shots beyond the burst never drive the counter negative, which
        // would break burstTrigger.
        _burstShotsLeft = _burstShotsLeft < 0 ? 0 : _burstShotsLeft;

        // If there is an owner
        if (owner != null)
            // Inform it about shooting
            owner.OnWeaponShot();

        // Raised even when the owner is not a Character, in which case the listener receives null.
        Singleton.events.onWeaponShot.Invoke(owner as Character, this);
        // If there is a shot effect
        if (shotEffect != null)
            // Play it at the muzzle
            shotEffect.Play(GetMuzzle(0).position);
    }

    /// <summary>
    /// Invoked whenever the bullet is hitting the surface
    /// </summary>
    /// <param name="hitObject">Hit game object</param>
    /// <param name="hit">Hit info</param>
    public void OnCollideProjectile(GameObject hitObject, ref RaycastHit hit, ref Vector3 projectilePos, ref Vector3 projectileVel) {
        // Get the owner's character
        Character shootingEnemy = owner as Character;

        float damageToCover = damageToCovers;
        bool isPlayer = shootingEnemy is Player;
        Player player = isPlayer ? (Player)shootingEnemy : null;
        // If the owner is in point shooting mode, the hit is not processed
        if (isPlayer && player.isPointShooting)
            return;

        // If a game object has rigidbody
        Rigidbody hitRigidbody;
        // Get the rigidbody
        hitRigidbody = hitObject.rigidbody ? hitObject.rigidbody : Util.FindComponentInParents<Rigidbody>(hitObject);
        // Kinematic bodies ignore velocity changes, so only dynamic ones get pushed; e.g. bullet
        // mass 0.01 at 400 m/s on a 2 kg body adds 2 m/s.
        if (hitRigidbody != null && !hitRigidbody.isKinematic) {
            // Set the wanted speed for the hit object
            hitRigidbody.velocity += projectileVel * _data.bulletMass / hitRigidbody.mass;
        }

        // Damage starts at 0 and is filled in below once the kind of target is known.
        HitInfo hitInfo = new HitInfo(0f, DamageInfo.Type.Bullet, ammunition, shootingEnemy, projectileVel * _data.bulletMass, _data.stunChance, _data.stunTime, _data.painChance * Scene.Mission.PainMod(), criticalMultiplier, hit.point, hitObject, 0f, data.weakSpotDistance);

        Character hitCharacter;
        // Get critical info
        float healthRatio;
        bool isHitCharacterKilled;

        // Check if we shoot fully charged bullet
        bool isCharged = isPlayer && player.costumeData.chargeShot && Util.Chance(player.costumeData.chargeShotProbability / (rateOfFire * numPellets));

        // Choose a behaviour in a case of every possible ammunition type
        switch (ammunition) {
            case WeaponData.AmmoType.Explosive:
                // If has shock
                if (shockDPS > 0f && shockDuration > 0f && Util.Chance(shockChance)) {
                    // Deal the explosive damage around the projectile
                    Util.ExplosionDealsDamage(shockDPS * shockDuration, 0f, 0f, projectilePos, 1f, 0f, shootingEnemy, null, 1f, c => true);
                }
                break;
            default:
                break;
        }

        // Get a character from the hit object
        hitCharacter = Util.FindComponentUpwards<Character>(hitObject);
        // If it is a character
        if (hitCharacter != null) {
            // Init critial value
            healthRatio = 0;
            // Check if shooting character uses ballistics
            if (shootingEnemy.IsBallisticsUsed()) {
                // With ballistics the owner computes the damage itself and healthRatio stays 0, so
                // hit feedback shows no health loss.
                hitInfo.damage = shootingEnemy.ProjectileDamage(hitCharacter, null, false);
                hitCharacter.OnDamage(hitInfo);
            }
            // Check if hit character is robot
            else if (hitCharacter.IsRobot() || hitCharacter.IsRobotHeavy() || hitCharacter is Drone || hitCharacter is Chicken) {
                // Damage him and get resulted critical info
                hitInfo.damage = isPlayer ? player.ModifyDamageToEnemies(damageToRobots) : damageToRobots;
                hitCharacter.OnDamage(hitInfo);
                healthRatio = hitInfo.actualDamage / hitCharacter.healthTotal;
            }
            else {
                // Damage him and get resulted critical info
                hitInfo.damage = isPlayer ? player.ModifyDamageToEnemies(damageToHumans) : damageToHumans;
                hitCharacter.OnDamage(hitInfo);
                healthRatio = hitInfo.actualDamage / hitCharacter.healthTotal;
            }
            // Compared against the requested damage, not actualDamage, so this can be true even
            // when resistances reduce the real hit.
            isHitCharacterKilled = hitCharacter.health <= hitInfo.damage;
            switch (ammunition) {
                case WeaponData.AmmoType.Electric:
                    if (shockDPS > 0f && shockDuration > 0f) {
                        if (Util.Chance(shockChance) || isHitCharacterKilled) {
                            // The shock damage per target type is 1% of factor times the base
                            // damage, e.g. shockDPS 5 with 8 pellets gives 0.4 times
                            // damageToHumans.
                            float factor = shockDPS * numPellets;
                            hitCharacter.gameObject.AddComponent<ElectroShock>().
                                                 Init(projectilePos, shockDuration,
                                                      0.01f * factor * damageToHumans,
                                                      0.01f * factor * damageToRobots,
                                                      0.01f * factor * damageToCovers,
                                                      ammunition, shootingEnemy);
                        }
                    }
                    break;
                case WeaponData.AmmoType.Cryo:
                    if (shockDPS > 0f && shockDuration > 0f) {
                        if (Util.Chance(shockChance) || isHitCharacterKilled) {
                            float factor = shockDPS * numPellets;
                            hitCharacter.gameObject.AddComponent<CryoShock>().
                                                 Init(projectilePos, shockDuration,
                                                      0.01f * factor * damageToHumans,
                                                      0.01f * factor * damageToRobots,
                                                      0.01f * factor * damageToCovers,
                                                      ammunition, shootingEnemy);
                        }
                    }
                    break;
            }
            // If the bullet is charged
            if (isCharged) {
                // Offset a quarter unit along the normal so the effect sits outside the hit
                // surface.
                Scene.EffectsManager.OnChargedHit(hit.point + hit.normal * 0.25f, hit.normal);
                // Get the player's costume electro damage
                float electroDamage = player.costumeData.chargeShotDamage;
                // Randomize shock duration
                float shockDuration = Util.Range(1f, 2f);
                // Add a special component to shock the enemy
                hitCharacter.gameObject.AddComponent<ElectroShock>().
                                        Init(projectilePos, shockDuration,
                                             electroDamage / shockDuration,
                                             electroDamage / shockDuration,
                                             electroDamage / shockDuration,
                                             WeaponData.AmmoType.Electric, shootingEnemy);
                // If we need to chain the damage
                if (player.costumeData.chargeShotChainDamage) {
                    // For every enemy in scene
                    foreach (var enemy in Scene.Enemies)
                        // If it is not the current enemy
                        if (enemy != hitCharacter) {
                            // Try to chain the damage
                            if ((enemy.transform.position - hitCharacter.transform.position).magnitude < player.costumeData.chargeShotRadius)
                                enemy.gameObject.AddComponent<ElectroShock>().
                                                  Init(enemy.Center(), shockDuration,
                                                       electroDamage / shockDuration,
                                                       electroDamage / shockDuration,
                                                       electroDamage / shockDuration,
                                                       WeaponData.AmmoType.Electric, shootingEnemy);
                        }
                }
            }

            // Runs for every hit character, whichever character fired the bullet.
            Scene.Camera.ShowHitFeedback(healthRatio, 0.33f);
        }

        // Trying to find a destructible (it could be in any parent)
        Destructible hitDestructible = hitCharacter == null ? Util.FindComponentUpwards<Destructible>(hitObject) : null;
        // If we hit a destructible
        if (hitDestructible != null && (hitDestructible.isVulnerableToPlayerWeapon || !(hitInfo.source is Player))) {
            // Check if shooting character uses ballistics
            if (shootingEnemy.IsBallisticsUsed()) {
                // The ballistic damage for covers replaces damageToCovers before the player
                // modifier is applied.
                damageToCover = shootingEnemy.ProjectileDamage(null, hitDestructible, false);
            }
            hitInfo.damage = isPlayer ? player.ModifyDamageToCovers(damageToCover) : damageToCover;
            // If it is destructible with damaging as a priority and it can be damaged, we shoot 'em now, or wait to do it after effect
            if (hitDestructible.CanBeDamaged(hitInfo) && hitDestructible.GetDestructiblePriority() == Destructible.Priority.BeforeEffects) {
                // Priority decides whether damage lands before or after the hit effect, so an
                // object destroyed here never gets the effect played on it.
                hitDestructible.OnDamage(hitInfo);
            }
        }

        // Charged hits on characters replace the normal hit effect with a single sound.
        if (isCharged && hitCharacter)
            // Play the particular electro sound
            Scene.EffectsManager.PlayCachedSound("charge_hit", hitInfo.hitPoint);
        else
            Scene.EffectsManager.OnHit(hitCharacter, hit.collider, hitInfo.hitPoint, hit.normal, projectileVel, false, hitInfo, this);

        // Check for the destructible again
        if (hitDestructible != null) {
            // If it is destructible with damaging after effects and it can be damaged, we shoot 'em now
            if (hitDestructible.CanBeDamaged(hitInfo) && hitDestructible.GetDestructiblePriority() == Destructible.Priority.AfterEffects) {
                hitDestructible.OnDamage(hitInfo);
            }
            switch (ammunition) {
                case WeaponData.AmmoType.Incendiary:
                    if (shockDPS > 0f && shockDuration > 0f && Util.Chance(shockChance)) {
                        float factor = shockDPS * numPellets;
                        hitDestructible.gameObject.AddComponent<ThermalShock>().
                                        Init(projectilePos, shockDuration,
                                             0.01f * factor * damageToHumans,
                                             0.01f * factor * damageToRobots,
                                             0.01f * factor * damageToCovers,
                                             ammunition, shootingEnemy);
                    }
                    break;
            }
        }

        // If we shot something that wasn't character or destructible, count it as missed shot
        if (hitCharacter == null && hitDestructible == null && shootingEnemy.IsBallisticsUsed())
            shootingEnemy.ProjectileDamage(null, null, true);
    }
}
