/// <summary>
/// Abilities of this kind return false from IsShownInActivePause, overriding the base value of
/// true.
/// </summary>
public abstract class PassiveAbility : Consumable
{
    public PassiveAbility(ConsumableData data) : base(data) { }
    public override bool IsShownInActivePause()
    {
        return false;
    }
} 
