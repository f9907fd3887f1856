// Where an enemy drone comes in; it holds one drone at a time (Hive).
public class EnemyDroneSpawn : DroneSpawn
{
}
