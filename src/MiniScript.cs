using System;
using UnityEngine;

/// <summary>
/// A one-off timed script put on an object: Charge(time, ...) calls onStart at once, onUpdate
/// every frame, and onFinish when the time has run out, after which the script removes itself.
/// If the object goes away before that, onInterrupt is called instead. Runs on game time.
/// </summary>
public class MiniScript : MonoBehaviour
{
	float _left;
	bool _charged;
	Action<MiniScript> _onUpdate, _onInterrupt, _onFinish;

	protected virtual float DeltaTime() { return Time.deltaTime; }

	public void Charge(float time, Action<MiniScript> onStart, Action<MiniScript> onUpdate, Action<MiniScript> onInterrupt, Action<MiniScript> onFinish)
	{
		_left = time;
		_onUpdate = onUpdate;
		_onInterrupt = onInterrupt;
		_onFinish = onFinish;
		_charged = true;
		if (onStart != null) onStart(this);
	}

	void Update()
	{
		if (!_charged) return;
		_left -= DeltaTime();
		if (_onUpdate != null) _onUpdate(this);
		if (_left > 0f) return;
		_charged = false;
		if (_onFinish != null) _onFinish(this);
		Destroy(this);
	}

	void OnDestroy()
	{
		if (_charged && _onInterrupt != null) _onInterrupt(this);
		_charged = false;
	}
}
