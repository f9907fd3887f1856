using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// A soldier the Hive runs: it walks to the cover it is given, waits in it, and when the Hive's
/// quotas let it, leans out to attack (before-shoot, pre-shoot aiming, shooting, post-shoot, timed
/// by its data), throws a grenade, or moves to another cover. Its shots hit by plan (see
/// Character.PlanShooting). Without a Hive nothing limits it.
/// </summary>
public class Bot : Human
{
    enum Phase { Covered, BeforeShoot, PreShoot, Shoot, PostShoot }

    const float CoveringTime = 1.5f;

    Phase _phase = Phase.Covered;
    float _phaseLeft;
    float _lastAttackTime;
    bool _shootOnMove;
    Character _target;

    public override void Init(Hive.EnemyInfo newEnemyInfo)
    {
        base.Init(newEnemyInfo);
        LogTo("Char.Human.Bot");

        _lastAttackTime = TimeStarted();
        _phaseLeft = Util.ApplyRandomness(data.tCovered, data.rCovered);
    }

    protected override void Start()
    {
        base.Start();

        if (!string.IsNullOrEmpty(data.weapons))
        {
            string weaponId = WeaponId(Util.RandomByWeights(Util.HumanListToDict(data.weapons)));
            if (weaponId != null)
                inventory.AddWeapon(weaponId);
        }

        Hive hive = SceneHive();
        Cover cover = hive ? hive.DemandCover(this, enemyInfo.firstCover) : enemyInfo.firstCover;
        if (cover)
            GoToCover(cover);
    }

    // The data names a weapon by id, or by its type in lower case: then the weapon of that type
    // closest to the enemy's tier.
    string WeaponId(string entry)
    {
        if (Singleton.data.weapons.ContainsKey(entry))
            return entry;
        return Singleton.data.weapons.Values
            .Where(w => w.type.ToString().ToLower() == entry)
            .OrderBy(w => Mathf.Abs(w.tier - data.tier))
            .Select(w => w.id)
            .FirstOrDefault();
    }

    #region FSM
    protected override void OnUpdate(CharState state)
    {
        if (state is Alive && Think(state))
            return;

        base.OnUpdate(state);
    }

    // Decides what to do in the state; true when it changed the state.
    bool Think(CharState state)
    {
        _target = Scene.Exists() ? Hive.GetTarget(this) : null;
        _phaseLeft -= Time.deltaTime;

        // Fail-safe: covering in or out and reloading end when their animations say so; should an
        // animation not tell, they end after their usual time.
        if (upperState is Reloading && upperState.time > inventory.weapon.reloadingTime)
            upperStates.Done();
        if ((state is CoveringIn || state is CoveringOut) && state.time > CoveringTime)
        {
            states.Done();
            return true;
        }

        MovingToCover moving = state as MovingToCover;
        if (moving != null)
        {
            wantToShoot = isShooting = _shootOnMove && _target;
            if (wantToShoot)
                shootingTo = _target.Center();

            // At the cover it is taken (the animator does so too when it plays the take-cover
            // animation first).
            Vector3 left = moving.cover.insideCharacterPosition - transform.position;
            left.y = 0;
            if (left.magnitude < 0.05f)
            {
                TryCoverIn();
                return true;
            }
            return false;
        }

        if (state is Standing)
        {
            wantToShoot = isShooting = false;
            Hive hive = SceneHive();
            Cover cover = hive && Util.DoRarely(this, "demand_cover", 1f) ? hive.DemandCover(this, null) : null;
            if (cover)
            {
                GoToCover(cover);
                return true;
            }
            return false;
        }

        if (state is CoveredIn)
            return ThinkCovered();

        if (state is CoveredOut)
            return ThinkAttack();

        return false;
    }

    bool ThinkCovered()
    {
        wantToShoot = isShooting = false;

        // Back from an attack, or sent back in to reload: rest before the next decision.
        if (_phase != Phase.Covered)
        {
            _phase = Phase.Covered;
            _phaseLeft = Util.ApplyRandomness(data.tAfterShoot, data.rAfterShoot) + Util.ApplyRandomness(data.tCovered, data.rCovered);
        }

        if (_phaseLeft > 0 || IsReloading() || !(upperState is UpperNone))
            return false;

        _phaseLeft = Util.ApplyRandomness(data.tCovered, data.rCovered);

        if (_target && data.HasMod("grenade") && Ask(h => h.AskForThrowingGrenade(this)))
        {
            Throw();
            return false;
        }

        bool allowed = inventory.weapon is Launcher ? Ask(h => h.AskForShootRocket(this)) :
            IsSniper() ? Ask(h => h.AskForSnipering(this)) : Ask(h => h.AskForShooting(this));
        if (_target && inventory.weapon && allowed && CanCoverOut())
        {
            _phase = Phase.BeforeShoot;
            _phaseLeft = Util.ApplyRandomness(data.tBeforeShoot, data.rBeforeShoot);
            CoverOut();
            return true;
        }

        Hive hive = SceneHive();
        Cover cover = hive ? hive.AskForCover(this) : null;
        if (cover && cover != GetCover())
        {
            GoToCover(cover);
            return true;
        }

        return false;
    }

