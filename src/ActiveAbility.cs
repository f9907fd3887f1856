/// <summary>
/// Base for abilities whose count always reads 1 and ignores writes.
/// </summary>
public abstract class ActiveAbility : Consumable
{
    public ActiveAbility(ConsumableData data) : base(data) { }
    
    public override int count
    {
        get { return 1; }
        set { }
    }
} 
