using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Point shooting (the focus mode): time slows down, and each tap on the screen during the mode's
/// duration, up to the ability's taps, marks a shooting point on the enemy under it. The player puts
/// a round into each marked point in turn: a point is aimed at for an equal share of the duration,
/// in real time, and then hit for the weapon's damage times the modifier (the boss modifier on a
/// boss). The mode ends when the last point is hit and no more taps can come. The player's own
/// bullets do no damage meanwhile (Firearm), so the kills are the mode's.
/// </summary>
public class HudPointShooting : HudComponent
{
	public class ShootingPoint
	{
		public Character target { get; private set; }
		public Vector3 localPos { get; private set; }

		public ShootingPoint(Character target, Vector3 localPos)
		{
			this.target = target;
			this.localPos = localPos;
		}

		public Vector3 GetWorldPos()
		{
			return target.transform.TransformPoint(localPos);
		}
	}

	public event Action onDeactivate;

	readonly List<ShootingPoint> _points = new List<ShootingPoint>();
	readonly CountdownTimer _pointTimer = new CountdownTimer();
	readonly CountdownTimer _tapTimer = new CountdownTimer();
	int _current;
	int _taps;
	float _timePerPoint;
	float _damageModifier;
	float _damageModifierBoss;
	bool _isShooting;

	public bool isShooting
	{
		get { return _isShooting; }
	}

	public ShootingPoint GetCurrentShootingPoint()
	{
		return _isShooting && _current < _points.Count ? _points[_current] : null;
	}

	public void Activate(float duration, int taps, float damageModifier, float damageModifierBoss)
	{
		if (_isShooting || _player == null || taps <= 0)
			return;

		_points.Clear();
		_current = 0;
		_taps = taps;
		_timePerPoint = duration / taps;
		_damageModifier = damageModifier;
		_damageModifierBoss = damageModifierBoss;
		_isShooting = true;

		foreach (Weapon weapon in _player.inventory.weapons)
			Util.GetOrAddComponent<PointShootingModifier>(weapon.gameObject);
		Singleton.timeControl.RunBulletTime(float.MaxValue, 1f / _player.pointShootingTimeSpeedFactor, 0.1f, 0.1f, false);
		_tapTimer.Run(duration);
	}

	// A tap on the screen, as the UI library delivers it: the living enemy under it gets a point
	// where the tap meets it.
	void OnClick()
	{
		if (!_isShooting || !_tapTimer.IsRunning() || _points.Count >= _taps)
			return;

		RaycastHit hit;
		if (!Physics.Raycast(Scene.Camera.camera.ScreenPointToRay(UICamera.currentTouch.pos), out hit))
			return;
		Character target = Util.FindComponentUpwards<Character>(hit.collider.gameObject);
		if (!target || !target.IsEnemy() || !target.IsAlive())
			return;

		if (_current == _points.Count)
			_pointTimer.Run(_timePerPoint);
		_points.Add(new ShootingPoint(target, target.transform.InverseTransformPoint(hit.point)));
	}

	public void Deactivate()
	{
		if (!_isShooting)
			return;

		_isShooting = false;
		_points.Clear();
		Singleton.timeControl.StopBulletTime();
		if (_player != null)
			foreach (Weapon weapon in _player.inventory.weapons)
			{
				PointShootingModifier modifier = weapon.GetComponent<PointShootingModifier>();
				if (modifier != null)
					modifier.Release();
			}
		if (onDeactivate != null)
			onDeactivate();
	}

	void Update()
	{
		if (!_isShooting || _pointTimer.IsRunning())
			return;

		// A point whose target has fallen meanwhile is passed over.
		if (_current < _points.Count)
		{
			ShootingPoint point = _points[_current];
			if (point.target && point.target.IsAlive())
				Hit(point);
			_current++;
			if (_current < _points.Count)
				_pointTimer.Run(_timePerPoint);
		}

		bool tapsOver = _points.Count >= _taps || !_tapTimer.IsRunning();
		if (_player == null || !_player.IsAlive() || (_current == _points.Count && tapsOver))
			Deactivate();
	}

	void Hit(ShootingPoint point)
	{
		Weapon weapon = _player.inventory.weapon;
		if (!weapon)
			return;

		Character target = point.target;
		bool boss = target.data != null && target.data.HasMod("boss");
		float damage = (target.IsRobot() ? weapon.damageToRobots : weapon.damageToHumans) * (boss ? _damageModifierBoss : _damageModifier);
		Vector3 position = point.GetWorldPos();
		Vector3 direction = (position - _player.transform.position).normalized;
		target.OnDamage(new HitInfo(damage, DamageInfo.Type.Bullet, weapon.ammunition, _player, direction, 0f, 0f, 0f,
			weapon.criticalMultiplier, position, target.gameObject, 0f, 0.09f));
	}

	protected override void OnPlayerUnregistered()
	{
		Deactivate();
	}
}
