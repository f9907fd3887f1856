/*
 * Builds and manages the weapon models shown in a character's hands. When OnSwitchWeapon delivers
 * a different Weapon, the old models are destroyed and the new weapon's model is instantiated. Its
 * main, clip and barrel dummies are moved onto the "weapon1"/"magazine1" (and, for dual wield,
 * "weapon2"/"magazine2") transforms found in Awake, and the leftover model root is destroyed. The
 * stored barrels feed GetMuzzle, which Update uses to aim the optional laser that Init creates.
 * DropWeapon turns the held meshes into short-lived physics bodies.
 */
using UnityEngine;

public class HumanWeapon : MonoBehaviourExt {
	Transform _weaponModel1;
	Transform _weaponModel2;
	Transform _magazineModel1;
	Transform _magazineModel2;
	Transform _barrel1;
	Transform _barrel2;
	
	MotionCapture _magazine1MC;
	MotionCapture _magazine2MC;
	
	Weapon _weapon;

	private const float HorizontalThrowVel = 15.0f;
	private const float VerticalThrowRatio = 0.2f;
	private const float ThrowDistanceToVelocityRatio = 1.5f;

	void Awake() {
		LogTo("Char.Human.HumanWeapon");
		
		_cachedOwnerCharacter = GetComponent<Character>();
		
		// Decides later whether WeaponHelper.UnPrepareForPlayer is called on each new weapon
		// model.
		_isPlayer = _cachedOwnerCharacter is Player;
		
		_weaponDummy1 = Util.FindChildInHierarchy(transform, "weapon1");
		_magazineDummy1 = Util.FindChildInHierarchy(transform, "magazine1");
		
		_weaponDummy2 = Util.FindChildInHierarchy(transform, "weapon2");
		_magazineDummy2 = Util.FindChildInHierarchy(transform, "magazine2");

		_human = GetComponent<Human>();
	}
	public void Init()
	{
		// Init must run after Awake, because it reads the owner cached there. Without Init, or
		// without HasLaserSight, no laser exists and Update does nothing.
		if (_cachedOwnerCharacter != null && _cachedOwnerCharacter.HasLaserSight()) {
			_laser = Visual.CreateLaser(gameObject);
		}
	}
	void Start() {
		SetupAnimationEvents();
	}
	void OnDestroy() {
		// The static counter is shared by every instance and counts those that ran Start. It is
		// clamped so that extra destroys never drive it below zero.
		g_AnimationEventListeners--;
		g_AnimationEventListeners = g_AnimationEventListeners < 0 ? 0 : g_AnimationEventListeners;
	}
	private static int g_AnimationEventListeners = 0;
	void SetupAnimationEvents()
	{
		g_AnimationEventListeners++;
		if (g_AnimationEventListeners > 1) {
			return;
		}
	}
	
	void Update() {
		if (_laser != null && _laser.renderer != null) {
			_laser.barrel = GetMuzzle(_weapon, 0);
			// The laser is drawn as active only when the owner is a Bot whose IsLaserActive
			// returns true; for any other Human, false is passed.
			Visual.UpdateLaser(_laser, _human is Bot && (_human as Bot).IsLaserActive(), 1.0f, _human.shootingTo);
		}
	}
	
	public void OnSwitchWeapon(Weapon weapon)
	{
		// Receiving the weapon that is already held skips the rebuild.
		if (_weapon == weapon) {
			return;
		}
		
		InstantiateWeaponModel(weapon);
	}

