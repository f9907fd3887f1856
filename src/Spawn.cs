using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A point of the level where the hive brings enemies in (Hive.Spawn). A plain spawn serves ground
/// enemies; the flags keep it for one kind: enemies that jump in, drones, chickens or onslaught
/// waves. A spawn tied to covers (an enemy cover's specificSpawn) serves only those covers. A drone
/// coming in here first flies through the waypoints, in order.
/// </summary>
public class Spawn : MonoBehaviourExt
{
	public bool jump;
	public bool drone;
	public bool chicken;
	public bool onslaught;
	public List<EnemyCover> covers = new List<EnemyCover>();
	public List<Vector3> waypoints = new List<Vector3>();

	void Awake()
	{
		LogTo("Mission.Spawn");
	}
}
