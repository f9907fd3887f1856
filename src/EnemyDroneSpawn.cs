/// <summary>
/// Where an enemy drone comes in; it holds one drone at a time (Hive).
/// </summary>
public class EnemyDroneSpawn : DroneSpawn
{
}
