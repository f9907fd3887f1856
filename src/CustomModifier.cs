/*
 * Looks up tuning values for the owning weapon, first by modifier name and then by weapon name,
 * and serves each weapon stat getter straight from that record. Init must run after Awake, because
 * the lookup uses the weapon found there. If no record matches, the component removes itself. An
 * optional shot sound is fetched once in Init, handed out by GetShotEffect and disposed when the
 * component is destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Custom modifier.
/// </summary>
public class CustomModifier : WeaponModifier {

    private CustomModifierData _data;
    private Zenmetor.SoundManager.ISoundEffect _shotEffect;

    /// <summary>
    /// Initialize the specified modifierName.
    /// </summary>
    /// <param name="modifierName">Modifier name.</param>
    public void Init(string modifierName) {
        Dictionary<string, CustomModifierData> mod;
        // TryGetValue leaves mod null when the modifier name has no table, and the check below
        // relies on that.
        Singleton.data.customModifiers.TryGetValue(modifierName, out mod);
        
        if (mod != null) {
            // _weapon is set by the base Awake, so calling Init before Awake would fail here.
            mod.TryGetValue(_weapon.name, out _data);
            
            // No custom data for this weapon -> check for the default
            if (_data == null) {
                // The entry stored under the empty key serves weapons that have no record of their
                // own.
                mod.TryGetValue (string.Empty, out _data);
            }
        }
        
        if (_data == null) {
            // Destroying the component later runs OnDestroy, which unregisters it from the weapon.
            // The early return skips the sound lookup.
            Destroy(this);
            return;
        }

        if ( _data.shotSound != string.Empty ) {
            _shotEffect = Zenmetor.SoundManager.SoundManager.Instance.GetEffect(_data.shotSound);
        }
    }

    /// <summary>
    /// Invoked whenever the object is destroyed
    /// </summary>
    protected override void OnDestroy() {
        // The effect exists only when a shot sound was configured. It is disposed before the base
        // implementation unregisters the modifier.
        if (_shotEffect != null) {
            _shotEffect.Dispose();
        }

        // Call the base implementation
        base.OnDestroy();
    }

    public override bool CanOverrideAmmunition(WeaponData.AmmoType ammoType) {
        // Only these four ammunition types report as overridable; every other type returns false.
        return ammoType == WeaponData.AmmoType.Jacketed
            || ammoType == WeaponData.AmmoType.Explosive
            || ammoType == WeaponData.AmmoType.ArmorPiercing
            || ammoType == WeaponData.AmmoType.Incendiary;
    }

    public override WeaponData.AmmoType? GetAmmunitionModifier() {
        return _data.GetAmmoType();
    }

    public override float GetReloadingTimeModifier() {
        return _data.reloadingTimeModifier;
    }

    public override float GetCriticalMultiplierModifier() {
        return _data.criticalMultiplierModifier;
    }
    
    public override float GetAccuracyModifier() {
        return _data.accuracyModifier;
    }
    
    public override float GetNumPelletsModifier() {
        return _data.numPelletsModifier;
    }
    
    public override float GetMuzzleVelocityModifier() {
        return _data.muzzleVelocityModifier;
    }

    public override float GetDamageToHumansModifier() {
        return _data.damageToHumansModifier;
    }
    
    public override float GetDamageToCoversModifier() {
        return _data.damageToCoversModifier;
    }
    
    public override float GetDamageToRobotsModifier() {
        return _data.damageToRobotsModifier;
    }

    public override float GetShockChanceModifier() {
        return _data.shockChanceModifier;
    }
    
    public override float GetShockDPSModifier() {
        return _data.shockDPSModifier;
    }
    
    public override float GetShockDurationModifier() {
        return _data.shockDurationModifier;
    }

    public override float GetRateOfFireModifier() {
        return _data.rateOfFireModifier;
    }
    public override float GetBurstNumShotsModifier() {
        return _data.burstNumShotsModifier;
    }
    public override float GetBurstRateOfFireModifier() {
        return _data.burstRateOfFireModifier;
    }

    public override float GetMaxAmmoModifier() {
        return _data.maxAmmoModifier;
    }

    public override float GetAmmoClipModifier() {
        return _data.ammoClipModifier;
    }

    public override float GetHeatReduceSpeedModifier() {
        return _data.heatReduceSpeedModifier;
    }

    public override float GetHeatPerShotModifier() {
        return _data.heatPerShotModifier;
    }

    public override Zenmetor.SoundManager.ISoundEffect GetShotEffect() {
        return _shotEffect;
    }
}
