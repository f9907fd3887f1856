using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Base of everything that fights: health, damage and death, the side it is on, its body sizes and
/// movement, and a state machine whose current state says what it does. Subclasses react to the
/// states through OnEnter, OnUpdate and OnLeave, and to the animator's layers through the
/// OnBaseLayer.../OnSecondLayer... callbacks.
/// </summary>
public class Character : MonoBehaviourExt
{
    #region States
    public abstract class CharState : State { }

    public class Alive : CharState { }
    public class NotAlive : CharState { }
    public class Dying : NotAlive { }
    public class Dead : NotAlive { }

    /// <summary>
    /// Alive and fully under its own control: standing or walking, not jumping.
    /// </summary>
    public class FullState : Alive { }
    public class Staying : FullState { }
    public class Moving : FullState
    {
        public Vector3 to;
        public Moving(Vector3 to) { this.to = to; }
    }

    /// <summary>
    /// A ballistic jump to a point: the subclass starts the flight (move, velocity, gravity) once
    /// the take-off animation has played, and Character moves the body while move is set.
    /// </summary>
    public class Jumping : Alive
    {
        public enum State { WaitForStart, Middle, End }
        public State state = State.WaitForStart;
        public Vector3 to;
        public bool move;
        public float gravity;
        public Vector3 velocity;
    }

    /// <summary>
    /// States of the upper body (shooting, reloading, throwing), run by a second machine beside the
    /// main one.
    /// </summary>
    public class UpperState : CharState { }
    #endregion

    #region Animator helper
    /// <summary>
    /// Watches the animator's base and second layers and tells the character when a layer enters a
    /// new state or starts a transition.
    /// </summary>
    public class AnimatorHelper
    {
        readonly Character _character;
        readonly Animator _animator;
        AnimatorStateInfo _baseState, _secondState;
        bool _baseInTransition, _secondInTransition;

        public int baseLayerIndex { get; set; }
        // -1 means the animator has no second layer.
        public int secondLayerIndex { get; set; }

        public AnimatorHelper(Character character, Animator animator)
        {
            _character = character;
            _animator = animator;
            baseLayerIndex = 0;
            secondLayerIndex = 1;
        }

        public float secondLayerWeight
        {
            get { return secondLayerIndex >= 0 && _animator ? _animator.GetLayerWeight(secondLayerIndex) : 0f; }
            set { if (secondLayerIndex >= 0 && _animator) _animator.SetLayerWeight(secondLayerIndex, value); }
        }

        public bool isBaseLayerInTransition { get { return _animator && _animator.IsInTransition(baseLayerIndex); } }

        public bool IsFirstLayerPlayingAnimWithTag(int tagHash)
        {
            return _animator && _animator.GetCurrentAnimatorStateInfo(baseLayerIndex).tagHash == tagHash;
        }

        public bool IsSecondLayerPlayingAnimWithTag(int tagHash)
        {
            return secondLayerIndex >= 0 && _animator && _animator.GetCurrentAnimatorStateInfo(secondLayerIndex).tagHash == tagHash;
        }

        // Brings the root onto the point on the ground plane (height is left to the animation) and
        // into the rotation by the given normalized time of the current animation.
        public void MatchRootTarget(Vector3 position, Quaternion rotation, float endTime)
        {
            if (_animator)
                _animator.MatchTarget(position, rotation, AvatarTarget.Root, new MatchTargetWeightMask(new Vector3(1, 0, 1), 1), 0, endTime);
        }

        public void Update()
        {
            if (!_animator || !_animator.enabled)
                return;

            UpdateLayer(baseLayerIndex, ref _baseState, ref _baseInTransition, _character.OnBaseLayerStateChanged, _character.OnBaseLayerTransitionStarted);
            if (secondLayerIndex >= 0)
                UpdateLayer(secondLayerIndex, ref _secondState, ref _secondInTransition, _character.OnSecondLayerStateChanged, _character.OnSecondLayerTransitionStarted);
        }

