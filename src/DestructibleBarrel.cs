/// <summary>
/// An explosive barrel: it blows up when destroyed and hurts those near it.
/// </summary>
public class DestructibleBarrel : Destructible
{
    public DestructibleBarrel()
    {
        maxHitPoints = 50f;
        explosionDamageCenter = 300f;
        explosionDamageBorders = 50f;
        explosionRadius = 4f;
        explosionImpulse = 20f;
    }
}
