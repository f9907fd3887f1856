/// <summary>
/// Marks the area a GotoArea task sends the player to; the task shows an arrow to it when asked.
/// </summary>
public class GotoArea : MonoBehaviourExt
{
    public bool showArrow = true;

    void Awake()
    {
        LogTo("Mission.GotoArea");
    }
}
