/*
 * An explosive projectile with a fuse. The countdown from ActionDelay starts only after the
 * projectile has collided, or while it is on the Ignore Raycast layer. When the countdown ends,
 * Action shows the effect, deals radial damage, plays a sound, hides the meshes, stops the
 * rigidbody and deactivates the projectile. OnCollision records the last hit, so that the effect
 * is turned away from the surface, and a Sticky projectile freezes in place on contact.
 */
using System;
using Zenmetor.SoundManager;
using UnityEngine;

public class ExplosiveProjectile : GuidedProjectile
{
	public float ActionDelay = 1;
	public float ActionRadius = 7.5f;
	public float ActionInnerRadius = 0;
	public string ActionSound = String.Empty;
	public GameObject EffectPrefab = null;
	public float MinDamage = 50;
	public float MaxDamage = 750;
	public float DamageRandomness = 0.2f;
	public float MaxImpulse = 20;
	public bool AutoAiming = false;
	public bool Sticky = false;
	
	public GameObject Smoke;
	public float SmokeLifetime;

	/// <summary>
	/// When ActionDelay is 0 or less, timeout stays 0, so Action fires on the first step that
	/// counts down.
	/// </summary>
	public float timeout { get; private set; }
	
	private GameObject _lastHitObject = null;
	private Vector3    _lastHitPoint = Vector3.zero;
	private Vector3    _lastHitNormal = Vector3.up;
	
	protected override void OnCollision(GameObject hitObject, Vector3 hitPoint, Vector3 hitNormal, CollisionMode collisionMode)
	{
		_lastHitObject = hitObject;
		_lastHitPoint = hitPoint;
		_lastHitNormal = hitNormal;
		// Making the rigidbody kinematic also exempts it from the rigidbody shutdown in Action.
		if (Sticky)
		{
			rigidbody.velocity = Vector3.zero;
			rigidbody.angularVelocity = Vector3.zero;
			rigidbody.isKinematic = true;
		}
	}
	
	protected override void Awake()
	{
		base.Awake();
	}
	
	protected override void Start()
	{
		if (ActionDelay > 0)
			timeout = ActionDelay;
		
		base.Start();
	}
	
	protected override void FixedUpdate()
	{
		// The fuse is checked before base.FixedUpdate. Action sets Active to false, so the base
		// step returns straight away and the collision sweep is skipped on the detonation step.
		if (Active)
		{
			if (NumCollisions > 0 || gameObject.layer == LayerMask.NameToLayer("Ignore Raycast"))
			{
				timeout -= Time.fixedDeltaTime;
				if (timeout <= 0)
					Action();
			}
		}
		
		base.FixedUpdate();
	}
	
	public virtual void Action()
	{
		if (Smoke)
		{
			Smoke.transform.parent = transform.parent;
			Destroy(Smoke, SmokeLifetime);
		}
		if (EffectPrefab)
		{
			Vector3 normal = _lastHitNormal;
			// Removes any downward part of the last hit normal and then tilts the result toward
			// up. For example, a floor-facing normal (0,-1,0) becomes straight up, and a wall
			// normal (1,0,0) becomes 45 degrees between the wall and up.
			normal.y = normal.y < 0 ? 0 : normal.y;
			normal = (normal + Vector3.up).normalized;
			Quaternion rotation = Quaternion.LookRotation(normal);
			GameObject expl = Instantiate(EffectPrefab, transform.position, rotation) as GameObject;
			Destroy(expl.gameObject, 5);
		}
		TrailRenderer tr = GetComponent<TrailRenderer>();
		// Destruction is delayed by the trail's time, so the trail can fade out before the object
		// is removed.
		if (tr)
			Destroy(gameObject, tr.time);
		else
			Destroy(gameObject);
		
		// NB: do it AFTER visuals triggered
		Util.ExplosionDealsDamage(MaxDamage, MinDamage, DamageRandomness, transform.position, ActionRadius, ActionInnerRadius, Source, Consumable, MaxImpulse, c => true, null);
		
		if (ActionSound != String.Empty)
		{
			ISoundEffect sfx = SoundManager.Instance.GetEffect(ActionSound);
			if (sfx != null)
			{
				sfx.Play(transform.position);
				sfx.Dispose();
			}
		}
		if (rigidbody && !rigidbody.isKinematic)
		{
			rigidbody.detectCollisions = false;
			rigidbody.velocity = Vector3.zero;
			rigidbody.angularVelocity = Vector3.zero;
			rigidbody.Sleep();
		}
		MeshRenderer[] restRends = GetComponentsInChildren<MeshRenderer>();
		foreach (MeshRenderer rend in restRends)
		{
			rend.enabled = false;
		}
		Scene.Camera.OnExplosion(transform.position);
		Active = false;
	}
}
