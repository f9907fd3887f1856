/// <summary>
/// A mission task's goal to do something (the task finds it among its children): when the player
/// does the action of this type (with this argument, if one is set), the task is completed.
/// </summary>
public class WaitForAction : MonoBehaviourExt
{
	public enum Type { ChangeWeapon }

	public Type type;
	public string argument = string.Empty;

	bool _done;

	public void ReportAction(Type type, string argument)
	{
		if (_done || type != this.type || (this.argument != string.Empty && argument != this.argument)) return;
		_done = true;
		log.Info(gameObject, "action '{0}' done", type);
		SendMessageUpwards("OnTaskCompleted");
	}
}