        void UpdateLayer(int layer, ref AnimatorStateInfo last, ref bool inTransition,
            Action<AnimatorStateInfo, AnimatorStateInfo> stateChanged, Action<AnimatorTransitionInfo> transitionStarted)
        {
            // A transition is reported once, when it begins.
            bool transition = _animator.IsInTransition(layer);
            if (transition && !inTransition)
                transitionStarted(_animator.GetAnimatorTransitionInfo(layer));
            inTransition = transition;

            AnimatorStateInfo current = _animator.GetCurrentAnimatorStateInfo(layer);
            if (current.nameHash != last.nameHash)
            {
                AnimatorStateInfo from = last;
                last = current;
                stateChanged(from, current);
            }
        }
    }
    #endregion

    #region Events
    public event Action<Character, DamageInfo> onDamage = (c, i) => { };
    public event Action<Character> onDying = c => { };
    public event Action<Character> onPreDestroy = c => { };
    // Raised by subclasses when the cover the character is in has nothing left standing.
    public Action<Character> onCurrentCoverDestroyed;
    #endregion

    #region Fields set externally
    public float healthBase = 100f;
    public float speedBase = 5.5f;
    public Transform headBone;
    // Bones the ground shadow follows; the first one is the body.
    public Transform[] shadowAnchors = new Transform[0];
    #endregion

    public float health;
    public float healthTotal;
    // Damage never takes health below this share of the total.
    public float minHealthPercent;
    public bool isInvulnerable;

    public Hive.EnemyInfo enemyInfo { get; private set; }
    public EnemyData data { get; private set; }
    public WaveData originalWave { get; private set; }
    public DamageInfo lastDamageInfo { get; private set; }
    public float speed { get; protected set; }
    public float dealtDamage { get; private set; }
    public float dealtDamageCover { get; private set; }
    public bool localHitEffects { get; protected set; }
    public CapsuleCollider capsuleCollider { get { return _capsuleCollider; } }
    public CharState state { get { return states.current; } }

    protected StateMachine<CharState> states { get; private set; }
    protected Vector3 direction { get; set; }
    protected Vector3 affectedByGravity { get; set; }
    protected Dictionary<LensFlare, float> flares { get; private set; }

    protected Animator _animator;
    protected AnimatorHelper _animatorHelper;
    protected CapsuleCollider _capsuleCollider;
    protected Collider _headCollider;
    protected NavMeshAgent _navMeshAgent;
    protected MovementType _movementType = MovementType.AgentAnimator;
    protected bool _dyingEnabled = true;
    protected float _rotationSpeed = 360f;

    public Func<Character, string> gizmoBase;
    public event Func<Character, string> gizmoText;
    public event Func<Character, string> gizmoSelected;

    const float BodyLifetime = 5f;

    CharacterController _characterController;
    float _height = 1.8f;
    float _radius = 0.3f;
    float _timeStarted;
    float _timeDied = -1f;
    bool _scanned;
    // The damage already planned in attacks, and what is left of the current attack's plan.
    float _damagePlanned;
    float _damageLeft;
    float _damagePerShot;
    float _firePerShot;

    #region Unity callbacks
    protected virtual void Awake()
    {
        LogTo("Char");
        ProcessName();

        _animator = GetComponent<Animator>();
        _animatorHelper = new AnimatorHelper(this, _animator);
        _capsuleCollider = GetComponent<CapsuleCollider>();
        _characterController = GetComponent<CharacterController>();
        _navMeshAgent = GetComponent<NavMeshAgent>();
        _headCollider = headBone ? headBone.GetComponent<Collider>() : null;

        // Sizes are read before anything shrinks the colliders.
        if (_capsuleCollider)
        {
            _height = _capsuleCollider.height;
            _radius = _capsuleCollider.radius;
        }

        flares = new Dictionary<LensFlare, float>();
        foreach (LensFlare flare in GetComponentsInChildren<LensFlare>())
            flares[flare] = flare.brightness;

        affectedByGravity = Physics.gravity;
        localHitEffects = true;
        gizmoBase = c => c.name;
    }

    protected virtual void Start()
    {
    }

    protected virtual void Update()
    {
        if (states == null)
            return;

        _animatorHelper.Update();
        UpdateColliderSizes();
        states.Update();

        // Death waits while dying is switched off (during a jump).
        if (health <= 0 && IsAlive() && _dyingEnabled)
            Die();

        Move();
    }

    protected virtual void LateUpdate()
    {
    }

