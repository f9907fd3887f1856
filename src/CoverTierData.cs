/*
 * Tuning row for one tier of a named cover: hit points plus explosion damage, radius and impulse,
 * each starting at -1.
 */
using UnityEngine;

public class CoverTierData : BaseData
{

	public string coverName = string.Empty;
	public int tier = 1;

	public float maxHitPoints = -1f;
	public float explosionDamageCenter = -1f;
	public float explosionDamageBorders = -1f;
	public float explosionRadius = -1f;
	public float explosionImpulse = -1f;

}
