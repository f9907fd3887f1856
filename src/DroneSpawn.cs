using System.Collections.Generic;

/// <summary>
/// Where a drone comes in; its DronePlace children are the places the drone flies between.
/// </summary>
public class DroneSpawn : Spawn
{
	public List<DronePlace> GetAllDronePlacesCopy()
	{
		return new List<DronePlace>(GetComponentsInChildren<DronePlace>());
	}
}
