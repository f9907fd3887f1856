using System.Collections.Generic;
using System.Linq;

/// <summary>
/// How many of each consumable (medkit, drone, revive...) the player holds, by consumable id.
/// </summary>
public class ConsumablesSave : BaseSave<ConsumablesSave, ConsumablesSave.Controller>
{
	public XmlDictionary<string, int> consumables = new XmlDictionary<string, int>();

	// A new player's save: the start medkits and drones of Common.xml.
	public static ConsumablesSave StartWith(CommonData common)
	{
		var save = new ConsumablesSave();
		save.consumables["medkit"] = common.startMedkits;
		save.consumables["drone"] = common.startDrones;
		return save;
	}

	public class Controller : BaseSave<ConsumablesSave, ConsumablesSave.Controller>.BaseController
	{
		// A consumable never held counts 0.
		public int GetConsumableCount(string id)
		{
			int count;
			_save.consumables.TryGetValue(id, out count);
			return count;
		}

		public void SetConsumableCount(string id, int count)
		{
			_save.consumables[id] = count;
			flush = true;
		}

		// Every consumable the player holds and every one the data knows (abilities keep no count
		// but still need their entry), each with its count.
		public IEnumerable<KeyValuePair<string, int>> GetConsumables()
		{
			return _save.consumables.Keys.Union(Singleton.data.consumables.Keys)
				.Select(id => new KeyValuePair<string, int>(id, GetConsumableCount(id)));
		}
	}
}
