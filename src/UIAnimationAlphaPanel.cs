using UnityEngine;

/// <summary>
/// Fades the whole panel of its object, children included.
/// </summary>
public class UIAnimationAlphaPanel : UIAnimation
{
	public float from;
	public float to = 1f;

	public UIAnimationAlphaPanel Setup(float from, float to, float delay, float duration, Interpolators.EasingType easing)
	{
		this.from = from;
		this.to = to;
		SetTiming(delay, duration, easing);
		return this;
	}

	protected override void Sample(float t)
	{
		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null) panel.alpha = from + (to - from) * t;
	}
}
