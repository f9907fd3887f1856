/*
 * Builds the player's consumable objects on wake and looks them up. Each consumable id in the
 * player info is matched to its data entry, then created, upgraded with the summed stats node and
 * bound to the player.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayerConsumables : MonoBehaviour
{
	Player _player;

	List<Consumable> _consumables = new List<Consumable>();
	public List<Consumable> consumables
	{
		get { return _consumables; }
	}

	public Consumable GetConsumable(string consumableId)
	{
		return _consumables.Find(c => c.id == consumableId);
	}

	public Consumable GetConsumable(Predicate<Consumable> match)
	{
		return _consumables.Find(match);
	}

	public T GetConsumable<T>() where T : Consumable
	{
		// Matches the exact runtime type, so subclasses of T are not found.
		Consumable consumable = GetConsumable(c => c.GetType() == typeof(T));
		return consumable != null ? consumable as T : null;
	}

	void Awake()
	{
		_player = GetComponent<Player>();

		var statNodeData = Singleton.data.statsUpgradeSumNode;

		foreach (var pair in Singleton.playerInfo.consumables.GetConsumables())
		{
			var consumableId = pair.Key;

			ConsumableData data;
			// Ids with no data entry are skipped.
			Singleton.data.consumables.TryGetValue(consumableId, out data);
			if (data != null)
			{
				var consumable = data.Create();
				consumable.ApplyUpgrade(statNodeData);
				consumable.Init(_player);
				_consumables.Add(consumable);
			}
		}
	}

	public void Consume(string itemName)
	{
	}
}