	void InstantiateWeaponModel(Weapon weapon)
	{
		// The outgoing weapon gets OnHide before its models are destroyed, and the incoming one
		// gets OnDraw at the end.
		if (_weapon) {
			_weapon.OnHide();
		}
		
		// Every reference is cleared so that a null weapon leaves no stale model, and GetMuzzle
		// falls back to this transform.
		_barrel1 = null;
		_barrel2 = null;

		if (_weaponModel1) {
			Destroy(_weaponModel1.gameObject);
		}
		if (_weaponModel2) {
			Destroy(_weaponModel2.gameObject);
		}
		if (_magazineModel1) {
			Destroy(_magazineModel1.gameObject);
		}
		if (_magazineModel2) {
			Destroy(_magazineModel2.gameObject);
		}
		_weaponModel1 = null;
		_weaponModel2 = null;
		_magazineModel1 = null;
		_magazineModel2 = null;
		_magazine1MC = null;
		_magazine2MC = null;
		
		_weapon = weapon;
		
		if (weapon) {
			var weaponModel = weapon.InstantiateModel();
			var weaponHelper = Util.GetOrAddComponent<WeaponHelper>(weaponModel);
			if (!_isPlayer) {
				weaponHelper.UnPrepareForPlayer();
			}
			
			// OneHanded and TwoHanded fill only slot 1, while DualWield also fills slot 2. Any
			// other operation value leaves every slot null.
			switch(weapon.operation) {
			case WeaponData.OperationType.OneHanded:
			{
				_weaponModel1 = weaponHelper.mainDummy1;
				Util.SetParentAndReset(_weaponModel1, _weaponDummy1);
				_magazineModel1 = weaponHelper.clipDummy1;
				if (_magazineModel1 != null) {
					Util.SetParentAndReset(_magazineModel1, _magazineDummy1);
				}
				_magazine1MC = weaponHelper.clip1MotionCapture;
				_barrel1 = weaponHelper.barrelDummy1;
			}
				break;
			case WeaponData.OperationType.TwoHanded:
			{
				_weaponModel1 = weaponHelper.mainDummy1;
				Util.SetParentAndReset(_weaponModel1, _weaponDummy1);
				_magazineModel1 = weaponHelper.clipDummy1;
				if (_magazineModel1 != null) {
					Util.SetParentAndReset(_magazineModel1, _magazineDummy1);
				}
				_magazine1MC = weaponHelper.clip1MotionCapture;
				_barrel1 = weaponHelper.barrelDummy1;
			}
				break;
			case WeaponData.OperationType.DualWield:
			{
				_weaponModel1 = weaponHelper.mainDummy1;
				Util.SetParentAndReset(_weaponModel1, _weaponDummy1);
				_magazineModel1 = weaponHelper.clipDummy1;
				if (_magazineModel1 != null) {
					Util.SetParentAndReset(_magazineModel1, _magazineDummy1);
				}
				_magazine1MC = weaponHelper.clip1MotionCapture;
				_barrel1 = weaponHelper.barrelDummy1;
				
				_weaponModel2 = weaponHelper.mainDummy2;
				Util.SetParentAndReset(_weaponModel2, _weaponDummy2);
				_magazineModel2 = weaponHelper.clipDummy2;
				if (_magazineModel2 != null) {
					Util.SetParentAndReset(_magazineModel2, _magazineDummy2);
				}
				_magazine2MC = weaponHelper.clip2MotionCapture;
				_barrel2 = weaponHelper.barrelDummy2;
			}
				break;
			}
			
			// Receives the moved main models, with null for an unused slot.
			weapon.SetupModel(
				_weaponModel1 != null ? _weaponModel1.gameObject : null,
				_weaponModel2 != null ? _weaponModel2.gameObject : null
				);
			
			// The dummies have already been moved out, so destroying the root removes only what
			// was left under it.
			Destroy(weaponModel);
		}
		
		if (_weapon) {
			_weapon.OnDraw();
		}
	}
	void HideAmmoClip(GameObject ammoClipObject)
	{
		var meshes = ammoClipObject.GetComponentsInChildren<MeshRenderer>();
		foreach(var m in meshes) m.enabled = false;
	}
	void ShowAmmoClip(GameObject ammoClipObject)
	{
		var meshes = ammoClipObject.GetComponentsInChildren<MeshRenderer>();
		foreach(var m in meshes) m.enabled = true;
	}

	void OnChamberShell(int state) {
	}
	
	Character _cachedOwnerCharacter;
	
	bool _isPlayer;

	public void ShowWeapon(bool show)
	{
		if (_weaponModel1) {
			_weaponModel1.gameObject.SetActive(show);
		}
		if (_weaponModel2) {
			_weaponModel2.gameObject.SetActive(show);
		}

		if (_magazineModel1) {
			_magazineModel1.gameObject.SetActive(show);
		}
		if (_magazineModel2) {
			_magazineModel2.gameObject.SetActive(show);
		}
	}

	/// <summary>
	/// Only the first MeshRenderer's object is detached and given a collider and rigidbody on the
	/// ragdoll layer. EffectsManager is asked to kill it after five seconds, and the original
	/// hierarchy is destroyed.
	/// </summary>
	void DropObject(GameObject obj, float mass, float drag)
	{
		var mesh = obj.GetComponentInChildren<MeshRenderer>();
		if (mesh == null) {
			return;
		}

		var go = mesh.gameObject;

		go.transform.parent = null;

		go.layer = Const.LayerRagdoll;

		var boxCollider = go.AddComponent<BoxCollider>();
		var rgd = go.AddComponent<Rigidbody>();
		rgd.mass = mass;
		rgd.drag = drag;
		rgd.interpolation = RigidbodyInterpolation.Interpolate;

		Scene.EffectsManager.Kill(rgd, 5.0F);

		Destroy(obj);
	}

	public void DropWeapon()
	{
		if (_weaponModel1) {
			// Weapons drop at mass 0.5 and magazines at 0.05, all with drag 0.125.
			DropObject(_weaponModel1.gameObject, 0.5f, 0.125f);
		}
		if (_weaponModel2) {
			DropObject(_weaponModel2.gameObject, 0.5f, 0.125f);
		}

		if (_magazineModel1) {
			DropObject(_magazineModel1.gameObject, 0.05f, 0.125f);
		}
		if (_magazineModel2) {
			DropObject(_magazineModel2.gameObject, 0.05f, 0.125f);
		}

		if (_laser != null) {
			Visual.DestroyLaser(_laser);
		}
	}

	public Transform GetMuzzle(Weapon weapon, int barrel)
	{
		// Index 0 or 1 selects a barrel; any other index, or a slot without a barrel, returns the
		// character's own transform.
		switch(barrel)
		{
		case 0:
			return _barrel1 ? _barrel1.transform : transform;
		case 1:
			return _barrel2 ? _barrel2.transform : transform;
		}

		return transform;
	}

	Visual.Laser _laser;

	Transform _weaponDummy1;
	Transform _magazineDummy1;
	
	Transform _weaponDummy2;
	Transform _magazineDummy2;

	Human _human;

	public int GetNumWeapons()
	{
		// For example, a DualWield weapon whose helper supplies both main dummies gives 2, and
		// having no weapon gives 0.
		return (_weaponModel1 ? 1 : 0) + (_weaponModel2 ? 1 : 0);
	}

	public Transform GetWeaponModel(int index)
	{
		switch(index)
		{
		case 0: 
			return _weaponModel1;
		case 1:
			return _weaponModel2;
		}

		return null;
	}
}
