/*
 * Stores the owned weapon ids and the equipped one. The Controller adds and equips weapons and, in
 * CheckPersistence, repairs a loaded save against the current weapon data.
 */
using System.Collections.Generic;
using System.Linq;

public class WeaponsSave : BaseSave<WeaponsSave, WeaponsSave.Controller>
{
	public string equippedWeapon = null;

	public XmlDictionary<string, int> weapons = new XmlDictionary<string, int>();

	public class Controller : BaseSave<WeaponsSave, WeaponsSave.Controller>.BaseController
	{
		public System.Action<string> onWeaponEquipped = weapon => { };


		/// <summary>
		/// Order matters. Unknown ids are dropped, and the start weapon is added so the collection
		/// is never empty. An invalid equipped id falls back to the first owned key, the equipped
		/// weapon is made owned, and finally a DLC-locked choice is replaced.
		/// </summary>
		public void CheckPersistence()
		{
			Data data = Singleton.data;
			// Keys are copied first, so removing entries does not modify the dictionary being
			// enumerated.
			List<string> keys = new List<string>(_save.weapons.Keys);
			foreach (string key in keys)
			{
				if (!data.weapons.ContainsKey(key)) _save.weapons.Remove(key);
			}

			if (!_save.weapons.ContainsKey(Singleton.data.common.startWeapon))
			{
				AddWeapon(Singleton.data.common.startWeapon);
			}

			if (string.IsNullOrEmpty(_save.equippedWeapon)
			    || !data.weapons.ContainsKey(_save.equippedWeapon))
			{
				_save.equippedWeapon = _save.weapons.First().Key;
			}

			if (!_save.weapons.ContainsKey(_save.equippedWeapon))
				AddWeapon(_save.equippedWeapon);

			// unequip for those who re-downloaded supercity by dlc
			MakeSureEquippedWeaponAvailableByDLC();
		}

		/// <summary>
		/// If the equipped weapon is locked by DLC, equips the first owned weapon that is not.
		/// </summary>
		public void MakeSureEquippedWeaponAvailableByDLC() {
			// If no owned weapon is unlocked, the locked weapon stays equipped.
			Data data = Singleton.data;
			if (data.weapons[_save.equippedWeapon].IsLockedByDLC()) {
				foreach (var weapon in _save.weapons.Keys) {
					if (data.weapons.ContainsKey(weapon) && !data.weapons[weapon].IsLockedByDLC()) {
						EquipWeapon(weapon);
						break;
					}
				}
			}
		} 

		public bool HasWeapon(string item)
		{
			return _save.weapons.ContainsKey(item);
		}

		/// <summary>
		/// Adding a weapon that is already owned changes nothing, but flush is still set.
		/// </summary>
		public void AddWeapon(string item)
		{
			if (!_save.weapons.ContainsKey(item))
			{
				_save.weapons.Add(item, 1);
			}

			flush = true;
		}

		/// <summary>
		/// Unowned weapons are ignored silently, without raising onWeaponEquipped.
		/// </summary>
		public void EquipWeapon(string weapon)
		{
			if (!HasWeapon(weapon))
			{
				return;
			}

			_save.equippedWeapon = weapon;
			onWeaponEquipped(weapon);
			flush = true;
		}

		public bool IsEquipped(string weapon)
		{
			return _save.equippedWeapon == weapon;
		}

		public string GetEquippedWeapon()
		{
			return _save.equippedWeapon;
		}

		public WeaponData GetEquippedWeaponData()
		{
			return Singleton.data.weapons[GetEquippedWeapon()];
		}

		public string[] EnumerateWeapons()
		{
			return _save.weapons.Keys.ToArray();
		}
	}
}
