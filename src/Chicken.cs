/*
 * Runs an armed enemy through a plan of states. Each frame it tracks the Hive's target and turns
 * to it while aiming or firing. It ends a walk when it reaches its point, and a timed state when
 * that runs out. An empty plan gets aim, fire and wait when the Hive allows, otherwise a walk to a
 * random chicken place and a wait. Entering Firing plans the shots' damage, and a scan sets the
 * weak spot that ModifyDamage scales.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// A walking robot: it strides between the level's chicken places, and when the Hive lets it, stops
/// to aim at its target and fire its weapon (its shots hit by plan, see Character.PlanShooting). A
/// scan finds its weak spot, which takes more damage.
/// </summary>
public class Chicken : Character, IShooter
{
    protected class Waiting : Staying { }
    protected class Walking : Moving
    {
        public Walking(Vector3 to) : base(to) { }
    }
    protected class Aiming : Staying { }
    protected class Firing : Staying { }

    Weapon _weapon;
    Transform _muzzle;
    bool _isShooting;
    Vector3 _shootingTo;
    float _lastAttackTime;
    Collider _weakSpot;
    float _weakSpotDamageModifier = 1f;
    bool _weakSpotIsExplosive;

    public override void Init(Hive.EnemyInfo newEnemyInfo)
    {
        base.Init(newEnemyInfo);
        LogTo("Char.Chicken");
        _lastAttackTime = TimeStarted();
    }

    protected override void Start()
    {
        base.Start();

        GameObject muzzle = Util.FindChildInHierarchy(gameObject, "Muzzle");
        // Without a child named Muzzle, the weapon is parented to and fires from the robot's own
        // transform.
        _muzzle = muzzle ? muzzle.transform : transform;

        if (!string.IsNullOrEmpty(data.weapons))
        {
            // Picks one of data.weapons at random by its listed weights; with none listed the
            // robot stays unarmed and PlanNext never attacks.
            _weapon = Singleton.data.weapons[Util.RandomByWeights(Util.HumanListToDict(data.weapons))].Create();
            Util.SetParentAndReset(_weapon.transform, _muzzle);
            _weapon.SetOwner(this);
        }
    }

    #region FSM
    protected override CharState Specify(CharState state)
    {
        if (state.GetType() == typeof(Staying))
            return new Waiting();
        return base.Specify(state);
    }

    protected override void OnEnter(CharState state)
    {
        // Of what its dps has fired since the last attack, at most half is planned to land.
        if (state is Firing && _weapon)
        {
            // Example: dps 10 and 3 seconds since the last attack give 30 fired, of which at most
            // min(15, plannedDamage) is planned.
            float fireAmount = data.dps * (Time.time - _lastAttackTime);
            _lastAttackTime = Time.time;
            PlanShooting(fireAmount, Mathf.Min(fireAmount * 0.5f, plannedDamage), new[] { _weapon });
        }
        base.OnEnter(state);
    }

    protected override void OnUpdate(CharState state)
    {
        Character target = Scene.Exists() ? Hive.GetTarget(this) : null;
        _isShooting = state is Firing && target;
        if (state is Aiming && target)
            _shootingTo = target.Center();
        if (state is Aiming || state is Firing)
            RotateTo(_shootingTo, _rotationSpeed * Time.deltaTime);

        Walking walking = state as Walking;
        Vector3 left = walking != null ? walking.to - transform.position : Vector3.zero;
        left.y = 0;
        // A walk ends within 0.05 of its point on the ground plane, height ignored; other states
        // end once alive with progress at 1.
        bool done = walking != null ? left.magnitude < 0.05f : state is Alive && state.progress >= 1;
        if (done)
        {
            // With nothing more planned, it attacks when allowed and else walks on.
            if (!states.xplan.Skip(1).Any())
                PlanNext(target);
            // The next states are planned before Done ends the current one, and returning skips
            // the base update for this frame.
            states.Done();
            return;
        }

        base.OnUpdate(state);
    }

    void PlanNext(Character target)
    {
        Hive hive = Scene.Exists() ? Scene.Hive : null;
        // With no Hive in the scene the robot attacks freely; with one, it attacks only when the
        // Hive grants the shot.
        if (target && _weapon && (!hive || hive.AskForShooting(this)))
        {
            states.Plan(
                new Aiming().SetDuration(Util.ApplyRandomness(data.tPreShoot, data.rPreShoot)) as CharState,
                new Firing().SetDuration(Util.ApplyRandomness(data.tShoot, data.rShoot)) as CharState,
                new Waiting().SetDuration(Util.ApplyRandomness(data.tPostShoot, data.rPostShoot)) as CharState);
            return;
        }

        // When the level has no chicken place there is no walk, but the wait below is still
        // planned.
        ChickenPlace place = Util.RandomFrom(FindObjectsOfType<ChickenPlace>());
        if (place)
            states.Plan(new Walking(place.transform.position));
        states.Plan(new Waiting().SetDuration(Util.ApplyRandomness(data.tCovered, data.rCovered)) as CharState);
    }
    #endregion

    #region IShooter
    public void OnWeaponShot() { }

    public bool IsActuallyShooting(Weapon weapon)
    {
        return _isShooting;
    }

    public Vector3 ShootingTo()
    {
        return _shootingTo;
    }

    public Transform GetMuzzle(Weapon weapon, int barrel)
    {
        return _muzzle;
    }

    public bool IsInCover()
    {
        return false;
    }
    #endregion

    #region Weak spot
    public override void Scan(float damageModifier, bool scanExplosivePoints)
    {
        if (IsScanned())
            return;
        // The weak spot is the first BoxCollider found on the robot or its children.
        _weakSpot = GetComponentInChildren<BoxCollider>();
        _weakSpotDamageModifier = damageModifier;
        // As with drones, a scanned weak spot is explosive at a 15% chance.
        _weakSpotIsExplosive = scanExplosivePoints && Util.Chance(15);
        base.Scan(damageModifier, scanExplosivePoints);
    }

    public override Collider GetWeakSpot()
    {
        return _weakSpot;
    }

    public override bool WeakSpotIsExplosive()
    {
        return _weakSpotIsExplosive;
    }

    protected override float ModifyDamage(float damage, DamageInfo info)
    {
        HitInfo hit = info as HitInfo;
        if (hit != null && hit.hitObject && IsWeakSpotHit(_weakSpot, hit.hitPoint, hit.weakSpotDistance))
        {
            // Only hits on the weak spot are scaled and counted in the mission's weak-spot hits;
            // the modifier is 1 until a scan sets it.
            damage *= _weakSpotDamageModifier;
            Singleton.statistics.missionStatistics.weakSpotHits += 1;
        }
        return base.ModifyDamage(damage, info);
    }
    #endregion
}
