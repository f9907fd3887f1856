/// <summary>
/// Ready-made settings for the common animations.
/// </summary>
public static class AnimationPresets
{
	/// <summary>
	/// The text distortion used when a label appears; strength scales it.
	/// </summary>
	public static UIAnimationShaderDistortionTextureLabel SetupPresetForText(UIAnimationShaderDistortionTextureLabel anim, float strength = 1f)
	{
		anim.SetupPresetForText();
		anim.strength *= strength;
		return anim;
	}
}
