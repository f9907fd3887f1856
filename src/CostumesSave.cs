using System.Linq;

/// <summary>
/// The costumes the player owns and the one worn. As in WeaponsSave, the key's presence means
/// ownership; the stored value is always 1.
/// </summary>
public class CostumesSave : BaseSave<CostumesSave, CostumesSave.Controller>
{
	public string equippedCostume = null;

	public XmlDictionary<string, int> costumes = new XmlDictionary<string, int>();

	public class Controller : BaseSave<CostumesSave, CostumesSave.Controller>.BaseController
	{
		public System.Action<string> onCostumeEquipped = costume => { };

		// Drops costumes the data no longer has, makes sure the start costume is owned, and wears
		// it when the worn one is missing or unknown.
		public void CheckPersistence()
		{
			Data data = Singleton.data;
			foreach (string key in _save.costumes.Keys.ToList())
			{
				if (!data.costumes.ContainsKey(key))
				{
					_save.costumes.Remove(key);
					flush = true;
				}
			}

			string startCostume = data.common.startCostume;
			AddCostume(startCostume);

			if (string.IsNullOrEmpty(_save.equippedCostume) || !HasCostume(_save.equippedCostume))
			{
				_save.equippedCostume = startCostume;
				flush = true;
			}
		}

		public bool HasCostume(string costume)
		{
			return _save.costumes.ContainsKey(costume);
		}

		public void AddCostume(string costume)
		{
			if (HasCostume(costume)) return;
			_save.costumes.Add(costume, 1);
			flush = true;
		}

		// Ignored when the costume is not owned.
		public void EquipCostume(string costume)
		{
			if (!HasCostume(costume)) return;
			_save.equippedCostume = costume;
			onCostumeEquipped(costume);
			flush = true;
		}

		public bool IsEquipped(string costume)
		{
			return _save.equippedCostume == costume;
		}

		public string GetEquippedCostume()
		{
			return _save.equippedCostume;
		}

		public CostumeData GetEquippedCostumeData()
		{
			return Singleton.data.costumes[GetEquippedCostume()];
		}
	}
}