    protected virtual void OnDestroy()
    {
        onPreDestroy(this);
    }

    protected virtual void OnDrawGizmos()
    {
        Gizmos.color = Color.white;
        Gizmos.DrawLine(transform.position, transform.position + direction * speed);
    }
    #endregion

    // Sets the character up for a fight: the data gives health and speed (a character without
    // data, as the player, keeps its own), and the state machine starts standing.
    public virtual void Init(Hive.EnemyInfo newEnemyInfo)
    {
        enemyInfo = newEnemyInfo;
        data = newEnemyInfo != null ? newEnemyInfo.data : null;

        healthTotal = data != null ? data.health : healthBase;
        health = healthTotal;
        if (data != null && data.speed > 0)
            speedBase = data.speed;

        originalWave = Scene.Exists() && Scene.Mission ? Scene.Mission.GetCurrentWave() : null;
        _timeStarted = Time.time;

        states = new StateMachine<CharState>(new Staying(), OnEnter, OnUpdate, OnLeave, Specify);
    }

    protected virtual void ProcessName()
    {
        gameObject.name = Util.WithoutClonePostfix(gameObject.name);
    }

    #region State machine callbacks
    protected virtual CharState Specify(CharState state)
    {
        return state;
    }

    protected virtual void OnEnter(CharState state)
    {
        if (state is NotAlive)
        {
            // The dead are not hit any more and stand still.
            if (_capsuleCollider)
                _capsuleCollider.enabled = false;
            if (_headCollider)
                _headCollider.enabled = false;
            speed = 0;
            direction = Vector3.zero;
        }

        // Bodies are cleared away after a while, which frees their covers; the player may still
        // be brought back.
        if (state is Dead && !(this is Player))
            Destroy(gameObject, BodyLifetime);
    }

    protected virtual void OnUpdate(CharState state)
    {
        if (state is Dying && state.progress >= 1)
            states.Done();
    }

    protected virtual void OnLeave(CharState state)
    {
    }
    #endregion

    #region Animator callbacks
    protected virtual void OnBaseLayerStateChanged(AnimatorStateInfo from, AnimatorStateInfo to)
    {
    }

    protected virtual void OnBaseLayerTransitionStarted(AnimatorTransitionInfo transitionInfo)
    {
    }

    protected virtual void OnSecondLayerStateChanged(AnimatorStateInfo from, AnimatorStateInfo to)
    {
    }

    protected virtual void OnSecondLayerTransitionStarted(AnimatorTransitionInfo transitionInfo)
    {
    }
    #endregion

    #region Damage and death
    // Takes the damage as ModifyDamage changes it, never below the minimum health, and dies at
    // zero health.
    public virtual void OnDamage(DamageInfo info)
    {
        if (!CanBeHurt())
            return;

        lastDamageInfo = info;

        float damage = Mathf.Max(0, ModifyDamage(info.damage, info));
        damage = Mathf.Min(damage, Mathf.Max(0, health - minHealthPercent * healthTotal));
        info.actualDamage = damage;
        health -= damage;

        Hive hive = SceneHive();
        if (hive && this is Player)
            hive.realDamage += damage;

        onDamage(this, info);

        if (damage > 0)
            OnHurt();

        if (health <= 0 && IsAlive() && _dyingEnabled)
            Die();
    }

    protected virtual bool CanBeHurt()
    {
        return IsAlive() && !isInvulnerable;
    }

    // A hit on the head collider counts as a head shot and takes the weapon's critical multiplier.
    protected virtual float ModifyDamage(float damage, DamageInfo info)
    {
        HitInfo hit = info as HitInfo;
        if (hit != null && hit.hitObject && _headCollider && _headCollider != _capsuleCollider && hit.hitObject == _headCollider.gameObject)
        {
            hit.hitZone = DamageInfo.HitZone.Head;
            damage *= hit.criticalMod;
        }
        return damage;
    }

    protected virtual bool CanBeStunned(DamageInfo info)
    {
        return IsAlive() && (info.stunned || info.pained);
    }

    protected virtual void OnHurt()
    {
    }

    protected virtual void OnDying()
    {
    }

    protected virtual float GetDyingDuration()
    {
        return 3f;
    }

    // Gives up the fight: it counts as neutralized, as a kill does.
    public virtual void Surrender()
    {
        if (IsAlive())
            Die();
    }

