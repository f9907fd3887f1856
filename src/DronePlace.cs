/// <summary>
/// A place a drone flies to and hovers at; a drone starts at one that can be first.
/// </summary>
public class DronePlace : MonoBehaviourExt
{
	public bool canBeFirst;
}
