/// <summary>
/// How a character's body is moved: walked by its nav mesh agent and animator, or driven as a
/// character controller along its direction and speed (flyers).
/// </summary>
public enum MovementType
{
    AgentAnimator,
    CharController
}