    // The character is dying before anyone is told, so it counts once whatever the listeners do.
    void Die()
    {
        _timeDied = Time.time;

        Dying dying = new Dying();
        dying.duration = GetDyingDuration();
        states.Change(dying, new Dead());

        OnDying();
        onDying(this);
        SendMessageUpwards("OnCharacterDying", this, SendMessageOptions.DontRequireReceiver);
        if (Singleton.Exists())
            Singleton.events.onKill(lastDamageInfo != null ? lastDamageInfo.source : null, this, lastDamageInfo);
    }

    // Brings the fallen back with full health, in the last state it stood in before it fell.
    public void Resurrect()
    {
        health = healthTotal;
        _timeDied = -1f;
        if (_capsuleCollider)
            _capsuleCollider.enabled = true;
        if (_headCollider)
            _headCollider.enabled = true;

        CharState before = states.xhistory.OfType<Staying>().FirstOrDefault();
        states.Change(before ?? new Staying());
    }

    public static float GetDps(EnemyData data)
    {
        return data.dps;
    }
    #endregion

    #region Shooting plan
    // Characters with data hit by plan: the damage of an attack is decided beforehand and shared
    // among its shots, instead of coming from the weapons.
    public bool IsBallisticsUsed()
    {
        return data != null;
    }

    // What the character may still plan: its dps over the time it has lived, less the damage
    // already planned.
    protected float plannedDamage
    {
        get { return data != null ? Mathf.Max(0, data.dps * TimeLived() - _damagePlanned) : 0; }
    }

    // Plans an attack: of fireAmount fired, damageAmount is to land, shared among the shots the
    // weapons fire in the data's shooting time.
    protected void PlanShooting(float fireAmount, float damageAmount, Weapon[] weapons)
    {
        float shotsPerSecond = weapons.Where(w => w).Sum(w => w.rateOfFire * w.numPellets);
        float shots = Mathf.Max(1, shotsPerSecond * (data != null ? data.tShoot : 1));

        _damagePlanned += damageAmount;
        _damageLeft = damageAmount;
        _damagePerShot = damageAmount / shots;
        _firePerShot = fireAmount / shots;

        Hive hive = SceneHive();
        if (hive)
            hive.plannedDamage += damageAmount;
    }

    // The damage of one planned shot that hit a character (until the plan is spent) or a
    // destructible (its fire share, by the data's factor); a miss only counts.
    public float ProjectileDamage(Character character, Destructible destructible, bool missed)
    {
        Hive hive = SceneHive();
        if (missed)
            return 0;

        if (character != null)
        {
            float damage = Mathf.Min(_damagePerShot, _damageLeft);
            _damageLeft -= damage;
            dealtDamage += damage;
            if (hive)
                hive.dealtDamage += damage;
            return damage;
        }

        if (destructible != null)
        {
            float damage = _firePerShot * (data != null ? data.damageToCoversFactor : 1);
            dealtDamageCover += damage;
            if (hive)
                hive.dealtDamageCover += damage;
            return damage;
        }

        return 0;
    }
    #endregion

    #region Movement
    // Characters moved by the agent walk to their Moving target at their base speed; those moved
    // as a character controller go where their direction and speed say, under their gravity.
    void Move()
    {
        Jumping jumping = state as Jumping;
        if (jumping != null)
        {
            if (jumping.move)
            {
                jumping.velocity += Vector3.up * jumping.gravity * Time.deltaTime;
                transform.position += jumping.velocity * Time.deltaTime;
            }
            return;
        }

        if (!IsAlive())
            return;

        if (_movementType == MovementType.CharController)
        {
            Vector3 motion = (direction * speed + affectedByGravity) * Time.deltaTime;
            if (_characterController && _characterController.enabled)
                _characterController.Move(motion);
            else
                transform.position += motion;
            return;
        }

        Moving moving = state as Moving;
        if (moving == null)
        {
            speed = 0;
            direction = Vector3.zero;
            return;
        }

        Vector3 delta = moving.to - transform.position;
        delta.y = 0;
        float step = speedBase * Time.deltaTime;
        if (delta.magnitude <= step)
        {
            transform.position = new Vector3(moving.to.x, transform.position.y, moving.to.z);
            speed = 0;
            direction = Vector3.zero;
            return;
        }

        direction = delta.normalized;
        speed = speedBase;
        transform.position += direction * step;
        RotateTo(moving.to, _rotationSpeed * Time.deltaTime);
    }

