using UnityEngine;

/// <summary>
/// Where the game makes its spawned characters from their prefabs.
/// </summary>
public static class GameObjectCache
{
	public static GameObject Instantiate(GameObject prefab, Vector3 position, Quaternion rotation)
	{
		return (GameObject)Object.Instantiate(prefab, position, rotation);
	}
}
