using UnityEngine;

/// <summary>
/// The glow that flares up over a reward label: a sprite at the label's place moved by shift,
/// sized to the text times scale, that grows while it fades in and out.
/// </summary>
public class UIAnimationRewardFx : UIAnimation
{
	public Vector3 shift;
	public Vector2 scale = Vector2.one;

	UISprite _glow;

	public UIAnimationRewardFx()
	{
		duration = 0.8f;
	}

	protected override void OnPlay()
	{
		if (_glow == null) _glow = NUIElement.FindComponent<UISprite>(transform, "RewardFx");
		_glow.cachedTransform.localPosition = shift;
		_glow.alpha = 0f;
	}

	protected override void Sample(float t)
	{
		UILabel label = GetComponent<UILabel>();
		Vector2 size = label != null ? UIUtil.GetTextSize(label) : Vector2.one * 100f;
		float grow = 0.5f + 0.5f * t;
		UIUtil.SetSize(_glow, size.x * scale.x * grow, size.y * scale.y * grow);
		_glow.alpha = Mathf.Sin(Mathf.PI * Mathf.Clamp01(t));
	}
}
