/// <summary>
/// Marks the boss of a task on the boss character itself. When it appears it tells the task above it
/// (OnSpawnedKillBoss); when it falls, a task that is about killing the boss is completed.
/// </summary>
public class KillBoss : MonoBehaviourExt
{
	Character _character;
	bool _killed;

	void Awake()
	{
		LogTo("Mission.KillBoss");
		_character = GetComponent<Character>();
	}

	void Start()
	{
		SendMessageUpwards("OnSpawnedKillBoss", gameObject, UnityEngine.SendMessageOptions.DontRequireReceiver);
	}

	void Update()
	{
		if (_killed || !_character || !_character.IsNotAlive())
			return;

		_killed = true;
		Task task = Util.FindComponentUpwards<Task>(gameObject);
		if (task && task.type == Task.Type.KillBoss)
		{
			log.Info(gameObject, "boss '{0}' killed", gameObject.name);
			task.SendMessageUpwards("OnTaskCompleted");
		}
	}
}
