using UnityEngine;

/// <summary>
/// The strip along the bottom edge of the home screens, behind their main buttons. It is placed at
/// the bottom edge by its screen and stretched across the screen's width.
/// </summary>
public class HomeBottomMenu : NUIElement
{
	const float HiddenOffset = -300f;

	UISprite _back;

	void Awake()
	{
		GetComponent(ref _back, "Back");
	}

	protected override void OnActivate()
	{
		UIUtil.SetWidth(_back, UIUtil.ScreenWidth());
	}

	// Slides the strip up from below the screen edge, or, with fade, fades it in where it stands.
	public void PlayAppear(bool fade, float duration = 1.2f)
	{
		if (fade)
		{
			gameObject.AddComponent<UIAnimationAlpha>().Setup(0f, 1f, 0f, duration, Interpolators.EasingType.Linear).Play();
		}
		else
		{
			gameObject.AddComponent<UIAnimationMoveHere>().Setup(0f, HiddenOffset, 0f, duration, Interpolators.EasingType.QuinticOut).Play();
		}
	}
}
