/*
 * GrenadeBeacon attaches an effect to an explosive projectile. It tells Scene.Hive whether it is
 * near its target point and detonates the explosive early on certain conditions. HumanHealer
 * restores health gradually on the player over its Duration, then removes itself. Powerup has no
 * members.
 */
using Zenmetor.SoundManager;
using UnityEngine;

public class GrenadeBeacon : MonoBehaviour
{
	public float attractionDistance = 12;
	public GameObject beaconEffect;
	
	private GameObject effect;
	[System.NonSerialized]
	public Vector3 flyingTo;
	[System.NonSerialized]
	public bool explodeOnContanct = false;
	
	void Start()
	{
		effect = Instantiate(beaconEffect) as GameObject;
		effect.transform.parent = transform;
		effect.transform.localPosition = Vector3.zero;
	}
	
	/// <summary>
	/// Releases the hive's grenading state when the beacon goes away, unless the scene is already
	/// gone.
	/// </summary>
	void OnDestroy()
	{
		if (Scene.Exists())
		{
			Scene.Hive.StopGrenading(this);
		}
	}
	
	void Update()
	{
		// Requires an ExplosiveProjectile on the same object. Each frame, start or stop grenading
		// is reported depending on whether the beacon is within 1 unit of flyingTo, and the
		// remaining fuse is passed along.
		ExplosiveProjectile explosive = GetComponent<ExplosiveProjectile>();
		if (Vector3.Distance(transform.position, flyingTo) < 1)
			Scene.Hive.StartGrenading(this, explosive.timeout);
		else
			Scene.Hive.StopGrenading(this);
		
		// Detonates in three cases. The first is that explodeOnContanct is set and the projectile
		// has any collision. The second is that the player's defense field is active and the
		// grenade is within ActionInnerRadius of the player. The third is that the grenade is
		// within 0.1 of flyingTo while the player is beyond the inner radius plus the action
		// radius plus the player's radius.
		if (explodeOnContanct && explosive.NumCollisions > 0 ||
			(Scene.Player.IsDefenseFieldActive() && Vector3.Distance(transform.position, Scene.Player.transform.position) < explosive.ActionInnerRadius) ||
			Vector3.Distance(transform.position, flyingTo) < 0.1 && Vector3.Distance(transform.position, Scene.Player.transform.position) > explosive.ActionInnerRadius + explosive.ActionRadius + Scene.Player.Radius())
		{
			explosive.Action();
		}
	}
}

public class HumanHealer : MonoBehaviour
{
	public float HealthToHeal = 100;
	public float Duration = 1;
	public ParticleSystem HealEffect;
	
	private Character ch;
	private float toHeal;
	private float duration;
	private ParticleSystem effect;
	
	void Start()
	{
		ch = GetComponent<Character>();
		toHeal = HealthToHeal;
		duration = Duration;
		if (HealEffect != null)
		{
			effect = Instantiate(HealEffect) as ParticleSystem;
			effect.transform.parent = transform;
			effect.transform.localPosition = Vector3.zero;
		}
		// A character that is not the player gets the whole amount at once through Done.
		if (!(ch is Player))
			Done();
	}
	
	void Update()
	{
		// Heals at the constant rate HealthToHeal / Duration, limited by what remains. For
		// example, 100 health over 2 seconds with 0.02-second frames gives 1 per frame.
		float deltaHeal = HealthToHeal * Time.deltaTime / Duration;
		deltaHeal = Mathf.Min(deltaHeal, toHeal);
		toHeal -= deltaHeal;
		ch.health = Mathf.Min(ch.healthTotal, ch.health + deltaHeal);
		
		duration -= Time.deltaTime;
		if (duration <= 0)
			Done();
	}
	
	void Done()
	{
		// Adds whatever is left over, so the full amount arrives even if the frame timing falls
		// short, still capped at healthTotal. The component then removes itself.
		ch.health = Mathf.Min(ch.healthTotal, ch.health + toHeal);
		if (effect != null)
			Destroy(effect.gameObject);
		Destroy(this);
	}
}

public class Powerup : MonoBehaviour
{
}
