/// <summary>
/// A crate: it breaks as the bullet lands, before the hit effect.
/// </summary>
public class DestructibleBox : Destructible
{
    public DestructibleBox()
    {
        maxHitPoints = 100f;
        priority = Priority.BeforeEffects;
    }
}
