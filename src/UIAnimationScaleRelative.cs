using UnityEngine;

/// <summary>
/// Scales its object by factors of the local scale it had when first set up, e.g. from 0.001 wide
/// to its full width.
/// </summary>
public class UIAnimationScaleRelative : UIAnimation
{
	public Vector2 from = Vector2.one;
	public Vector2 to = Vector2.one;

	Vector3 _original;
	bool _hasOriginal;

	public UIAnimationScaleRelative Setup(float from, float to, float delay, float duration, Interpolators.EasingType easing = Interpolators.EasingType.Linear)
	{
		return Setup(new Vector2(from, from), new Vector2(to, to), delay, duration, easing);
	}

	public UIAnimationScaleRelative Setup(Vector2 from, Vector2 to, float delay, float duration, Interpolators.EasingType easing = Interpolators.EasingType.Linear)
	{
		if (!_hasOriginal)
		{
			_original = transform.localScale;
			_hasOriginal = true;
		}
		this.from = from;
		this.to = to;
		SetTiming(delay, duration, easing);
		return this;
	}

	protected override void Sample(float t)
	{
		Vector2 f = from + (to - from) * t;
		transform.localScale = new Vector3(_original.x * f.x, _original.y * f.y, _original.z);
	}
}
