using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's clocks and the engine's time scale. Pauses of any kind stop game time (time scale 0);
/// bullet time slows it for a while, easing in and out over real seconds. Real time keeps running
/// through both; "unpaused" real time holds while the game is paused.
/// </summary>
public class TimeControl : MonoBehaviour
{
	public enum PauseTypes { Dialog, Misc }

	static readonly HashSet<PauseTypes> _pauses = new HashSet<PauseTypes>();
	static float _pausedSince, _pausedTotal;
	static float _physicsFixedTimestep = Time.fixedDeltaTime;
	static TimeControl _current;

	public event Action onUpdate;

	float _bulletStart = float.NaN, _bulletEnd, _bulletScale = 1f, _fadeIn, _fadeOut;
	bool _bulletScalesPhysics;

	public static float realTime { get { return Time.realtimeSinceStartup; } }
	public static float realTimeDelta { get { return Time.unscaledDeltaTime; } }
	public static float gameTime { get { return Time.time; } }

	public static float unpausedRealTime
	{
		get { return realTime - _pausedTotal - (IsPaused() ? realTime - _pausedSince : 0f); }
	}

	public static float PhysicsFixedTimestep
	{
		get { return _physicsFixedTimestep; }
		set { _physicsFixedTimestep = value; Apply(); }
	}

	public static bool IsPaused() { return _pauses.Count > 0; }

	public static bool IsPaused(PauseTypes type) { return _pauses.Contains(type); }

	// Each kind of pause is set and cleared on its own; the game runs when none is set.
	public static void Pause(bool pause, PauseTypes type)
	{
		bool was = IsPaused();
		if (pause) _pauses.Add(type); else _pauses.Remove(type);
		if (!was && IsPaused()) _pausedSince = realTime;
		if (was && !IsPaused()) _pausedTotal += realTime - _pausedSince;
		Apply();
	}

	// Slows game time to timeScale for duration seconds (float.MaxValue: until StopBulletTime),
	// easing in over fadeIn and back out over fadeOut. The physics step shrinks with it if asked.
	public void RunBulletTime(float duration, float timeScale, float fadeIn, float fadeOut, bool scalePhysics)
	{
		_bulletStart = unpausedRealTime;
		_bulletEnd = duration >= float.MaxValue ? float.MaxValue : _bulletStart + fadeIn + duration;
		_bulletScale = timeScale;
		_fadeIn = fadeIn;
		_fadeOut = fadeOut;
		_bulletScalesPhysics = scalePhysics;
		Apply();
	}

	// Eases back to normal speed from now.
	public void StopBulletTime()
	{
		if (float.IsNaN(_bulletStart)) return;
		_bulletEnd = Mathf.Min(_bulletEnd, unpausedRealTime);
		Apply();
	}

	float BulletFactor()
	{
		if (float.IsNaN(_bulletStart)) return 1f;
		float now = unpausedRealTime;
		float weight;
		if (now >= _bulletEnd) weight = _fadeOut > 0f ? 1f - (now - _bulletEnd) / _fadeOut : 0f;
		else weight = _fadeIn > 0f ? (now - _bulletStart) / _fadeIn : 1f;
		weight = Mathf.Clamp01(weight);
		if (now >= _bulletEnd && weight <= 0f) _bulletStart = float.NaN;
		return Mathf.Lerp(1f, _bulletScale, weight);
	}

	static void Apply()
	{
		float factor = _current != null ? _current.BulletFactor() : 1f;
		Time.timeScale = IsPaused() ? 0f : factor;
		Time.fixedDeltaTime = _physicsFixedTimestep * (_current != null && _current._bulletScalesPhysics ? factor : 1f);
	}

	void Awake()
	{
		// A new game starts unpaused.
		_current = this;
		if (IsPaused()) _pausedTotal += realTime - _pausedSince;
		_pauses.Clear();
		Apply();
	}

	void Update()
	{
		Apply();
		if (onUpdate != null) onUpdate();
	}

	void OnDestroy()
	{
		if (_current != this) return;
		_current = null;
		Apply();
	}
}
