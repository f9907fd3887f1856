using UnityEngine;
using Zenmetor.SoundManager;

/// <summary>
/// Projectile that can be guided towards the target by finding the maximum bearing between its velocity and one of the targets
/// </summary>
public class GuidedProjectile : AbstractProjectile {
    /// <summary>
    /// Guidance starts only after LifeTime exceeds this value, so the projectile first flies
    /// straight.
    /// </summary>
    public float GuidanceTimeout;
    public float GuidancePrecisionOverRealism;
    /// <summary>
    /// Max angle between guided projectile and a target it wants to hit (i.e. it's not able to hit the target that's more than 45 degrees to the left/right side of itself )
    /// </summary>
    public float GuidanceBearing = .707f; // cos(45)
    /// <summary>
    /// How fast guided projectile can rotate per second
    /// </summary>
    public float GuidanceAngularVel = 90;
    /// <summary>
    /// The closer the target is, the faster it rotates. Calculates the actual distance on every fixed update round
    /// </summary>
    public bool GuidanceUseDynamicAngularVel;
    /// <summary>
    /// Chance that it'll target character's head
    /// </summary>
    public float GuidanceToHeadChance = 50;
    /// <summary>
    /// Relative height between foot and head of the target to aim at
    /// </summary>
    protected float _guidanceToPartialHeight = 0.5f;
    public bool GuidanceEnabled = true;

    protected override void Awake()
    {
        // Each projectile aims somewhere between half and three quarters of the target's height.
        _guidanceToPartialHeight = Util.Range(0.5f, 0.75f);

        base.Awake();
    }

    protected Vector3 GetTargetPosition(Character enemy)
    {
        return enemy.PartialHeight(_guidanceToPartialHeight);
    }

    protected override void FixedUpdate ()
    {
        if (GuidanceEnabled && Active && LifeTime > GuidanceTimeout)
        {
            Character closestEnemy = null;
            // Starting at the limit means only targets inside the cone can win; the largest dot
            // product is the smallest turn.
            float bestBearing = GuidanceBearing;
            Vector3 bestTarget = transform.forward;
            foreach (Character enemy in Scene.Enemies)
            {
                if (!enemy)
                    continue;
                
                Vector3 target = GetTargetPosition(enemy);
                var dirToTarget = (target - transform.position).normalized;
                float newBearing = Vector3.Dot(dirToTarget, transform.forward);
                if (newBearing > bestBearing)
                {
                    closestEnemy = enemy;
                    bestBearing = newBearing;
                    bestTarget = dirToTarget;
                }
            }

            if (closestEnemy)
            {
                float usedAngleVelocity = GuidanceAngularVel;

                if (GuidanceUseDynamicAngularVel)
                {
                    float minDistance = 0.0f;
                    float maxAngularVel = 1440f;

                    float fromDistance = rigidbody.velocity.magnitude;
                    float baseAngularVel = GuidanceAngularVel;

                    float distanceToTarget = (GetTargetPosition(closestEnemy) - transform.position).magnitude;
                    // Distance is normalised by the current speed, so the turn rate climbs toward
                    // 1440 deg/s when the target is under one second of flight away.
                    distanceToTarget = Mathf.Clamp01((distanceToTarget - minDistance) / (fromDistance - minDistance));

                    usedAngleVelocity = maxAngularVel * (1f - distanceToTarget) + baseAngularVel * distanceToTarget;
                }

                // Figure out which way to turn
                Vector3 axis = Vector3.Cross(transform.forward, bestTarget);
                float angle = Firearm.GetAngle(transform.forward, bestTarget, axis);

                // Rotate in desired direction, but no further than the angle
                float ang = Mathf.Sign(angle) * usedAngleVelocity * Time.fixedDeltaTime;
                // The step is capped at the remaining angle so the projectile never turns past the
                // target.
                if (Mathf.Abs(ang) > Mathf.Abs(angle))
                    ang = angle;

                transform.Rotate(axis, ang, Space.World);

                // Blends the velocity direction toward the new heading, 0 keeps physics only, 1
                // follows the nose exactly; speed is preserved.
                if (GuidancePrecisionOverRealism > 0)
                {
                    // Reset velocity to realistic
                    Vector3 newVelocity = (rigidbody.velocity.normalized * (1 - GuidancePrecisionOverRealism) + transform.forward * GuidancePrecisionOverRealism).normalized;
                    rigidbody.velocity = newVelocity * rigidbody.velocity.magnitude;
                }
            }
        }

        base.FixedUpdate();
    }

    public virtual void InitiateGuidance(GameObject shootingToObject, Vector3 shootingTo)
    {
    }
}
