using UnityEngine;

/// <summary>
/// Scales its object between two local scales (x and y; z stays).
/// </summary>
public class UIAnimationScaleAbsolute : UIAnimation
{
	public Vector2 from = Vector2.one;
	public Vector2 to = Vector2.one;

	public UIAnimationScaleAbsolute Setup(Vector2 from, Vector2 to, float delay, float duration, Interpolators.EasingType easing)
	{
		this.from = from;
		this.to = to;
		SetTiming(delay, duration, easing);
		return this;
	}

	protected override void Sample(float t)
	{
		Vector2 s = from + (to - from) * t;
		transform.localScale = new Vector3(s.x, s.y, transform.localScale.z);
	}
}
