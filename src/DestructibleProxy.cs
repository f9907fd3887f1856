using UnityEngine;

/// <summary>
/// A part of a bigger destructible (a car's door or wheel): what hits it hits the target, the
/// destructible above it unless set.
/// </summary>
public class DestructibleProxy : Destructible
{
    public Destructible target;

    protected override void Start()
    {
        base.Start();
        if (!target && transform.parent)
            target = Util.FindComponentUpwards<Destructible>(transform.parent.gameObject);
    }

    public override bool IsDestroyed()
    {
        return target ? target.IsDestroyed() : base.IsDestroyed();
    }

    public override bool CanBeDamaged(DamageInfo info)
    {
        return target ? target.CanBeDamaged(info) : base.CanBeDamaged(info);
    }

    public override void OnDamage(DamageInfo info)
    {
        if (target)
            target.OnDamage(info);
        else
            base.OnDamage(info);
    }
}
