using UnityEngine;

/// <summary>
/// Damage over time from an elemental hit (fire, electricity, cold) on the character or
/// destructible it is put on: each second it takes the damage per second its kind takes (robots and
/// other machines take the robot rate), until the duration has passed.
/// </summary>
public class DestructibleElementalShock : MonoBehaviourExt
{
    Vector3 _position;
    float _timeLeft;
    float _damageToHumans;
    float _damageToRobots;
    float _damageToCovers;
    WeaponData.AmmoType _ammunition;
    Character _source;
    Character _character;
    Destructible _destructible;

    void Awake()
    {
        LogTo("Weapon.Shock");
    }

    public void Init(Vector3 position, float duration, float damageToHumans, float damageToRobots, float damageToCovers,
        WeaponData.AmmoType ammunition, Character source)
    {
        _position = position;
        _timeLeft = duration;
        _damageToHumans = damageToHumans;
        _damageToRobots = damageToRobots;
        _damageToCovers = damageToCovers;
        _ammunition = ammunition;
        _source = source;

        _character = GetComponent<Character>();
        _destructible = _character ? null : Util.FindComponentUpwards<Destructible>(gameObject);
    }

    void Update()
    {
        float dt = Mathf.Min(Time.deltaTime, _timeLeft);
        _timeLeft -= Time.deltaTime;

        if (_character && _character.IsAlive())
        {
            bool machine = _character.IsRobot() || _character.IsRobotHeavy() || _character is Drone || _character is Chicken;
            _character.OnDamage(Hit((machine ? _damageToRobots : _damageToHumans) * dt));
        }
        else if (_destructible)
        {
            HitInfo hit = Hit(_damageToCovers * dt);
            if (_destructible.CanBeDamaged(hit))
                _destructible.OnDamage(hit);
        }

        if (_timeLeft <= 0)
            Destroy(this);
    }

    HitInfo Hit(float damage)
    {
        return new HitInfo(damage, DamageInfo.Type.Bullet, _ammunition, _source, Vector3.zero, 0, 0, 0, 1, _position, gameObject, 0, 0);
    }
}
