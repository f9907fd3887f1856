using System.Linq;
using UnityEngine;

/// <summary>
/// Something shooting takes apart: it has hit points, and at zero it is destroyed: its colliders and
/// renderers go, the cover it is part of is told, and it blows up if it has an explosion. The level's
/// cover tier data (by object name and mission tier) may replace the hit points and the explosion.
/// </summary>
public class Destructible : MonoBehaviourExt
{
    /// <summary>
    /// Whether a bullet's damage lands before its hit effect is played or after.
    /// </summary>
    public enum Priority { BeforeEffects, AfterEffects }

    public float maxHitPoints = 100f;
    public bool isVulnerableToPlayerWeapon = true;
    public Priority priority = Priority.AfterEffects;
    // No explosion while the radius is 0.
    public float explosionDamageCenter;
    public float explosionDamageBorders;
    public float explosionRadius;
    public float explosionImpulse;

    public float hitPoints { get; protected set; }
    public Cover cover { get; private set; }

    bool _destroyed;

    protected virtual void Awake()
    {
        LogTo("Mission.Destructible");
        hitPoints = maxHitPoints;
    }

    protected virtual void Start()
    {
        cover = Util.FindComponentUpwards<Cover>(gameObject);

        if (Singleton.Exists() && Scene.Exists() && Scene.Mission && Scene.Mission.mission != null)
        {
            string objectName = Util.WithoutClonePostfix(name);
            int tier = Scene.Mission.mission.tier;
            CoverTierData tierData = Singleton.data.covers.Values.FirstOrDefault(c => c.coverName == objectName && c.tier == tier);
            if (tierData != null)
                ApplyTier(tierData);
        }
    }

    void ApplyTier(CoverTierData tierData)
    {
        if (tierData.maxHitPoints != -1f)
            hitPoints = maxHitPoints = tierData.maxHitPoints;
        if (tierData.explosionDamageCenter != -1f)
            explosionDamageCenter = tierData.explosionDamageCenter;
        if (tierData.explosionDamageBorders != -1f)
            explosionDamageBorders = tierData.explosionDamageBorders;
        if (tierData.explosionRadius != -1f)
            explosionRadius = tierData.explosionRadius;
        if (tierData.explosionImpulse != -1f)
            explosionImpulse = tierData.explosionImpulse;
    }

    public Vector3 center
    {
        get
        {
            Collider c = GetComponentInChildren<Collider>();
            return c ? c.bounds.center : transform.position;
        }
    }

    public virtual bool IsDestroyed()
    {
        return _destroyed;
    }

    public virtual bool CanBeDamaged(DamageInfo info)
    {
        return !IsDestroyed();
    }

    public Priority GetDestructiblePriority()
    {
        return priority;
    }

    public virtual void OnDamage(DamageInfo info)
    {
        if (!CanBeDamaged(info))
            return;

        float damage = Mathf.Min(info.damage, hitPoints);
        info.actualDamage = damage;
        hitPoints -= damage;

        if (cover is PlayerCover && Scene.Exists() && Scene.Hive)
            Scene.Hive.realDamageCover += damage;

        if (hitPoints <= 0)
            DestroyIt(info);
        else if (cover)
            cover.OnDestructibleChanged(this);
    }

    void DestroyIt(DamageInfo info)
    {
        _destroyed = true;

        foreach (Collider c in GetComponentsInChildren<Collider>())
            c.enabled = false;
        foreach (Renderer r in GetComponentsInChildren<Renderer>())
            r.enabled = false;

        if (cover)
            cover.OnDestructibleChanged(this);

        // Last, as the blast may reach other destructibles and characters (this one is done).
        if (explosionRadius > 0)
        {
            if (Scene.Camera)
                Scene.Camera.OnExplosion(center);
            Util.ExplosionDealsDamage(explosionDamageCenter, explosionDamageBorders, 0, center, explosionRadius, 0, info.source, null, explosionImpulse, c => true);
        }
    }
}
