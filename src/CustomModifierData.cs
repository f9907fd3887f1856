/*
 * Weapon modifier row: a named set of stat multipliers, each starting at 1, for one weapon. It
 * also holds an optional ammunition type override and a shot sound.
 */
using UnityEngine;

public class CustomModifierData : BaseData
{

	public string modifierName = string.Empty;
	public string weaponName = string.Empty;
	public string ammunitionModifier = string.Empty;

	public float reloadingTimeModifier = 1f;
	public float criticalMultiplierModifier = 1f;
	public float accuracyModifier = 1f;
	public float numPelletsModifier = 1f;
	public float muzzleVelocityModifier = 1f;
	public float damageToHumansModifier = 1f;
	public float damageToCoversModifier = 1f;
	public float damageToRobotsModifier = 1f;
	public float shockChanceModifier = 1f;
	public float shockDPSModifier = 1f;
	public float shockDurationModifier = 1f;
	public float rateOfFireModifier = 1f;
	public float burstNumShotsModifier = 1f;
	public float burstRateOfFireModifier = 1f;
	public float maxAmmoModifier = 1f;
	public float ammoClipModifier = 1f;
	public float heatReduceSpeedModifier = 1f;
	public float heatPerShotModifier = 1f;

	public string shotSound = string.Empty;

	public WeaponData.AmmoType? GetAmmoType()
	{
		// A null or empty string means no ammunition override.
		if (string.IsNullOrEmpty(ammunitionModifier))
		{
			return null;
		}
		// Parsing ignores case. A name that matches no AmmoType member throws.
		return (WeaponData.AmmoType)System.Enum.Parse(typeof(WeaponData.AmmoType), ammunitionModifier, true);
	}

}
