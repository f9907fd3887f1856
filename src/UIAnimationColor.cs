using UnityEngine;

/// <summary>
/// Blends the colour of the widget on its object.
/// </summary>
public class UIAnimationColor : UIAnimation
{
	public Color from = Color.white;
	public Color to = Color.white;

	public UIAnimationColor Setup(Color from, Color to, float delay, float duration, Interpolators.EasingType easing)
	{
		this.from = from;
		this.to = to;
		SetTiming(delay, duration, easing);
		return this;
	}

	protected override void Sample(float t)
	{
		UIWidget widget = GetComponent<UIWidget>();
		if (widget != null) widget.color = Color.Lerp(from, to, t);
	}
}
