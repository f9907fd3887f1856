/*
 * Keeps the character's weapon components and tracks which one is current. At Start, each id in
 * startWeapons is looked up in Singleton.data.weapons and instantiated. The new weapon is placed
 * under an "Inventory" child object and deactivated. Only the current weapon is active. Changing
 * it deactivates the old one, reports the change to the mission if there is one, and sends
 * OnSwitchWeapon to this GameObject's components.
 */
using UnityEngine;
using System.Collections.Generic;

public class HumanInventory : MonoBehaviourExt {
	public string[] startWeapons;
	public List<Weapon> weapons { get { return _weapons; } }
	/// <summary>
	/// Returns null when no name matches, and SetCurrentWeapon(string) relies on that null to do
	/// nothing.
	/// </summary>
	public Weapon GetWeapon(string weaponId) { return _weapons.Find(w => w.name == weaponId); }
	public Weapon GetWeapon(System.Predicate<Weapon> match) {
		return _weapons.Find(match);
	}
	Weapon _currentWeapon;
	List<Weapon> _weapons = new List<Weapon>();
	public Weapon weapon {
		get { return _currentWeapon; }
	}

	void Awake()
	{
		LogTo("Char.Human.Inventory");
	}
	void Start()
	{
		if (startWeapons != null) {
			foreach(var item in startWeapons) {
				AddWeapon(item);
			}
			
			// Ids missing from the weapon data are skipped by AddWeapon, so the list can be empty,
			// and then no weapon is selected.
			SetAnyCurrentWeapon();
		}

	}

	public void SetCurrentWeapon(string weaponId) { SetCurrentWeapon(GetWeapon(weaponId)); }
	public void SetCurrentWeapon(Weapon weapon)
	{
		if (weapon == null) return;
		// A weapon that was not added through AddWeapon cannot become current.
		if (_weapons.IndexOf(weapon) < 0) return;

		if (_currentWeapon != null) { 
			_currentWeapon.gameObject.SetActive(false);
		}

		_currentWeapon = weapon;
		_currentWeapon.gameObject.SetActive(true);

		if (Scene.Mission) {
			Scene.Mission.ReportAction(WaitForAction.Type.ChangeWeapon, weapon.name);
		}

		gameObject.SendMessage("OnSwitchWeapon", weapon);
	}

	public void AddWeapon(string weaponId)
	{
		GameObject obj = LoadWeapon(weaponId);
		if (obj == null) {
			return;
		}
		
		Weapon weapon = obj.GetComponent<Weapon>();
		weapon.SetOwner(GetComponent<Human>());
		
		_weapons.Add(weapon);

		// Only the first weapon added becomes current automatically; later weapons stay inactive
		// until selected.
		if (this.weapon == null) {
			SetCurrentWeapon(weapon);
		}
	}

	GameObject LoadWeapon(string item)
	{
		if (!Singleton.data.weapons.ContainsKey(item)) {
			return null;
		}

		Weapon instance = Singleton.data.weapons[item].Create();
		AttachItem(instance.transform);

		return instance.gameObject;
	}
	GameObject LoadItem(string item, string path)
	{
		GameObject obj = Util.CreateGameObject(item, path);
		
		if (!obj)
			return null;
		
		AttachItem(obj.transform);
		
		return obj;
	}

	void AttachItem(Transform item)
	{
		// The "Inventory" child is created on first use, and items stay inactive until
		// SetCurrentWeapon activates one.
		Util.SetParent(item, Util.FindOrCreate(gameObject, "Inventory").transform);
		Util.Reset(item);

		item.gameObject.SetActive(false);
	}

	public void SetAnyCurrentWeapon()
	{
		if (_weapons.Count > 0) {
			SetCurrentWeapon(_weapons[0]);
		}
	}

	void Update() {
		
	}
}
