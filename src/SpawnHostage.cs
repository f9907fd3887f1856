/// <summary>
/// A place of the level where a wave's hostage is put (KillEnemies hands the wave's hostages out
/// over these, at random).
/// </summary>
public class SpawnHostage : MonoBehaviourExt
{
	void Awake()
	{
		LogTo("Mission.Spawn");
	}
}
