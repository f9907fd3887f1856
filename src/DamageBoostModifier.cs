/*
 * Temporarily boosts a weapon. For actionTime seconds after Awake it reports the public
 * multipliers, using one shared value for all three damage targets, plus a randomly chosen
 * ammunition type, and then it destroys itself.
 */
using UnityEngine;

public class DamageBoostModifier : WeaponModifier {

    private WeaponData.AmmoType _ammunition;
    /// <summary>
    /// Time.time taken at Awake, which Update compares against actionTime.
    /// </summary>
    private float _startTime;

    public float actionTime = 10.0f;
    public float criticalMultiplierModifier = 2.0f;
    public float muzzleVelocityModifier = 2.0f;
    public float damageModifier = 2.0f;
    public float rateOfFireModifier = 2.0f;

    public override WeaponData.AmmoType? GetAmmunitionModifier() {
        // Give weapon one of the possible ammunition types
        return _ammunition;
    }

    public override float GetCriticalMultiplierModifier() {
        return criticalMultiplierModifier;
    }

    public override float GetMuzzleVelocityModifier() {
        return muzzleVelocityModifier;
    }

    public override float GetDamageToHumansModifier() {
        return damageModifier;
    }
    
    public override float GetDamageToCoversModifier() {
        return damageModifier;
    }
    
    public override float GetDamageToRobotsModifier() {
        return damageModifier;
    }

    public override float GetRateOfFireModifier() {
        return rateOfFireModifier;
    }

    protected override void Awake() {
        base.Awake();

        // Initialize start time
        _startTime = Time.time;

        // Randomize the ammunition
        WeaponData.AmmoType[] ammoTypes = new WeaponData.AmmoType[] {
            WeaponData.AmmoType.ArmorPiercing,
            WeaponData.AmmoType.Incendiary,
            WeaponData.AmmoType.Explosive
        };
        // Random.Range with ints excludes the upper bound, so the index is 0, 1 or 2, each equally
        // likely.
        _ammunition = ammoTypes[Random.Range(0, ammoTypes.Length)];
    }

    // Update is called once per frame
    void Update () {
        // With actionTime 10 and a start at 3 s, the component is removed on the first frame after
        // 13 s.
        if ( Time.time - _startTime > actionTime ) {
            // my job here is done!
            Destroy( this );
        }
    }
}
