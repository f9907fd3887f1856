using System;
using UnityEngine;

/// <summary>
/// Counts a number on its label from one value to another, written by the given format; with
/// round the shown values are whole.
/// </summary>
public class UIAnimationCountText : UIAnimation
{
	public float from;
	public float to;
	public bool round;

	Func<float, string> _format;

	public UIAnimationCountText Setup(float from, float to, float delay, float duration, Interpolators.EasingType easing, Func<float, string> format)
	{
		this.from = from;
		this.to = to;
		_format = format;
		SetTiming(delay, duration, easing);
		return this;
	}

	protected override void Sample(float t)
	{
		UILabel label = GetComponent<UILabel>();
		if (label == null) return;
		float value = from + (to - from) * t;
		if (round) value = Mathf.Round(value);
		label.text = _format != null ? _format(value) : value.ToString();
	}
}
