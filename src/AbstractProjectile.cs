/*
 * Drives a rigidbody projectile on each physics step. It ages the projectile and destroys it after
 * MaxLifeTime, and it can apply a custom vertical acceleration. Hits are found in three ways:
 * Unity contact callbacks, a raycast along the path travelled since the last step, and a backward
 * raycast along the current velocity. Each hit stores the object, point and normal, deals bullet
 * damage to any Character found up the hierarchy, and passes the detection mode to the OnCollision
 * hook. Spawn through Create, so that the owner's colliders are ignored and Source is set; Start
 * then seeds the previous position and sets Active.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AbstractProjectile : MonoBehaviourExt
{
	public float MaxLifeTime = 60;
	/// <summary>
	/// The value is multiplied by mass before AddForce, so it acts as an acceleration along Y. Any
	/// non-zero value turns off the rigidbody's own gravity in Start.
	/// </summary>
	public float CustomGravity = 0;
	
	public float LifeTime
	{
		get{ return _lifeTime; }
	}
	
	public int NumUpdateFrames
	{
		get { return _numUpdateFrames; }
	}
	
	public int NumCollisions
	{
		get { return _numCollisions; }
	}
	
	public int NumHitableCollisions
	{
		get { return _numHitableCollisions; }
	}
	
	/// <summary>
	/// Create fills this with the owner's enabled colliders. Both raycast passes skip any hit on a
	/// collider in this set.
	/// </summary>
	public HashSet<Collider> IgnoreCollisions
	{
		get { return _ignoreCollisions; }
	}
	
	public Vector3 PrevPos
	{
		get { return _prevPos; }
	}
	
	public Vector3 PrevVel
	{
		get { return _prevVel; }
	}
	
	public Character Source { get; set; }
	public Consumable Consumable { get; set; }
	public bool Active { get; set; }
	
	/// <summary>
	/// Tells OnCollision how a hit was found: Primitive for the physics contact callback,
	/// Trajectory for the sweep from the previous position, and Velocity for the backward ray along
	/// the current velocity.
	/// </summary>
	protected enum CollisionMode
	{
		Primitive,
		Trajectory,
		Velocity
	}

	protected virtual void OnCollision(GameObject hitObject, Vector3 hitPoint, Vector3 hitNormal, CollisionMode collisionMode){}
	
	protected virtual void Awake()
	{
		LogTo("Other.Projectile");
		_rigidbody = rigidbody;
		_collider = GetComponentInChildren<Collider>();
	}
	
	protected virtual void Start()
	{
		if (CustomGravity != 0)
			_rigidbody.useGravity = false;
		_prevPos = transform.position;
		Active = true;
	}
	
	protected virtual void Update()
	{}
	
	protected virtual void FixedUpdate()
	{
		if (!Active)
			return;
		
		_lifeTime += Time.fixedDeltaTime;
		// Lifetime counts only active fixed steps. For example, with a fixedDeltaTime of 0.02 and
		// a MaxLifeTime of 60, the object is destroyed on the 3000th active step.
		if (_lifeTime >= MaxLifeTime)
		{
			Active = false;
			Destroy(gameObject);
			return;
		}
		
		if (CustomGravity != 0 && _rigidbody)
		{
			_rigidbody.AddForce(new Vector3(0, CustomGravity, 0) * _rigidbody.mass);
		}
		
		FixedUpdateCollision();
	}
	
	void OnCollisionEnter(Collision collision)
	{
		// Contacts that arrive before Start sets Active, or after the projectile is deactivated,
		// are ignored entirely.
		if (!Active || !enabled)
			return;
		
		if (collision.contacts.Length > 0)
		{
			_hitObject = collision.collider.gameObject;
			_hitPoint = collision.contacts[0].point;
			_hitNormal = collision.contacts[0].normal;
			
			_numCollisions++;
			
			// Damage runs before any velocity change, so the speed passed to ImpactDamage is still
			// the speed at contact.
			ImpactDamage(collision.collider.gameObject, collision.contacts[0].point);
			
			OnCollision(_hitObject, _hitPoint, _hitNormal, CollisionMode.Primitive);
			
			// Only the first hit on a layer in Const.MaskAllHitable zeroes the velocity. Later
			// hitable hits only increase the count.
			if (((1 << collision.collider.gameObject.layer) & Const.MaskAllHitable) != 0)
			{
				if (_numHitableCollisions == 0)
					rigidbody.velocity = Vector3.zero;
				_numHitableCollisions++;
			}
		}
	}
	
	private void FixedUpdateCollision()
	{
		int prevCollisions = _numCollisions;
		
		// There is no sweep on the first step, because _prevPos was only just seeded in Start.
		if (_numUpdateFrames > 0)
		{
			// The sweep is skipped when the projectile has not moved, or when it is on the Ignore
			// Raycast layer.
			if ((transform.position - _prevPos).magnitude > float.Epsilon && gameObject.layer != LayerMask.NameToLayer("Ignore Raycast"))
			{
				Ray ray = new Ray(_prevPos, transform.position - _prevPos);
				float d = (transform.position - _prevPos).magnitude;
				ray.direction.Normalize();
				RaycastHit[] hits = Physics.RaycastAll(ray, d, Const.MaskHitByProjectile);
				bool found = false;
				RaycastHit hit = new RaycastHit();
				hit.distance = float.PositiveInfinity;
				// Keeps the nearest hit that is neither part of this projectile's own root
				// hierarchy nor in the ignore set.
				foreach (RaycastHit h in hits)
				{
					if (h.collider.transform.root.gameObject != gameObject && !_ignoreCollisions.Contains(h.collider))
					{
						found = true;
						if (hit.distance > h.distance)
							hit = h;
					}
				}
				
				if (found)
				{
					_hitObject = hit.collider.gameObject;
					_hitPoint = hit.point;
					_hitNormal = hit.normal;
					
					// Moves the projectile back out along the normal by the length of its
					// collider's bounds extents, so it ends up outside the surface it hit.
					transform.position = hit.point + hit.normal * _collider.bounds.extents.magnitude;
					
					ImpactDamage(hit.collider.gameObject, hit.point);
					
					OnCollision(_hitObject, _hitPoint, _hitNormal, CollisionMode.Trajectory);
					
					// OnCollision may deactivate the projectile, as ExplosiveProjectile.Action
					// does. In that case no bounce is applied.
					if (Active)
					{
						float ownBounciness = _collider.material.bounciness;
						float hitBounciness = hit.collider.material.bounciness;
						// The average is the default. Only this projectile's own material chooses
						// the combine mode, and the other collider's mode is not consulted.
						float bounciness = (ownBounciness + hitBounciness)/2;
						switch (_collider.material.bounceCombine)
						{
						case PhysicMaterialCombine.Maximum:
							bounciness = Mathf.Max(ownBounciness, hitBounciness);
							break;
						case PhysicMaterialCombine.Minimum:
							bounciness = Mathf.Min(ownBounciness, hitBounciness);
							break;
						case PhysicMaterialCombine.Multiply:
							bounciness = ownBounciness * hitBounciness;
							break;
						}
						float ownFriction = _collider.material.dynamicFriction;
						float hitFriction = hit.collider.material.dynamicFriction;
						float friction = (ownFriction + hitFriction)/2;
						switch (_collider.material.frictionCombine)
						{
						case PhysicMaterialCombine.Maximum:
							friction = Mathf.Max(ownFriction, hitFriction);
							break;
						case PhysicMaterialCombine.Minimum:
							friction = Mathf.Min(ownFriction, hitFriction);
							break;
						case PhysicMaterialCombine.Multiply:
							friction = ownFriction * hitFriction;
							break;
						}
						
						// Splits the velocity into a part along the normal and a part along the
						// surface. For example, with normal up, velocity (4,-10,0), bounciness 0.5
						// and friction 0.25, the part along the normal is (0,-10,0), the surface
						// part is (4,0,0), and the new velocity is (0,5,0)+(3,0,0)=(3,5,0).
						Vector3 vPerpend = hit.normal*Vector3.Dot(hit.normal, _rigidbody.velocity);
						Vector3 vFriction = _rigidbody.velocity - vPerpend;
						rigidbody.velocity = -vPerpend*bounciness + vFriction*(1-Mathf.Clamp01(friction));
						
						_numCollisions++;
						
						if (((1 << hit.collider.gameObject.layer) & Const.MaskAllHitable) != 0)
						{
							if (_numHitableCollisions == 0)
								rigidbody.velocity = Vector3.zero;
							_numHitableCollisions++;
						}
					}
				}
			}
		}
		
		if (Active && prevCollisions > _numCollisions && Vector3.Dot(_rigidbody.velocity, _prevVel) < 0)
		{
			// Casts backward from the current position, opposite to the velocity, over two steps'
			// worth of travel. The nearest valid hit becomes a Velocity-mode collision, and the
			// projectile is placed exactly on the hit point.
			Ray ray = new Ray(transform.position, -_rigidbody.velocity.normalized);
			float d = _rigidbody.velocity.magnitude * Time.fixedDeltaTime*2;
			RaycastHit[] hits = Physics.RaycastAll(ray, d, Const.MaskHitByProjectile);
			bool found = false;
			RaycastHit hit = new RaycastHit();
			hit.distance = float.PositiveInfinity;
			foreach (RaycastHit h in hits)
			{
				if (h.collider.transform.root.gameObject != gameObject && !_ignoreCollisions.Contains(h.collider))
				{
					found = true;
					if (hit.distance > h.distance)
						hit = h;
				}
			}
			
			if (found)
			{
				_numCollisions++;
				
				_hitObject = hit.collider.gameObject;
				_hitPoint = hit.point;
				_hitNormal = hit.normal;

				transform.position = _hitPoint;

				ImpactDamage(_hitObject, _hitPoint);
				
				OnCollision(_hitObject, _hitPoint, _hitNormal, CollisionMode.Velocity);
			}
		}
		
		// Stored so that the next step can compare directions.
		_prevVel = _rigidbody.velocity;
		
		// Keeps _prevPos at most 1 unit behind the current position. For example, after moving 3
		// units, _prevPos advances 2 units along the path, so the next sweep starts 1 unit back.
		if ((transform.position - _prevPos).magnitude > 1)
			_prevPos = _prevPos + (transform.position - _prevPos).normalized * ((transform.position - _prevPos).magnitude - 1);
		
		++_numUpdateFrames;
	}
	
	/// <summary>
	/// The current rigidbody speed is used as the damage figure, and Source is the attacker.
	/// Objects with no Character up the hierarchy take no damage.
	/// </summary>
	private void ImpactDamage(GameObject obj, Vector3 hitPoint)
	{
		Character character = Util.FindComponentUpwards<Character>(obj);
		if (character)
			character.OnDamage(new HitInfo(rigidbody.velocity.magnitude, DamageInfo.Type.Bullet, WeaponData.AmmoType.Jacketed, Source, rigidbody.velocity, 0, 0, 100, 1, hitPoint, obj, 50, 0));
	}
	
	/// <summary>
	/// The spawned object is parented under Scene.Groups.Projectiles and given the initial
	/// velocity. The owner setup runs only when the prefab carries an AbstractProjectile.
	/// </summary>
	public static GameObject Create(GameObject prefab, Vector3 position, Vector3 velocity, Character owner, Consumable consumable)
	{
		GameObject go = Instantiate(prefab, position, Quaternion.identity) as GameObject;
		go.transform.parent   = Scene.Groups.Projectiles;
		go.transform.position = position;
		go.rigidbody.velocity = velocity;
		AbstractProjectile ap = go.GetComponent<AbstractProjectile>();
		if (ap)
		{
			// Only colliders that are enabled at spawn time are added, both to the ignore set and
			// to Unity's pairwise collision ignore.
			foreach(Collider c in owner.gameObject.GetComponentsInChildren<Collider>(false).Where(c => c.enabled))
			{
				ap.IgnoreCollisions.Add(c);
				Physics.IgnoreCollision(go.collider, c);
			}
			ap.Source = owner;
			ap.Consumable = consumable;
		}
		return go;
	}
	
	private float _lifeTime = 0;
	private int _numUpdateFrames = 0;
	private int _numCollisions = 0;
	private int _numHitableCollisions = 0;
	private Rigidbody _rigidbody;
	private Collider _collider;
	private Vector3 _prevVel = Vector3.zero;
	private Vector3 _prevPos = Vector3.zero;
	private HashSet<Collider> _ignoreCollisions = new HashSet<Collider>();
	private GameObject _hitObject = null;
	private Vector3    _hitPoint = Vector3.zero;
	private Vector3    _hitNormal = Vector3.up;
}
