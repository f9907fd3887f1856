using UnityEngine;

/// <summary>
/// The distortion a widget (mostly a label) appears with: strong at the start, gone at the end.
/// It drives the distortion of the widget's material.
/// </summary>
public class UIAnimationShaderDistortionTextureLabel : UIAnimation
{
	public float strength;

	public float distortion { get; private set; }

	public UIAnimationShaderDistortionTextureLabel SetupPresetForText()
	{
		strength = 0.05f;
		return this;
	}

	public UIAnimationShaderDistortionTextureLabel Setup(float delay, float duration, Interpolators.EasingType easing = Interpolators.EasingType.Linear)
	{
		SetTiming(delay, duration, easing);
		return this;
	}

	protected override void Sample(float t)
	{
		distortion = strength * (1f - t);
		UIWidget widget = GetComponent<UIWidget>();
		if (widget != null && widget.material != null) widget.material.SetFloat("_Distortion", distortion);
	}
}
