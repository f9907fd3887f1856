using System;
using UnityEngine;

/// <summary>
/// Base of the interface animations: after delayBeforeStart it runs for duration seconds of real
/// time (so it also runs while the game is paused), eases its progress and applies it to its
/// object. A looped animation starts over; a ping-pong one goes there and back. When it ends
/// onFinish runs and, with destroyOnFinish, the component removes itself. The id lets prefabs name
/// their animations (see UIAnimationUtil).
/// </summary>
public abstract class UIAnimation : MonoBehaviour
{
	public string id;
	public float delayBeforeStart;
	public float duration = 1f;
	public Interpolators.EasingType easing = Interpolators.EasingType.Linear;
	public bool looped;
	public bool pingPong;
	public bool destroyOnFinish = true;
	public Action onFinish;

	bool _playing;
	float _time;

	public bool isPlaying
	{
		get { return _playing; }
	}

	public UIAnimation Play()
	{
		OnPlay();
		_time = -delayBeforeStart;
		_playing = true;
		return this;
	}

	public UIAnimation Play(float delay)
	{
		delayBeforeStart = delay;
		return Play();
	}

	public void Stop()
	{
		if (!_playing) return;
		_playing = false;
		OnStop();
	}

	protected void SetTiming(float delay, float duration, Interpolators.EasingType easing)
	{
		delayBeforeStart = delay;
		this.duration = duration;
		this.easing = easing;
	}

	/// <summary>
	/// Takes the starting state when the animation is played.
	/// </summary>
	protected virtual void OnPlay()
	{
	}

	protected virtual void OnStop()
	{
	}

	/// <summary>
	/// Applies the eased progress: 0 is the start, 1 the end.
	/// </summary>
	protected abstract void Sample(float t);

	void Update()
	{
		if (!_playing) return;
		_time += Time.unscaledDeltaTime;
		if (_time < 0f) return;
		float length = pingPong ? 2f * duration : duration;
		if (looped && length > 0f) _time %= length;
		bool finished = !looped && _time >= length;
		float p = length > 0f ? Mathf.Clamp01(_time / length) : 1f;
		if (pingPong) p = p < 0.5f ? 2f * p : 2f - 2f * p;
		Sample(Interpolators.Ease(easing, p));
		if (finished)
		{
			_playing = false;
			if (onFinish != null) onFinish();
			if (destroyOnFinish) Destroy(this);
		}
	}
}
