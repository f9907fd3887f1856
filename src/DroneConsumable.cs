using System.Collections.Generic;
using UnityEngine;

public class DroneConsumable : Consumable
{
	/// <summary>
	/// How many drones to spawn
	/// </summary>
	public const int dronesTotal = 2;
	
	public DroneConsumable(DroneConsumableData data)
		: base(data)
	{
		_data = data;
	}
	
	public override bool IsReadyToConsume()
	{
		// Offered only while an enemy is alive and no friendly drone is still alive, so drones
		// from an earlier use never stack.
		return base.IsReadyToConsume() && Scene.HasAnyAliveEnemy && !Scene.HasAnyAliveFriendlyDrones;
	}
	
	/// <summary>
	/// Consume the drone, spawns friendly drones at the player drone spawns (if any) or
	/// near the player's fighting position.
	/// </summary>
	protected override void OnConsume()
	{
		List<PlayerDroneSpawn> playerDroneSpawns = Scene.Mission.GetCurrentTask().GetPlayerDroneSpawns();
		string droneId = Hive.NameToId("drone_friend");
		GameObject root = Util.FindOrCreate("/DroneConsumable");
		if (playerDroneSpawns.Count > 0)
		{
			for (int i = 0; i < dronesTotal; i++)
			{
				// Spawns are reused round-robin when there are fewer than dronesTotal; with one
				// spawn both drones share it (0 % 1, 1 % 1).
				Scene.Hive.SpawnPlayerDrone(droneId, playerDroneSpawns[i % playerDroneSpawns.Count], root);
			}
		}
		else
		{
			for (int i = 0; i < dronesTotal; i++)
			{
				Transform drone = Scene.Hive.Spawn(droneId, root, null, null).transform;
				if (drone != null)
				{
					Vector3 dir = Scene.Mission.FightingDir();
					// Placed 2 units up and 2.5 units behind the player's fighting position along
					// the fighting direction, facing that direction.
					drone.position = Scene.Mission.FightingPos(Mission.CoverFilter.Player) + 2 * Vector3.up - 2.5f * dir;
					drone.forward = dir;
				}
			}
		}
	}
	
	private DroneConsumableData _data;
}
