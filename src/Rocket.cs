/*
 * Steers a self-propelled rocket toward a target position every frame, accelerating to a
 * randomized top speed while time-driven curves wobble and limit its heading. Start fills in
 * missing data, target and damage, and estimates the flight time that scales both curves. The
 * rocket explodes on contact, on reaching the target, or after moving away from it for too long.
 */
using UnityEngine;
using System.Linq;

public class Rocket : MonoBehaviourExt {

	public float randomRotationSpeed = 40.0f;
    public float acceleration = 5.0f;
    public float maxSpeed = 7.0f;

    public AnimationCurve randomRatioFromTime;
    public AnimationCurve rotationSpeedFromTime;

    private Vector3 velocity = Vector3.zero;

    /// <summary>
    /// Random value in [0, 1000). Its fractional part scales speed and wobble, and its value modulo
    /// 2 picks the wobble's spin direction.
    /// </summary>
    private float seed;
    /// <summary>
    /// Smallest distance seen so far. It is updated after the hit checks, so they compare against
    /// the previous best.
    /// </summary>
    private float _bestRange = float.MaxValue;
    private float _missingTime = 0.0f;
    private float _expectedTime = 0.0f;
    private float _lifeTime = 0.0f;

    public LauncherData data { get; set; }

    public Character source { get; set; }

    public System.Func<Vector3> target { get; set; }

    public float damage { get; set; }

    void Awake() {
        seed = Util.Range(0.0f, 1000.0f);
    }

	// Use this for initialization
	void Start () {

        if (data == null) {
            data = Util.RandomFrom(Singleton.data.weapons.Values.OfType<LauncherData>());
        }

        GameObject nozzle = Util.FindChildInHierarchy(this, "Nozzle");
        Util.AttachInstantiated(nozzle, "FlashEffect");
        Util.AttachInstantiated(nozzle, "FireStretchEffect");
        Util.AttachInstantiated(nozzle, "SmokeLightEffect");

        if (target == null) {
            target = () => Scene.Player.Center();
        }
        if (damage == 0.0f) {
            damage = data.damage;
        }

        velocity = transform.forward * 1.0f;

        var distance = Vector3.Distance(transform.position, target());
        // Solves d = t + a t² / 2 for t, starting at speed 1. With a = 5 and d = 10, t = (−1 +
        // √101) / 5 ≈ 1.81 s. The maxSpeed cap is not included.
        _expectedTime = (-1.0f + Mathf.Sqrt( 1.0f + 2.0f * acceleration * distance )) / acceleration;
	}

	// Update is called once per frame
    void Update () {

        float dt = Time.deltaTime;

        float distance = Vector3.Distance(transform.position, target());

        if (Scene.Player.IsDefenseFieldActive()) {
            // While the defense field is active, distance shrinks by the blast radius, so the
            // rocket counts as arrived that much sooner.
            distance -= data.radius;
        }

        // This is taken before _lifeTime grows, so the first frame evaluates both curves at 0.
        float lifeTimeRatio = Mathf.Clamp01( _lifeTime / _expectedTime );

        _lifeTime += dt;

        // randomization per rocket
        float randomMaxSpeed = maxSpeed * (1.0f + 0.3f * (seed % 1));
        float randomRotGradientUsed = randomRotationSpeed * 100.0f * (1.0f + 0.8f * (seed % 1));

        // randomized choice of accurate & random rotation
        Vector3 targetDir = target() - transform.position;
        targetDir = targetDir.normalized;

        Debug.DrawRay(transform.position, targetDir);

        var time = Time.time + seed;
        // A seed of 3.4 gives 1.4 modulo 2, which is above 1, so time is negated and the wobble
        // spins the other way.
        time *= (seed % 2) <= 1 ? 1 : -1;
        float randomRotation = randomRatioFromTime.Evaluate(lifeTimeRatio);
        // Turns the rocket's right axis around the target direction by an angle that grows with
        // time, scaled by the curve value.
        Vector3 targetRandomization = randomRotation * (Quaternion.AngleAxis(time * randomRotGradientUsed, targetDir) * transform.right);

        // move speed
        float newMagnitude = Mathf.MoveTowards(velocity.magnitude, randomMaxSpeed, acceleration * dt);	
        // rotation
        targetDir = Vector3.RotateTowards(velocity.normalized, (targetDir + targetRandomization).normalized, rotationSpeedFromTime.Evaluate(lifeTimeRatio) * Mathf.Deg2Rad * dt, 1.0f);
        
        velocity = targetDir * newMagnitude;
        transform.position += velocity * dt;
        transform.forward = velocity;

        // check if we are closer and closer to the target - otherwise, the target is probably behind some cover
        // then, boom the missile - its too long
        _missingTime = distance > _bestRange ? _missingTime + dt : 0.0f;
        // Time adds up only over consecutive frames where distance exceeds the best; 1.5 s of that
        // explodes the rocket.
        if (_missingTime > 1.5f) {
            Explode();
        }

        // hit the target - boom!
        if (distance < 0.1f || distance > _bestRange && distance <= 1f) {
            Explode();
        }
        _bestRange = Mathf.Min(distance, _bestRange);
	}

    void OnDestroy() {
    }

    void Explode() {
        Util.ExplosionDealsDamage(damage, 0.0f, 0.0f, transform.position, data.radius, data.innerRadius, source, null, 20.0f, c => true);

        if (data.explosionEffect != string.Empty) {
            // We are going to push and initiate an ExplosionEffect object to the scene
            GameObject explosion = Instantiate(Resources.Load(data.explosionEffect), transform.position, Quaternion.identity) as GameObject;
            // The attached MiniScript gets a callback that destroys the effect object.
            explosion.AddComponent<MiniScript>().Charge(3.0f, null, null, null, s => { Destroy(s.gameObject); });
        }


        if (data.explosionSound != string.Empty ) {
            // Play explosion sound if it has been set
            var effect = Zenmetor.SoundManager.SoundManager.Instance.GetEffect(data.explosionSound);
            effect.Play(transform.position);
            // The sound is played and then disposed right away rather than kept.
            effect.Dispose();
        }

        // Alert camera on explosion
        Scene.Camera.OnExplosion(transform.position, 0.5f);

        // Destroy the rocket
        Destroy(gameObject);
    }

	void OnCollisionEnter(Collision collision) {
        var owner = Util.FindComponentUpwards<Character>(collision.gameObject);
        // Collisions with the launching character, found on the hit object or its parents, are
        // ignored.
        if (owner == source) {
            return;
        }

        if (collision.gameObject.GetComponent<Rocket>() != null)
            return;

        Explode();
	}
}
