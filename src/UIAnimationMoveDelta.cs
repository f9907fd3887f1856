using UnityEngine;

/// <summary>
/// Moves its object by an offset from where it is when played.
/// </summary>
public class UIAnimationMoveDelta : UIAnimation
{
	public Vector2 delta;

	Vector3 _start;

	public UIAnimationMoveDelta Setup(float x, float y, float delay, float duration, Interpolators.EasingType easing)
	{
		delta = new Vector2(x, y);
		SetTiming(delay, duration, easing);
		return this;
	}

	protected override void OnPlay()
	{
		if (!isPlaying) _start = transform.localPosition;
	}

	protected override void Sample(float t)
	{
		transform.localPosition = _start + (Vector3)(delta * t);
	}
}
