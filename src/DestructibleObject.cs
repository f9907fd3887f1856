/// <summary>
/// A destructible part of a cover, such as a wall or a sandbag pile.
/// </summary>
public class DestructibleObject : Destructible
{
    public DestructibleObject()
    {
        maxHitPoints = 200f;
    }
}
