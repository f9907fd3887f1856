/*
 * Carries the data of one damage event. The abstract base stores the amount, kind, ammo, source
 * character, momentum and status rolls. HitInfo adds a struck point, object and crit modifier, and
 * ExplosionInfo adds an epicenter, radius and consumable. Stun and pain are rolled once in the
 * base constructor, so each instance keeps a fixed result.
 */
using UnityEngine;

public abstract class DamageInfo
{
    public enum Type
    {
        Melee,
        Laceration,
        Bullet,
        Explosion,
        /// <summary>
        /// Count follows the four real kinds and so has the value 4.
        /// </summary>
        Count
    }

    public enum HitZone
    {
        Default,
        Head
    }

    public float damage;
    public float actualDamage;
    public Type type;
    public WeaponData.AmmoType ammoType;
    public Character source;
    public Vector3 momentum;
    public bool stunned;
    public float stunTime;
    public bool pained;
    public HitZone hitZone;
    public float ragdollChance;

    public DamageInfo(float damage_, Type type_, WeaponData.AmmoType ammoType_, Character source_, Vector3 momentum_, float stunChance_, float stunTime_, float painChance_, float ragdollChance_)
    {
        damage = damage_;
        // actualDamage starts as a copy of damage; the two are separate fields that can diverge
        // after construction.
        actualDamage = damage;
        type = type_;
        ammoType = ammoType_;
        source = source_;
        momentum = momentum_;
        // Stun and pain are decided here from their chances via Util.ChancePerTime, keyed by the
        // source character and a per-effect label, and stored only as booleans.
        stunned = Util.ChancePerTime(stunChance_, source_, "make_stun", 1f);
        stunTime = stunTime_;
        pained = Util.ChancePerTime(painChance_, source_, "make_pain", 1f);
        hitZone = HitZone.Default;
        ragdollChance = ragdollChance_;
    }
}

public class HitInfo : DamageInfo
{
    public float criticalMod;
    public Vector3 hitPoint;
    public GameObject hitObject;
    public float weakSpotDistance = 0.09f;

    public HitInfo(float damage_, Type type_, WeaponData.AmmoType ammoType_, Character source_, Vector3 momentum_, float stunChance_, float stunTime_, float painChance_,
                     float criticalMod_, Vector3 hitPoint_, GameObject hitObject_, float ragdollChance_, float weakSpotDistance_)
									: base (damage_, type_, ammoType_, source_, momentum_, stunChance_, stunTime_, painChance_, ragdollChance_)
    {
        criticalMod = criticalMod_;
        hitPoint = hitPoint_;
        hitObject = hitObject_;
        // The constructor always replaces the 0.09 initializer with the passed value.
        weakSpotDistance = weakSpotDistance_;
    }
}

public class ExplosionInfo : DamageInfo
{
    public Consumable consumable;
    public Vector3 epicenter;
    public float radius;

    /// <summary>
    /// Explosions pass Jacketed ammo and a ragdoll chance of 100 to the base, whatever the
    /// arguments.
    /// </summary>
    public ExplosionInfo(float damage_, Type type_, Character source_, Vector3 momentum_, float stunChance_, float stunTime_, float painChance_,
        Vector3 epicenter_, float radius_, Consumable consumable_) : base(damage_, type_, WeaponData.AmmoType.Jacketed, source_, momentum_, stunChance_, stunTime_, painChance_, 100.0f)
    {
        consumable = consumable_;
        epicenter = epicenter_;
        radius = radius_;
    }
}
