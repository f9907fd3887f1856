using UnityEngine;

/// <summary>
/// Moves its object between two local positions (x and y; z stays).
/// </summary>
public class UIAnimationMoveAbsolute : UIAnimation
{
	public Vector2 from;
	public Vector2 to;

	public UIAnimationMoveAbsolute Setup(Vector2 from, Vector2 to, float delay, float duration, Interpolators.EasingType easing)
	{
		this.from = from;
		this.to = to;
		SetTiming(delay, duration, easing);
		return this;
	}

	protected override void Sample(float t)
	{
		Vector2 p = from + (to - from) * t;
		transform.localPosition = new Vector3(p.x, p.y, transform.localPosition.z);
	}
}
