/*
 * Runs a flying character through a state machine. On start it builds hover positions, either from
 * the spawn's markers or by sampling around cover points, filters them by line of fire and
 * shooting arc, and links each position to the ones reachable from it. Each frame OnUpdate plans a
 * cycle of moving, pre-aiming, firing and waiting, steers toward a slowly orbiting hover point,
 * tilts the body with recent acceleration, and makes the wreck fall after death. OnEnter and
 * OnLeave attach side effects to state changes, such as choosing the next position, planning
 * damage, spawning explosions and freeing the spawn slot. Friendly instances keep a pruned list of
 * opposing characters and leave when that list empties, a stage completes or an attack cycle ends.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using SerializableClass = System.SerializableAttribute;
using ShowInInspector = DevConsole.ShowInInspectorAttribute;
using ExposeProperty = DevConsole.ExposePropertyAttribute;

// Flying enemy
// Between picking Places and Shooting there is a preparation phase
// Each Place defines where it can move
// When they arrive at enemy cover they pre-aim to make the player think there is an incoming attack from that direction
// When they identify a valid target they shoot projectiles
// After attack they can recover at another random Place
// Places that are out of the players' shooting arc don't count
public class Drone : Character, IShooter
{
    // Specific drone FSM
    protected class Flying : Moving
    {
        public Flying() : base(Vector3.zero) {}
    }
    protected class MovingToPlace : Flying
    {
        /// <summary>
        /// A null place tells OnEnter to choose one itself, from the current place's neighbours or
        /// from the whole set.
        /// </summary>
        public Place place;
        public MovingToPlace(Place place) { this.place = place; }
        /// <summary>
        /// Wraps a raw position in a new Place that has no neighbours; waypoints and the fly-away
        /// point use this.
        /// </summary>
        public MovingToPlace(Vector3 position) { this.place = new Place { place = position }; }
    }
    protected class Waiting : Flying {}
    protected class PreShoot : Flying {}
    protected class Shoot : Flying {}
    protected class PostShoot : Flying {}
    protected class Vanishing : Flying {}

    // Basically Vector3
    protected class Place
    {
        public Vector3 place;
        /// <summary>
        /// Filled by CalculatePlacesReachability with other places within 15 units that have a
        /// clear sphere path; OnEnter picks the next target from it.
        /// </summary>
        public HashSet<Place> nearby = new HashSet<Place>();
    }

    /// <summary>
    /// Scalar flight speed eased in OnUpdate; it also scales rotor spin and the velocity kept on
    /// leaving MovingToPlace.
    /// </summary>
    float speed = 0;
    /// <summary>
    /// Current target place; it stays null until the first MovingToPlace is entered.
    /// </summary>
    protected Place place = null;
    HashSet<Place> places;
    /// <summary>
    /// Set once PreShoot has captured shootingTo for an enemy drone and cleared when a new,
    /// non-interrupted PreShoot begins, so the body faces the frozen aim during Shoot and
    /// PostShoot.
    /// </summary>
    bool aimSaved = false;
    /// <summary>
    /// Read by the weapons through IsActuallyShooting; it is true only during Shoot while a target
    /// exists.
    /// </summary>
    protected bool isShooting;
    protected Vector3 shootingTo;
    GameObject muzzleLeft;
    GameObject muzzleRight;
    Weapon weaponLeft = null;
    Weapon weaponRight = null;
    Visual.Laser laser = null;
    /// <summary>
    /// Set on leaving MovingToPlace and integrated with reduced gravity while not alive; it also
    /// seeds the velocity of the detached rotors on death.
    /// </summary>
    Vector3 velocity = Vector3.zero;

    /// <summary>
    /// Built once on the first Shoot with non-bosses first, pruned each frame of characters that
    /// fail Scene.FilterChar; its first entry is the target.
    /// </summary>
    List<Character> enemies = null; // Used by friends

    /// <summary>
    /// Set by a controller hit while Dying; the next update then ends Dying early.
    /// </summary>
    bool collidedWithSomething = false;

    /// <summary>
    /// Holds the last ten per-frame speed changes divided by frame time; their average tilts the
    /// body.
    /// </summary>
    private Queue<float> accelerations = new Queue<float>();

    Zenmetor.SoundManager.ISoundEffectInstance _iEngineSound;
    /// <summary>
    /// Set when a friendly drone leaves PostShoot; OnUpdate then calls FlyAway, which clears it.
    /// </summary>
    bool _flyAway = false;
    /// <summary>
    /// Weak-spot fields are filled by Scan and used by ModifyDamage and the CharacterStatus
    /// overrides.
    /// </summary>
    Collider _weakSpot;
    int _weakSpotHits;
    bool _weakSpotIsExplosive = false;
    float _weakSpotDamageModifier = 1f;

    public override void Init(Hive.EnemyInfo newEnemyInfo)
    {
        // Movement type must be set before base.Init runs; the zero gravity vector below lets the
        // drone hover.
        _movementType = MovementType.CharController;
        base.Init(newEnemyInfo);

        LogTo("Char.Drone");

        affectedByGravity = Vector3.zero;

        // Paired with the unsubscribe in OnDestroy.
        Singleton.events.onStageCompleted += OnStageCompleted;

        // Flight glow is attached here instead of root
        // Because if we attach it to root then - due to the flight likes of characters - the glow will also lag behind, but only the glow
        GameObject o = new GameObject("LampGlowPos");
        Util.SetParentAndReset(o, Util.FindChildInHierarchy(this, "LocatorLaser"));

        // The using block disposes only the effect handle; the spawned instance is kept, played in
        // Start, moved each update and stopped and disposed in OnDestroy.
        using (Zenmetor.SoundManager.ISoundEffect effect = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("drone_engine"))
            _iEngineSound = effect.SpawnInstance();

        _headCollider = _capsuleCollider;

        _flyAway = false;
    }

    protected override void Start()
    {
        base.Start();

        if (_iEngineSound != null)
            _iEngineSound.Play();

        // Places are built first, then linked, then pruned of unlinked ones; the order matters
        // because pruning reads the links.
        places = new HashSet<Place>();
        Place defaultPlace = null;
        List<DronePlace> allDronePlaces = null;
        // Markers from a DroneSpawn take priority, and sampling happens only when there are none.
        if (enemyInfo.spawn is DroneSpawn)
            allDronePlaces = (enemyInfo.spawn as DroneSpawn).GetAllDronePlacesCopy();
        if (allDronePlaces == null || allDronePlaces.Count == 0)
            defaultPlace = CalculatePlaces();
        else
        {
            for (int i = 0; i < allDronePlaces.Count; i++)
            {
                Place place = new Place() { place = allDronePlaces[i].transform.position };
                places.Add(place);
                // The first marker flagged canBeFirst becomes the fallback; if none is flagged,
                // defaultPlace stays null.
                if (defaultPlace == null && allDronePlaces[i].canBeFirst)
                    defaultPlace = place;
            }
        }
        // Links must exist before RemoveUnlinkedPlaces, which drops every place whose nearby set
        // is empty.
        CalculatePlacesReachability();
        RemoveUnlinkedPlaces(defaultPlace);

        GiveWeapons();
        SetEffects();
    }

    new protected virtual void SetEffects()
    {
        Util.AttachInstantiated(Util.FindChildInHierarchy(this, "RotorLeft"), "DroneEngine02");
        Util.AttachInstantiated(Util.FindChildInHierarchy(this, "RotorRight"), "DroneEngine02");
        // JetEngine has its particles running in opposite direction
        Util.AttachInstantiated(Util.FindChildInHierarchy(this, "JetEngine"), "DroneEngine02").particleSystem.startSpeed *= -1;

        if (IsEnemy())
        {
            // A tier up to 1 gives red, 2 or 3 green, and anything higher blue.
            Color glowColor = data.tier <= 1 ? Color.red : data.tier <= 3 ? Color.green : Color.blue;
            laser = Visual.CreateLaser(gameObject, glowColor, false);
            laser.barrel = Util.FindChildInHierarchy(this, "LocatorLaser").transform;
        }
    }

    protected virtual void GiveWeapons()
    {
        // E.g. "uzi,rifle"
        string weapon = data.weapons != string.Empty? Util.RandomByWeights(Util.HumanListToDict(data.weapons)) : "DroneGun";
        // Both muzzles get the same weapon kind, drawn once by weight above; DroneGun is used when
        // data.weapons equals string.Empty.
        muzzleLeft = Util.FindChildInHierarchy(gameObject, "MuzzleLeft");
        muzzleRight = Util.FindChildInHierarchy(gameObject, "MuzzleRight");

        weaponLeft = Singleton.data.weapons[weapon].Create();
        Util.SetParentAndReset(weaponLeft.transform, muzzleLeft.transform);
        weaponLeft.SetOwner(this);

        weaponRight = Singleton.data.weapons[weapon].Create();
        Util.SetParentAndReset(weaponRight.transform, muzzleRight.transform);
        weaponRight.SetOwner(this);
    }

    // Return first place
    protected virtual Place CalculatePlaces()
    {
        // Enemy drones sample around player covers and friends around enemy covers. Sniper enemy
        // covers are skipped, and friends' centers are shifted 4 units along FightingDir.
        List<Vector3> centers = Scene.Mission.GetCovers(IsEnemy() ? Mission.CoverFilter.Player : Mission.CoverFilter.Enemy).
            Where((c) => {return c is EnemyCover ? !(c as EnemyCover).sniper : true;}).
            Select((c) => {return c.inside.position + (IsFriend() ? Scene.Mission.FightingDir() * 4 : Vector3.zero);}).ToList();

        // With no covers, the drone's own position is the only center.
        if (!centers.Any())
            centers.Add(transform.position);
        // Enemies scatter up to 5 units from a center and need 2 units of spacing; friends use 3
        // and 1.5.
        float dronesRange = IsEnemy() ? 5 : 3;
        float tooCloseRange = IsEnemy() ? 2 : 1.5f;

        // Adds one place per center on each pass until there are 80.
        while (places.Count() < 80) // Performance and memory
        {
            // Reshuffling each pass spreads the remainder when 80 is not a multiple of the center
            // count. Example: 3 centers fill 26 full passes (78), then the cap stops pass 27 after
            // 2, so one shuffled center gets one place fewer.
            centers.Shuffle();
            foreach (Vector3 center in centers)
            {
                if (places.Count() >= 80)
                    break;

                Place p = new Place();
                float heigthFrom = 2.5f, heigthTo = 4.5f;
                if (IsFriend())
                {
                    heigthFrom = 2f;
                    heigthTo = 2.5f;
                }
                // Height above the center is 2.5 to 4.5 for enemies and 2 to 2.5 for friends, plus
                // a random circle offset scaled by up to dronesRange.
                p.place = center + Vector3.up * Util.Range(heigthFrom, heigthTo) + Util.RandomInCircle() * Util.Range(0f, dronesRange);
                places.Add(p);
            }
        }
        // Taken before any filtering, so the fallback may later be filtered out;
        // RemoveUnlinkedPlaces uses it only when no old place is left.
        Place defaultPlace = places.First();

        // Iterating a copy lets places shrink in the loop. A place is dropped if any remaining
        // place is within tooCloseRange, so of a close pair the first visited is removed and the
        // second survives.
        foreach (Place pl in new HashSet<Place>(places))
        {
            Place place = pl;
            if (places.Any((p) => {return p != place && Vector3.Distance(p.place, place.place) < tooCloseRange;}))
                places.Remove(place);
        }

        if (IsEnemy())
        {
            // Only horizontal distance counts. Example: a place 3 units sideways from a cover and
            // high above it is still removed, because 9 < 16.
            List<Cover> playerCovers = Scene.Mission.GetCovers(Mission.CoverFilter.Player);
            // Delete places near player
            places = Util.ToHashSet(places.Where((c) =>
                {return !playerCovers.Any((cover)=> {return (c.place - cover.inside.position).ZeroY().sqrMagnitude < 4 * 4;});}));
        }

        // Enemy places must lie inside every player cover's aiming limits; friends keep all
        // places.
        places = Util.ToHashSet(places.Where((c) => {return IsWithinShooting(c);}));

        // Delete places where drone can't shoot

        List<Vector3> fireTargets = IsEnemy() ?
            Scene.Mission.GetCovers(Mission.CoverFilter.Player).Select((c) => {return c.inside.position + Vector3.up * 1f;}).ToList() :
            new List<Vector3> {Scene.Mission.FightingPos(Mission.CoverFilter.Enemy)};

        // Each place is tested with a 0.1 sphere over the part of the line covering 60% of the way
        // toward each target, and it is kept only if every target passes.
        places = Util.ToHashSet(places.Where((c) =>
            {return fireTargets.All((f) => {return !Util.AnyObstaclesSphere(Vector3.Lerp(c.place, f, 0.6f), c.place, 0.1f);});}));

        // Keeps 40 places in set enumeration order after all filters.
        places = Util.ToHashSet(places.Take(40)); // Performance and memory

        return defaultPlace;
    }

    void CalculatePlacesReachability()
    {
        // The link radius is the largest of any child collider's bounds extent, the capsule radius
        // and half the capsule height. Example: extent 1.2, radius 0.5 and height 2 give 1.2.
        float extents = GetComponentsInChildren<Collider>().Max(c => c.bounds.extents.magnitude);
        float radius = 1 * Mathf.Max(extents, _capsuleCollider.radius, _capsuleCollider.height / 2f);

        // Each place tests every other place on its own, so the two directions of a pair are
        // checked separately.
        places.ToList().ForEach((c) =>
        {
            c.nearby = Util.ToHashSet(places.Where((cc) =>
                {return cc != c && Vector3.Distance(c.place, cc.place) < 15 && !Util.AnyObstaclesSphere(c.place, cc.place, radius);}));
        });
    }

    void RemoveUnlinkedPlaces(Place defaultPlace)
    {
        // The old set is kept for the fallback below. When some places survive, they also drop
        // links to removed places, so nearby only points inside places.
        HashSet<Place> oldPlaces = places;

        // Remove places with no links
        places = Util.ToHashSet(places.Where((c) => {return c.nearby.Any();}));
        // If no place has a link, exactly one place survives, taken at random from the old set or,
        // if that is empty, defaultPlace.
        if (!places.Any())
        {
            // Return to the old state since there might be a group of nearby places and other places might not have links to them
            // Pick any place from placesColliders (there is a possibility that one place catered all others and serves as a link)
            places = oldPlaces.Any() ? new HashSet<Place> {oldPlaces.RandomFrom()} : new HashSet<Place> {defaultPlace};
        }
        else
            places.ToList().ForEach((c) => {c.nearby.RemoveWhere(n => !places.Contains(n));});
    }

    protected override void OnDestroy()
    {
        // Releases the instance spawned in Init.
        if (_iEngineSound != null)
        {
            _iEngineSound.Stop();
            _iEngineSound.Dispose();
        }
        // Checked before detaching the handler, because the singleton may no longer exist.
        if (Singleton.Exists())
            Singleton.events.onStageCompleted -= OnStageCompleted;
        base.OnDestroy();
    }

    #region FSM

    protected override CharState Specify(CharState state)
    {
        // Only an exact Staying is swapped for Waiting; subclasses of Staying pass through
        // unchanged.
        if (state.GetType() == typeof(Staying))
            return new Waiting();
        return base.Specify(state);
    }

    protected override void OnEnter(CharState state)
    {
        if (state is MovingToPlace)
        {
            MovingToPlace mtp = state as MovingToPlace;
            if (mtp.place != null) // Explicitly defined
                place = mtp.place;
            else // Do some AI shenanigans
            {
                // Starts from the current place's neighbours when there are any, otherwise from
                // every place.
                IEnumerable<Place> source = place != null && place.nearby.Any() ? place.nearby : places;

                // Prefer places closer to the player's fighting position
                if (IsEnemy() && data.HasMod("close"))
                {
                    // Keeps candidates at least as close to the player's fighting position as the
                    // candidates' average point is; if none qualify, the full source stays.
                    Vector3 center = source.VectorsAverage((p) => {return p.place;});
                    Vector3 pos = Scene.Mission.FightingPos(Mission.CoverFilter.Player);
                    IEnumerable<Place> closerPlaces = source.Where((p) =>
                        {return Vector3.Distance(p.place, pos) <= Vector3.Distance(center, pos);});
                    if (closerPlaces.Any())
                        source = closerPlaces;
                }

                place = source.RandomFrom();
            }
        }
        // Skipped when the state is flagged interrupted, so aimSaved and the Hive snipering
        // registration are left as they are.
        if (state is PreShoot && !state.interrupted)
        {
            aimSaved = false;
            if (!IsFriend())
                Scene.Hive.StartSnipering(this, state.duration);
        }
        if (state is Shoot)
        {
            // Built once: the keys are 1 for bosses and 100 for others, so descending order puts
            // non-bosses first, each group in shuffled order.
            if (IsFriend() && enemies == null)
                enemies = Util.CloneAsShuffledList(Scene.Enemies).OrderByDescending((e) => {return e.IsBoss()? 1 : 100;}).ToList();

            // The fire window covers the whole attack. With no earlier Shoot in history, it
            // assumes a 3-second lead-in. Later attacks count the previous cycle's post-shoot,
            // after-shoot and covered time, plus before-shoot, the scaled pre-shoot and shoot.
            float damageLimit = plannedDamage;
            float sinceAttackStarted = states.xhistory.FirstOfType<Shoot>() == null ? 3 + data.tBeforeShoot + data.tPreShoot * (1 + Scene.Mission.PreShootTimeMod()) + data.tShoot :
                    data.tPostShoot + data.tAfterShoot + data.tCovered + data.tBeforeShoot + data.tPreShoot * (1 + Scene.Mission.PreShootTimeMod()) + data.tShoot;
            float fireAmount = data.dps * sinceAttackStarted;

            // Half the fired amount may land, capped by plannedDamage. Example: dps 10 over a
            // 5-second window fires 50 and deals min(25, plannedDamage).
            float damageAmount = Mathf.Min(fireAmount * 0.5f, damageLimit);
            PlanShooting(fireAmount, damageAmount, new Weapon[]{weaponLeft, weaponRight});
        }
        if (state is Dying)
        {
            GameObject frame = Util.FindChildInHierarchy(this, "Frame");
            // The callback destroys the explosion object when the MiniScript charge of 3
            // completes.
            Util.AttachInstantiated(frame, "FxExplosion01").AddComponent<MiniScript>().Charge(3, null, null, null, s => Destroy(s.gameObject));
            Util.AttachInstantiated(frame, "DroneDying");
            // Destroying the flares and clearing the dictionary leaves no lens flare on the wreck.
            foreach (KeyValuePair<LensFlare, float> flarePair in flares)
                Destroy(flarePair.Key.gameObject);
            flares.Clear();
            // Delete from parent in case of parent destruction
            new List<string> {"RotorLeft", "RotorRight"}.ForEach(r => {
                GameObject rotor = Util.FindChildInHierarchy(this, r);
                if (rotor != null)
                {
                    // Each rotor becomes its own physics body on the ragdoll layer. It is thrown
                    // with the drone's velocity plus 5 units along a random upward-tilted
                    // direction and destroyed after the charge of 3.
                    Util.SetParent(rotor, null);
                    rotor.AddComponent<MiniScript>().Charge(3, null, null, null, s => Destroy(s.gameObject));
                    Rigidbody rigidbody = rotor.AddComponent<Rigidbody>();
                    rigidbody.mass = 30;
                    rigidbody.drag = 0.1f;
                    rigidbody.angularDrag = 2f;
                    SphereCollider c = rotor.AddComponent<SphereCollider>();
                    rotor.layer = Const.LayerRagdoll;
                    rigidbody.velocity = velocity + Quaternion.Euler(Util.Range(0f, 90f), Util.PlusMinus(180f), 0) * Vector3.up * 5;
                    rigidbody.angularVelocity = 180 * Random.insideUnitSphere;
                }
            });

            // The spawn is freed when dying starts, not when the object is destroyed.
            MarkSpawnAsFree();
        }
        if (state is Dead)
        {
            // The explosion is spawned at the frame and detached, so it outlives the drone.
            GameObject exp = Util.SetParent(Util.AttachInstantiated(Util.FindChildInHierarchy(this, "Frame"), "FxExplosion03",
                Util.FindChildInHierarchy(this, "Frame").transform.position, Quaternion.LookRotation(Vector3.up)), null);
            exp.AddComponent<MiniScript>().Charge(3, null, null, null, s => Destroy(s.gameObject));
            Scene.Camera.Flinch(0.2f, new Vector3(Util.Range(-1f, 1f), Util.Range(-5f, 5f), 0));
            // The last argument lets only characters whose IsEnemy is true pass the filter.
            Util.ExplosionDealsDamage(10, 0, 0.1f, Center(), 3, 0, this, null, 100, c=>c.IsEnemy());
        }
        // Destroys the drone as soon as it is entered; FlyAway plans this after the exit move.
        if (state is Vanishing)
        {
            MarkSpawnAsFree();
            Destroy(gameObject);
        }
        base.OnEnter(state);
    }

    protected override void OnUpdate(CharState state)
    {
        // The engine sound follows the drone.
        if (_iEngineSound != null)
            _iEngineSound.position = transform.position;

        // Non-friendly drones have to update visuals for laser aiming
        if (laser != null)
        {
            // The laser shows only in the attack states with a target. Its intensity rises from 0
            // to 1 over PreShoot, holds at 1 in Shoot and falls back over PostShoot.
            Visual.UpdateLaser(laser,
                (state is PreShoot || state is Shoot || state is PostShoot) && GetTarget() != null,
                state is PreShoot ? state.progress : (state is PostShoot ? 1 - state.progress : 1),
                shootingTo);
        }

        // Waiting decides the next plan when there is no place yet or the wait has zero duration;
        // otherwise it simply runs its duration.
        if (state is Waiting && (place == null || state.duration == 0))
        {
            // First decision: fly the spawn waypoints in order, then a null target so that OnEnter
            // picks a real place.
            if (place == null && enemyInfo.spawn.waypoints.Count > 0)
            {
                enemyInfo.spawn.waypoints.ForEach((waypoint) => {states.Plan(new MovingToPlace(waypoint));});
                states.Plan(new MovingToPlace((Place)null));
            }
            // Out of the last place
            else if (!(states.xhistory.FirstOrDefault() is MovingToPlace))
            {
                // Relocates when there is no place yet or on a recoverChance roll; otherwise
                // nothing is planned and Done ends the wait.
                if (place == null || Util.Chance(data.recoverChance))
                    states.Plan(new MovingToPlace((Place)null));
            }
            // From MovingToPlace
            else
            {
                // After arriving, an attack cycle with randomized durations is planned. Example:
                // tPreShoot 2 with a mission modifier of 0.5 gives about 3 seconds of PreShoot
                // before randomness.
                PreShoot pre = new PreShoot();
                pre.duration = Util.ApplyRandomness(data.tPreShoot, data.rPreShoot) * (1 + Scene.Mission.PreShootTimeMod());
                Shoot shoot = new Shoot();
                shoot.duration = Util.ApplyRandomness(data.tShoot, data.rShoot);
                PostShoot post = new PostShoot();
                post.duration = Util.ApplyRandomness(data.tPostShoot, data.rPostShoot);
                Waiting wait = new Waiting();
                wait.duration =  Util.ApplyRandomness(data.tCovered, data.rCovered);
                // Enemies need the Hive's permission unless they have the rage mod; when refused,
                // only the wait is planned.
                if (IsFriend() || data.HasMod("rage") || Scene.Hive.AskForDroning(this))
                    states.Plan(pre, shoot, post);
                states.Plan(wait);
            }
            states.Done();
            return;
        }
        // Refresh direction after N seconds to prevent running away forever
        else if (state is MovingToPlace && state.duration > 7)
        {
            // Specify turns Staying into Waiting, which then plans a new move.
            states.Change(new Staying());
            return;
        }
        else if (state is Alive)
        {
            // Derives a stable per-instance value in [0, 0.99] from the hash code. Example: a hash
            // of 3 gives 3 * 677 = 2031, 2031 % 100 = 31, so instanceRandom is 0.31. It only stays fixed while
            // GetHashCode stays the same for this object.
            float instanceRandom = (Mathf.Abs(GetHashCode()) * 677 % 100) / 100f; // Random from 0 to 1 that is penned to the object
            // All on the same place move ellipses so slowly that they won't be visible that they collide
            float r = 10 * (Mathf.Abs(GetHashCode()) % 2 == 0 ? 1 : -1) * (1 + instanceRandom * 0.7f);
            // r is the orbit period in seconds, between 10 and about 16.9, with its sign taken
            // from hash parity, so drones sharing a place orbit in opposite directions.
            float wangle = (Time.time / r) * 2 * Mathf.PI;
            float angle = (instanceRandom) * 2 * Mathf.PI;
            // While moving, the target is the place itself. Once there, a figure-eight offset (0.5
            // wide, 0.25 tall, vertical at twice the frequency) in the drone's facing frame fades
            // in over one second after the last MovingToPlace ended.
            Vector3 hoverTarget = place.place + (state is MovingToPlace ? Vector3.zero : Quaternion.FromToRotation(Vector3.forward, transform.forward) * // Transform to Drone space
                (Mathf.Clamp01((Time.time - states.xhistory.FirstOfType<MovingToPlace>().endTime) / 1) * new Vector3(0.5f * Mathf.Cos(wangle + angle), 0.25f * Mathf.Sin(2 * wangle + angle), 0)));
            Debug.DrawLine(transform.position, hoverTarget, Color.green);
            Vector3 diff = hoverTarget - transform.position;
            direction = diff.normalized;

            // In movement the Drone is returning from straight to smooth
            float timeToHead = !(states.xplan.Skip(1).FirstOrDefault() is MovingToPlace) ? 0.5f : 0.3f;
            // Near the goal - move slowly
            bool bySpeed = (diff.magnitude > 3);
            // Beyond 3 units, speed rises at 6 per second toward 9. Closer in, speed jumps at once
            // to cover the rest in timeToHead, which is 0.3 s when the plan's second entry is a
            // MovingToPlace and 0.5 s otherwise. Example: 1.5 units left and 0.5 s give speed 3.
            var speedBefor = speed;
            if (bySpeed) // Desired speed 10
                speed = Mathf.MoveTowards(speed, 9f, 6 * Time.deltaTime);
            else
            {
                speed = Mathf.MoveTowards(speed, diff.magnitude / timeToHead, float.MaxValue);
                // Arriving within 0.05 units ends MovingToPlace.
                if (diff.magnitude <= 0.05f && state is MovingToPlace)
                {
                    states.Done();
                    return;
                }
            }
            base.speed = speed;

            var dspeed = speed - speedBefor;
            // Samples the acceleration for this frame; the queue keeps the ten most recent.
            accelerations.Enqueue(dspeed /Time.deltaTime);
            if (accelerations.Count > 10)
                accelerations.Dequeue();


            // Faces the target, or the aim frozen in PreShoot while an attack state runs.
            Vector3 targeting = (AimTo() - hoverTarget + Height() * Vector3.up).normalized;
            if (state is PreShoot || state is Shoot || state is PostShoot)
                if (aimSaved)
                    targeting = (shootingTo - hoverTarget + Height() * Vector3.up).normalized;

            // Far from the goal the body faces its travel direction; close in it faces the target.
            Vector3 totalMovement = diff.magnitude > 3 ? diff.normalized : targeting;
            Debug.DrawRay(transform.position, Quaternion.LookRotation(totalMovement) * Vector3.forward, Color.red);

            // Normal is the "up" direction for Y axis
            var normal = Vector3.up;
            // Average acceleration is divided by 6 and clamped to ±1 along the horizontal heading.
            // Example: an average of 3 gives 0.5, which pushes the normal 0.75 toward the heading.
            var acceleration = Util.ZeroY(direction).normalized * Mathf.Clamp(accelerations.Average() / 6 / 1, -1, 1);
            Debug.DrawRay(transform.position, acceleration, Color.magenta);
            normal += 1.5f * acceleration;
            
            Debug.DrawRay(transform.position, normal, Color.white);
            // Rotating the normal by 90° about the cross product of normal and movement gives a
            // forward perpendicular to the normal in their shared plane, so the body pitches with
            // acceleration.
            Quaternion rotation = Quaternion.LookRotation(Quaternion.AngleAxis(90, Vector3.Cross(normal, totalMovement)) * normal, normal);
            Debug.DrawRay(transform.position, rotation * Vector3.forward, Color.black);


            // Periodic rotation around forward axis
            // Z - forward, X - right, Y - up
            float flyRotateAxis = 9f;
            // Pitch and roll wobble by ±9° at different frequencies.
            Quaternion swing = Quaternion.Euler(
                flyRotateAxis * Mathf.Sin(5 * Time.time / 1.5f + Mathf.PI / 2),
                0,
                flyRotateAxis * Mathf.Cos(4 * Time.time / 1.5f)
            );
            Debug.DrawLine(transform.position, transform.position + swing * transform.forward, Color.gray);

            float rotationChangeRate = (state is MovingToPlace ? 90 : 45);
            // Near standstill, pitch follows the look direction instead of the acceleration tilt;
            // yaw always comes from totalMovement and roll from the tilted frame.
            transform.rotation = Util.MoveTowards(transform.rotation, swing * Quaternion.Euler(speed < 0.1f ? Quaternion.LookRotation(totalMovement).eulerAngles.x : rotation.eulerAngles.x,
                Quaternion.LookRotation(totalMovement).eulerAngles.y, rotation.eulerAngles.z), rotationChangeRate * Time.deltaTime);

            // Rotor spin grows with speed. Example: speed 9 gives 90 + 1620 = 1710 degrees per
            // second.
            var rotorSpeed = 90f + 180f * speed;
            new List<string> {"RotorLeft", "RotorRight"}.ForEach(r => { Util.FindChildInHierarchy(this, r).transform.Rotate(Vector3.forward, rotorSpeed * Time.deltaTime); });
        }

        // Drops targets that no longer pass Scene.FilterChar.
        var filter = new System.Func<Character, bool>(c => Scene.FilterChar(c, true));
        if (enemies != null && enemies.Any(e => !filter(e)))
            enemies = enemies.Where(e => filter(e)).ToList();

        // Fail-safe (it is here because it is not checked in character)
        if ((state is PreShoot || state is Shoot || state is PostShoot || state is Waiting) && state.progress >= 1)
        {
            states.Done();
            return;
        }

        // The Vanishing check stops FlyAway from being called again once an exit is planned.
        if (IsFriend() && state is Alive && enemies != null && !enemies.Any() &&
            states.xplan.FirstOfType<Vanishing>() == null)
        {
            FlyAway();
            return;
        }
        // A crash during the fall ends Dying before its 5-second duration.
        if (state is Dying && collidedWithSomething)
        {
            states.Done();
            collidedWithSomething = false;
            return;
        }
        // Not-alive drones fall under a fifth of gravity, integrated by hand from the velocity
        // saved earlier.
        if (state is NotAlive)
        {
            if (state is Dying)
                transform.rotation = Quaternion.AngleAxis(Time.deltaTime * 45, Util.InCircle(Util.ZeroY(transform.position).magnitude / 0.5f % 360)) * transform.rotation;
            _capsuleCollider.enabled = true;
            velocity += 0.2f * Physics.gravity * Time.deltaTime;
            transform.position += velocity * Time.deltaTime;
        }
        if (state is PreShoot || state is Shoot || state is PostShoot)
        {
            Character target = GetTarget();
            isShooting = state is Shoot && target != null;
            if (IsEnemy())
            {
                // Enemies refresh the aim throughout PreShoot and hold it afterwards. An exposed
                // human target cuts PreShoot short by zeroing its duration; friends track the
                // target every frame.
                if (state is PreShoot)
                {
                    shootingTo = AimTo();
                    aimSaved = true;
                }
                if (state is PreShoot && aimSaved && target is Human && !(target as Human).IsInCoverAny())
                    state.duration = 0;
            }
            else
                shootingTo = AimTo();
        }
        else
            isShooting = false;

        if (_flyAway)
        {
            FlyAway();
            return;
        }

        base.OnUpdate(state);
    }

    protected override void OnLeave(CharState state)
    {
        if (state is MovingToPlace)
        {
            // Carries the travel velocity forward for a later fall; a drone that had stopped gets
            // a random push of radius 1 instead.
            velocity = speed * direction;
            velocity = velocity.magnitude == 0 ? 1 * Util.RandomInCircle() : velocity;
        }
        isShooting = false;
        // Pairs with StartSnipering in OnEnter.
        if (state is PreShoot)
            Scene.Hive.StopSnipering(this);
        // A friendly drone leaves after a single attack cycle.
        if (state is PostShoot && IsFriend())
            _flyAway = true;
        base.OnLeave(state);
    }

    Vector3 AimTo()
    {
        Character target = GetTarget();
        // A Chicken is aimed at its eyes and other targets at their center. With no target, it
        // aims 0.9 above the fighting position chosen by IsEnemy.
        return target != null ?
            ((target is Chicken) ? target.Eyes() : target.Center()) :
            Scene.Mission.FightingPos(IsEnemy() ? Mission.CoverFilter.Enemy : Mission.CoverFilter.Player) + Vector3.up * 0.9f;
    }

    Character GetTarget()
    {
        // Enemies ask the Hive for a target; friends take the first entry of their list, or null
        // before the list exists.
        return IsEnemy() ? Hive.GetTarget(this) : enemies != null ? enemies.FirstOrDefault() : null;
    }

    #endregion


    #region IShooter

    public virtual void OnWeaponShot() {}
    public bool IsActuallyShooting(Weapon weapon)
    {
        return isShooting;
    }
    public Vector3 ShootingTo()
    {
        return shootingTo;
    }
    public Transform GetMuzzle(Weapon weapon, int barrel)
    {
        // Every weapon other than weaponLeft gets the right muzzle; barrel is not used.
        return weapon == weaponLeft ? muzzleLeft.transform : muzzleRight.transform;
    }
    public bool IsInCover()
    {
        // Drones never report being in cover.
        return false;
    }

    #endregion

    protected override void OnHurt()
    {
        // Dodge cannot fire while moving, but superdodge can. A successful roll cuts the current
        // state with Waiting, which then plans a new move or attack.
        if ((data.HasMod("dodge") && !(state is MovingToPlace) && Util.ChancePerTime(data.GetParam<float>("dodge", 0, 100), this, "dodge", 1))
            || (data.HasMod("superdodge") && Util.ChancePerTime(data.GetParam<float>("superdodge", 0, 100), this, "superdodge", 1)))
            states.Change(new Waiting());
        base.OnHurt();
    }

    void OnControllerColliderHit(ControllerColliderHit hit)
    {
        // After the first contact with an obstacle or hittable layer, the drone stops colliding
        // with it. Example: layer 8 tests bit 256 of the masks.
        if (((1 << hit.collider.gameObject.layer) & (Const.MaskObstacles | Const.MaskAllHitable)) != 0)
            Physics.IgnoreCollision(_capsuleCollider, hit.collider);
        if (state is Dying) // Falling from kill
            collidedWithSomething = true;
    }

    void OnStageCompleted(int stage)
    {
        // Friends leave when a stage completes.
        if (IsFriend())
            FlyAway();
    }

    bool IsWithinShooting(Place place)
    {
        if (IsFriend())
            return true;

        Vector3 up = 1.5f * Vector3.up;
        foreach (PlayerCover cover in Scene.Mission.GetCovers(Mission.CoverFilter.Player).Cast<PlayerCover>())
        {
            // inRef turns the cover's constrained forward onto the direction from 1.5 above the
            // cover's outside to the place. Removing each yaw limit and checking the sign tests
            // that this direction lies between the limits.
            Quaternion inRef = Quaternion.FromToRotation(Quaternion.Euler(0, cover.angleConstraintDirection, 0) * cover.outside.forward,
                (place.place - (cover.outside.position + up)));

            Vector2 cYawLimits = cover.GetAngleYConstraints();
            Quaternion cYawFrom = Quaternion.Euler(0, cYawLimits.x, 0);
            Quaternion cYawTo = Quaternion.Euler(0, cYawLimits.y, 0);
            Quaternion rYawFrom = inRef * Quaternion.Inverse(cYawFrom);
            if (Util.NormAngle(rYawFrom.eulerAngles.y) < 0)
                return false;
            Quaternion rYawTo = inRef * Quaternion.Inverse(cYawTo);
            if (Util.NormAngle(rYawTo.eulerAngles.y) > 0)
                return false;

            // The camera's pitch range is narrowed by 5 degrees at both ends.
            Quaternion cPitchMin = Quaternion.Euler(Scene.Camera.minPitchAngle.Min() + 5, 0, 0);
            Quaternion cPitchMax = Quaternion.Euler(Scene.Camera.maxPitchAngle.Max() - 5, 0, 0);
            if (Util.NormAngle((inRef * Quaternion.Inverse(cPitchMin)).eulerAngles.x) < 0)
                return false;
            if (Util.NormAngle((inRef * Quaternion.Inverse(cPitchMax)).eulerAngles.x) > 0)
                return false;
        }
        // With no player covers, every place passes.
        return true;
    }


    protected void MarkSpawnAsFree()
    {
        // Only DroneSpawn slots are tracked by the Hive.
        if (enemyInfo.spawn is DroneSpawn)
            Scene.Hive.FreeDroneSpawn(enemyInfo.spawn as DroneSpawn);
    }

    protected override void OnDrawGizmos()
    {
        if (!Application.isPlaying)
            return;
        // Draws places and links only in play mode and only for places that were sampled, not
        // taken from spawn markers.
        if (places != null && !(enemyInfo.spawn is DroneSpawn))
        {
            Gizmos.color = Color.blue;
            places.ToList().ForEach((c)=>
            {
                Gizmos.DrawSphere(c.place, 0.2f);
                c.nearby.ToList().ForEach((n) => {Gizmos.DrawLine(c.place, n.place);});
            });
        }
        base.OnDrawGizmos();
    }

    void FlyAway()
    {
        _flyAway = false;
        int index = Scene.Friends.OfType<Drone>().ToList().IndexOf(this);
        Vector3 direction = Scene.Mission.FightingDir();
        // The exit point is 4 units back against FightingDir from the player's fighting position
        // and 2 up; Vanishing destroys the drone once it gets there.
        Vector3 position = Scene.Mission.FightingPos(Mission.CoverFilter.Player) - 4f * Scene.Mission.FightingDir() + 2f * Vector3.up;
        states.Change(new MovingToPlace(position), new Vanishing());
    }

    protected override float GetDyingDuration()
    {
        // Fixed length of the Dying state, which a crash can end early.
        return 5;
    }

    #region Drone info
    public bool WillShoot()
    {
        // True if a Shoot is planned or the most recent history entry is a Shoot.
        return states.xplan.FirstOfType<Shoot>() != null || states.xhistory.Take(1).FirstOfType<Shoot>() != null;
    }
    #endregion

    #region CharacterStatus

    public override void Scan(float damageModifier, bool scanExplosivePoints)
    {
        // Scanning happens once; later calls keep the first weak spot.
        if (IsScanned())
            return;
        // The first BoxCollider among the children serves as the weak spot.
        _weakSpot = GetComponentInChildren<BoxCollider>();
        _weakSpotDamageModifier = damageModifier;
        if (scanExplosivePoints && Util.Chance(15))
            _weakSpotIsExplosive = true;
        base.Scan(damageModifier, scanExplosivePoints);
    }

    public override Collider GetWeakSpot()
    {
        return _weakSpot;
    }

    public override int GetWeakSpotHits()
    {
        return _weakSpotHits;
    }

    public override bool WeakSpotIsExplosive()
    {
        return _weakSpotIsExplosive;
    }

    protected override float ModifyDamage(float damage, DamageInfo info)
    {
        if (info is HitInfo)
        {
            HitInfo hitInfo = info as HitInfo;
            // A weak-spot hit multiplies the damage before base.ModifyDamage, counts the hit in
            // the local and mission totals, and shows a critical-hit notice.
            if (hitInfo.hitObject && IsWeakSpotHit(_weakSpot, hitInfo.hitPoint, hitInfo.weakSpotDistance))
            {
                damage *= _weakSpotDamageModifier;
                _weakSpotHits++;
                Singleton.statistics.missionStatistics.weakSpotHits += 1;
                Scene.EffectsManager.PlayCachedSound("weak_spot", Vector3.zero);
                CharacterStatus status = GetComponent<CharacterStatus>();
                if (status)
                    status.ReportQuick(UIUtil.ToNGUIString(Color.red) + Zenmetor.Localization.Strings.GetString("Critical Hit!"));
            }
        }
        return base.ModifyDamage(damage, info);
    }

    #endregion
}
