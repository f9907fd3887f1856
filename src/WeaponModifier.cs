/*
 * Base for components that adjust a weapon on the same game object. Awake registers with the
 * weapon, and destroying or releasing unregisters at most once. The getters return defaults of
 * 1.0, null ammunition, no shot effect, or true for overriding, which subclasses replace.
 */
using UnityEngine;

public class WeaponModifier : MonoBehaviour {
    /// <summary>
    /// Set after the first release, so an OnDestroy that follows Release does not notify the weapon
    /// twice.
    /// </summary>
    private bool _released;
    /// <summary>
    /// Modified weapon.
    /// </summary>
    protected Weapon _weapon;

    /// <summary>
    /// Awake this instance.
    /// </summary>
    protected virtual void Awake() {
        // Requires a Weapon on the same game object; without one, the next call fails.
        _weapon = GetComponent<Weapon>();
        _weapon.OnModifierAdd(this);
    }

    /// <summary>
    /// Raises the destroy event.
    /// </summary>
    protected virtual void OnDestroy() {
        ReleaseImpl();
    }

    /// <summary>
    /// Release this instance.
    /// </summary>
    public void Release() {
        ReleaseImpl();
        // Unregisters at once instead of waiting for Destroy, which takes effect later. OnDestroy
        // then finds _released already set.
        Destroy(this);
    }

    private void ReleaseImpl() {
        if (!_released) {
            if (_weapon != null) {
                _weapon.OnModifierDestroy(this);
            }
            _released = true;
        }
    }

    public virtual bool CanOverrideAmmunition(WeaponData.AmmoType ammoType) {
        // By default, every ammunition type can be overridden.
        return true;
    }

    public virtual WeaponData.AmmoType? GetAmmunitionModifier() {
        // Null means no ammunition type is supplied.
        return null;
    }

    public virtual float GetReloadingTimeModifier() {
        return 1.0f;
    }

    public virtual float GetCriticalMultiplierModifier() {
        return 1.0f;
    }

    public virtual float GetAccuracyModifier() {
        return 1.0f;
    }

    public virtual float GetNumPelletsModifier() {
        return 1.0f;
    }

    public virtual float GetMuzzleVelocityModifier() {
        return 1.0f;
    }

    public virtual float GetDamageToHumansModifier() {
        return 1.0f;
    }

    public virtual float GetDamageToCoversModifier() {
        return 1.0f;
    }

    public virtual float GetDamageToRobotsModifier() {
        return 1.0f;
    }

    public virtual float GetShockChanceModifier() {
        return 1.0f;
    }

    public virtual float GetShockDPSModifier() {
        return 1.0f;
    }

    public virtual float GetShockDurationModifier() {
        return 1.0f;
    }

    public virtual float GetRateOfFireModifier() {
        return 1.0f;
    }
    public virtual float GetBurstNumShotsModifier() {
        return 1.0f;
    }
    public virtual float GetBurstRateOfFireModifier() {
        return 1.0f;
    }

    public virtual float GetMaxAmmoModifier() {
        return 1.0f;
    }

    public virtual float GetAmmoClipModifier() {
        return 1.0f;
    }

    public virtual float GetHeatReduceSpeedModifier() {
        return 1.0f;
    }

    public virtual float GetHeatPerShotModifier() {
        return 1.0f;
    }

    public virtual Zenmetor.SoundManager.ISoundEffect GetShotEffect() {
        return null;
    }
}
