using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Fires the level's firearms and flies their bullets (Scene.ProjectileManager). A firearm registers
/// on Init. While its owner pulls the trigger it shoots at its rate of fire (a burst at the burst
/// rate), each barrel's shot spending a round (Firearm.OnCreateProjectile) and sending its pellets
/// from the muzzle towards the aim point, spread by the weapon's spread angle. A bullet flies at the
/// muzzle velocity and hits the first thing in its way that is not its shooter
/// (Firearm.OnCollideProjectile), or is dropped past its range.
/// </summary>
public class ProjectileManager : MonoBehaviourExt
{
	const float Range = 300f;
	const int MaxShotsPerFrame = 4;

	class Projectile
	{
		public Firearm firearm;
		public Transform shooter;
		public Vector3 position;
		public Vector3 velocity;
		public float flown;
	}

	readonly List<Firearm> _firearms = new List<Firearm>();
	readonly List<Projectile> _projectiles = new List<Projectile>();
	int _lastId;

	void Awake()
	{
		LogTo("Mission.Projectiles");
	}

	public void AddFirearm(Firearm firearm)
	{
		if (!_firearms.Contains(firearm))
			_firearms.Add(firearm);
	}

	public void RemoveFirearm(Firearm firearm)
	{
		_firearms.Remove(firearm);
		_projectiles.RemoveAll(p => p.firearm == firearm);
	}

	void Update()
	{
		_firearms.RemoveAll(f => !f);
		foreach (Firearm firearm in _firearms.ToList())
			Shoot(firearm);
		Fly(Time.deltaTime);
	}

	// The cooldown runs down with game time and is not banked while the trigger is let go.
	void Shoot(Firearm firearm)
	{
		firearm.CooldownTime -= Time.deltaTime;
		int shots = 0;
		while (firearm.CooldownTime <= 0f && shots < MaxShotsPerFrame && firearm.IsTriggered() && firearm.CanShoot())
		{
			// A new burst starts full once the last one is spent.
			if (firearm.burstModeEnabled && firearm.BurstShotsLeft <= 0)
				firearm.BurstShotsLeft = firearm.burstNumShots;

			for (int barrel = 0; barrel < firearm.NumBarrels; barrel++)
				Fire(firearm, barrel);
			shots++;

			bool inBurst = firearm.burstModeEnabled && firearm.BurstShotsLeft > 0 && firearm.burstRateOfFire > 0f;
			float rate = inBurst ? firearm.burstRateOfFire : firearm.rateOfFire;
			firearm.CooldownTime += rate > 0f ? 1f / rate : float.MaxValue;
		}
		if (shots == 0 && firearm.CooldownTime < 0f)
			firearm.CooldownTime = 0f;
	}

	void Fire(Firearm firearm, int barrel)
	{
		Transform muzzle = firearm.GetMuzzle(barrel);
		Vector3 from = muzzle.position;
		Vector3 aim = firearm.ShootingTo - from;
		if (aim.sqrMagnitude < 0.0001f)
			aim = muzzle.forward;
		Component owner = firearm.owner as Component;

		firearm.OnCreateProjectile(++_lastId);

		float spread = firearm.GetSpreadAngle();
		for (int pellet = 0; pellet < Mathf.Max(1, firearm.numPellets); pellet++)
		{
			Vector3 dir = Quaternion.LookRotation(aim) * Quaternion.Euler(Util.PlusMinus(spread * 0.5f), Util.PlusMinus(spread * 0.5f), 0f) * Vector3.forward;
			_projectiles.Add(new Projectile
			{
				firearm = firearm,
				shooter = owner ? owner.transform : firearm.transform,
				position = from,
				velocity = dir * firearm.muzzleVelocity,
			});
		}
	}

	void Fly(float deltaTime)
	{
		foreach (Projectile p in _projectiles.ToList())
		{
			if (!p.firearm)
			{
				_projectiles.Remove(p);
				continue;
			}

			float step = p.velocity.magnitude * deltaTime;
			RaycastHit hit;
			if (Cast(p, step, out hit))
			{
				_projectiles.Remove(p);
				Vector3 position = hit.point;
				Vector3 velocity = p.velocity;
				p.firearm.OnCollideProjectile(hit.collider.gameObject, ref hit, ref position, ref velocity);
				continue;
			}

			p.position += p.velocity * deltaTime;
			p.flown += step;
			if (p.flown > Range)
				_projectiles.Remove(p);
		}
	}

	bool Cast(Projectile p, float distance, out RaycastHit nearest)
	{
		nearest = new RaycastHit();
		if (distance <= 0f)
			return false;

		bool found = false;
		foreach (RaycastHit hit in Physics.RaycastAll(p.position, p.velocity.normalized, distance, Const.MaskHitByProjectile))
		{
			if (hit.collider.transform.IsChildOf(p.shooter))
				continue;
			if (!found || hit.distance < nearest.distance)
			{
				nearest = hit;
				found = true;
			}
		}
		return found;
	}
}
