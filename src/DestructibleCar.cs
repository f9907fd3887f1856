/// <summary>
/// A car: it takes much to destroy and blows up wide.
/// </summary>
public class DestructibleCar : Destructible
{
    public DestructibleCar()
    {
        maxHitPoints = 300f;
        explosionDamageCenter = 500f;
        explosionDamageBorders = 100f;
        explosionRadius = 6f;
        explosionImpulse = 30f;
    }
}
