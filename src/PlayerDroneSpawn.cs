/// <summary>
/// Where the player's drones come in (the drone consumable and friendly drones of a wave).
/// </summary>
public class PlayerDroneSpawn : DroneSpawn
{
}