    // Turns about the vertical axis toward the point, by at most the given degrees.
    protected void RotateTo(Vector3 target, float maxDegrees)
    {
        Vector3 to = target - transform.position;
        to.y = 0;
        if (to.sqrMagnitude < 0.0001f)
            return;
        transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(to), maxDegrees);
    }

    protected bool IsMoving()
    {
        return state is Moving && speed > 0;
    }
    #endregion

    #region Colliders and sizes
    protected virtual void UpdateColliderSizes()
    {
    }

    // The body capsule takes the first radius and a spherical head the second.
    protected void SetColliderSizes(float bodyRadius, float headRadius)
    {
        if (_capsuleCollider)
            _capsuleCollider.radius = bodyRadius;
        SphereCollider head = _headCollider as SphereCollider;
        if (head)
            head.radius = headRadius;
    }

    public float Height()
    {
        return _height;
    }

    public float Radius()
    {
        return _radius;
    }

    public Vector3 PartialHeight(float part)
    {
        return transform.position + Vector3.up * Height() * part;
    }

    public Vector3 Center()
    {
        return PartialHeight(0.5f);
    }

    public Vector3 Eyes()
    {
        return headBone ? headBone.position : PartialHeight(0.9f);
    }
    #endregion

    #region Sides
    // The player's side: the player, hostages and characters whose data says friend.
    public bool IsFriend()
    {
        return this is Player || this is Hostage || data != null && (data.HasMod("friend") || data.name != null && data.name.Contains("friend"));
    }

    public bool IsEnemy()
    {
        return !IsFriend();
    }

    protected bool IsSameGroupAs(Character other)
    {
        return other != null && IsEnemy() == other.IsEnemy();
    }

    public bool IsRobot()
    {
        return data != null && data.HasMod("robot");
    }

    public bool IsRobotHeavy()
    {
        return data != null && data.HasMod("heavy");
    }

    public bool IsBoss()
    {
        return data != null && data.HasMod("boss");
    }

    public bool HasLaserSight()
    {
        return data != null && data.sniper > 0;
    }

    public string GetName()
    {
        return data != null && !string.IsNullOrEmpty(data.uiName) ? data.uiName : name;
    }
    #endregion

    #region State queries
    public bool IsAlive()
    {
        return states != null && state is Alive;
    }

    public bool IsNotAlive()
    {
        return states != null && state is NotAlive;
    }

    public float TimeStarted()
    {
        return _timeStarted;
    }

    public float TimeLived()
    {
        return (_timeDied >= 0 ? _timeDied : Time.time) - _timeStarted;
    }
    #endregion

    #region Scan and weak spot
    public bool IsScanned()
    {
        return _scanned;
    }

    public virtual void Scan(float damageModifier, bool scanExplosivePoints)
    {
        _scanned = true;
    }

    public virtual Collider GetWeakSpot()
    {
        return null;
    }

    public virtual int GetWeakSpotHits()
    {
        return 0;
    }

    public virtual bool WeakSpotIsExplosive()
    {
        return false;
    }

    // A hit counts on the weak spot when it lands within the distance of its bounds.
    protected bool IsWeakSpotHit(Collider weakSpot, Vector3 hitPoint, float distance)
    {
        return weakSpot && (weakSpot.bounds.ClosestPoint(hitPoint) - hitPoint).magnitude <= distance;
    }
    #endregion

    // The base text, then what every gizmoText handler adds, for debug displays.
    public string GismoText()
    {
        IEnumerable<string> parts = new[] { gizmoBase != null ? gizmoBase(this) : name };
        if (gizmoText != null)
            parts = parts.Concat(gizmoText.GetInvocationList().Cast<Func<Character, string>>().Select(f => f(this)));
        return string.Join(" ", parts.Where(s => !string.IsNullOrEmpty(s)).ToArray());
    }

    protected static Hive SceneHive()
    {
        return Scene.Exists() ? Scene.Hive : null;
    }
}
