using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fades the widgets of its object (and of its children, with animateChildren) from one alpha to
/// another. With multiplyOriginal the alpha each widget had when first played is kept as its
/// full value.
/// </summary>
public class UIAnimationAlpha : UIAnimation
{
	public float from;
	public float to = 1f;
	public bool animateChildren = true;
	public bool includeInactive;
	public bool multiplyOriginal = true;

	readonly List<UIWidget> _extraWidgets = new List<UIWidget>();
	readonly Dictionary<UIWidget, float> _original = new Dictionary<UIWidget, float>();

	public UIAnimationAlpha Setup(float from, float to, float delay, float duration, Interpolators.EasingType easing = Interpolators.EasingType.Linear)
	{
		this.from = from;
		this.to = to;
		SetTiming(delay, duration, easing);
		return this;
	}

	public void AddWidget(UIWidget widget)
	{
		_extraWidgets.Add(widget);
	}

	protected override void OnPlay()
	{
		UIWidget[] own = animateChildren ? GetComponentsInChildren<UIWidget>(includeInactive) : GetComponents<UIWidget>();
		foreach (UIWidget w in own) Remember(w);
		foreach (UIWidget w in _extraWidgets) Remember(w);
	}

	void Remember(UIWidget w)
	{
		if (w != null && !_original.ContainsKey(w)) _original[w] = w.alpha;
	}

	protected override void Sample(float t)
	{
		float alpha = from + (to - from) * t;
		foreach (KeyValuePair<UIWidget, float> pair in _original)
			if (pair.Key != null) pair.Key.alpha = (multiplyOriginal ? pair.Value : 1f) * alpha;
	}
}
