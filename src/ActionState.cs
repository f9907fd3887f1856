/// <summary>
/// Action lifecycle states, numbered from 1, so a default zero value names no member.
/// </summary>
public enum ActionState
{
    Created = 1,
    Started = 2,
    Finished = 3,
    Terminated = 4,
}