    bool ThinkAttack()
    {
        Hive hive = SceneHive();

        // Out of cover without an attack begun (after a stun, say): begin one.
        if (_phase == Phase.Covered)
        {
            _phase = Phase.BeforeShoot;
            _phaseLeft = Util.ApplyRandomness(data.tBeforeShoot, data.rBeforeShoot);
        }

        wantToShoot = _phase != Phase.BeforeShoot;
        isShooting = _phase == Phase.Shoot && _target;

        switch (_phase)
        {
        case Phase.BeforeShoot:
            if (_phaseLeft <= 0)
            {
                _phase = Phase.PreShoot;
                _phaseLeft = Util.ApplyRandomness(data.tPreShoot, data.rPreShoot) * (1 + PreShootTimeMod());
                if (hive && IsSniper())
                    hive.StartSnipering(this, _phaseLeft);
            }
            break;

        case Phase.PreShoot:
            // The aim follows the target while aiming and stays where it was once shooting, so a
            // target that takes cover in time is missed. A sniper's laser lock drops at once when
            // its target leaves cover.
            if (_target)
            {
                shootingTo = _target.Center();
                shootingToCharacter = _target;
                shootingToObject = _target.gameObject;
                if (IsSniper() && _target is Human && !(_target as Human).IsInCoverAny())
                    _phaseLeft = 0;
            }
            if (_phaseLeft <= 0)
            {
                if (hive)
                    hive.StopSnipering(this);
                _phase = Phase.Shoot;
                _phaseLeft = Util.ApplyRandomness(data.tShoot, data.rShoot);
                PlanAttack();
            }
            break;

        case Phase.Shoot:
            if (_phaseLeft <= 0)
            {
                _phase = Phase.PostShoot;
                _phaseLeft = Util.ApplyRandomness(data.tPostShoot, data.rPostShoot);
            }
            break;

        case Phase.PostShoot:
            if (_phaseLeft <= 0)
            {
                wantToShoot = isShooting = false;
                CoverIn();
                return true;
            }
            break;
        }

        return false;
    }

    // Of what its dps has fired since the last attack, at most half is planned to land, and never
    // more than is left to plan; a launcher gets its volley.
    void PlanAttack()
    {
        float fireAmount = data.dps * (Time.time - _lastAttackTime);
        _lastAttackTime = Time.time;
        PlanShooting(fireAmount, Mathf.Min(fireAmount * 0.5f, plannedDamage), new[] { inventory.weapon });

        Launcher launcher = inventory.weapon as Launcher;
        if (launcher)
            launcher.launches = Mathf.Max(1, launcher.burstNumShots);
    }

    void GoToCover(Cover cover)
    {
        _phase = Phase.Covered;
        _shootOnMove = inventory.weapon is Firearm && Ask(h => h.AskForShootOnMove(this));
        MoveToCover(cover);
    }

    public override void OnCoverWasChanged(Cover cover, Cover.Change change)
    {
        // A cover with nothing left standing is left for another.
        if (cover != GetCoverAny() || cover.IsCovered())
            return;

        Hive hive = SceneHive();
        Cover next = hive ? hive.DemandCover(this, null) : null;
        if (next && next != cover && IsAlive())
            GoToCover(next);
    }
    #endregion

    #region Damage
    protected override void OnHurt()
    {
        base.OnHurt();

        // A scanned informant gives up instead of dying, to be captured.
        if (health <= 0 && IsAlive() && IsInformant() && IsScanned())
            Surrender();
    }

    protected override void OnDying()
    {
        wantToShoot = isShooting = false;
        Hive hive = SceneHive();
        if (hive)
            hive.StopSnipering(this);
        base.OnDying();
    }
    #endregion

    #region Bot info
    public bool IsInformant()
    {
        return enemyInfo != null && enemyInfo.isInformant;
    }

    public bool IsSniper()
    {
        EnemyCover cover = GetCoverAny() as EnemyCover;
        return cover != null && cover.sniper;
    }

    public bool IsLaserActive()
    {
        return HasLaserSight() && _phase == Phase.PreShoot && state is CoveredOut;
    }

    public bool IsChangingCover()
    {
        return state is MovingToCover;
    }

    public bool WillShoot()
    {
        return _phase == Phase.BeforeShoot || _phase == Phase.PreShoot || _phase == Phase.Shoot;
    }

    public bool WillShootRocket()
    {
        return WillShoot() && inventory.weapon is Launcher;
    }

    public bool WillShootOnMove()
    {
        return IsChangingCover() && _shootOnMove;
    }

    public bool WillThrowGrenade()
    {
        return upperState is Throwing;
    }
    #endregion

    bool Ask(Func<Hive, bool> question)
    {
        Hive hive = SceneHive();
        return !hive || question(hive);
    }

    static float PreShootTimeMod()
    {
        return Scene.Exists() && Scene.Mission ? Scene.Mission.PreShootTimeMod() : 0;
    }
}
