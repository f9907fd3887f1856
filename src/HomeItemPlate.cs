using UnityEngine;

/// <summary>
/// The base of the home screen's plates for the equipped items: a back, the item's picture and name,
/// one stat with its value and up to two buttons. The plates fill them in; this plays their appear
/// animation, which a plate may add its own parts to.
/// </summary>
public class HomeItemPlate : MonoBehaviour
{
	public UISprite back;
	public UITexture icon;
	public UILabel nameLabel;
	public UILabel statLabel;
	public UILabel statValueLabel;
	public UIMainButton button1;
	public UIMainButton button2;

	UIAnimationList _anims = new UIAnimationList(16);

	public void StopAllAnimations()
	{
		_anims.StopAndClear();
	}

	// Skipped on lower quality settings. Earlier animations are stopped first so that the components
	// do not stack; the texts type in after the back and the buttons begin to grow.
	public void PlayAppearAnimation(float delay)
	{
		if (!Singleton.quality.AdvancedUIAnimations) return;

		StopAllAnimations();

		UIAnimationAlpha alphaGeneral = gameObject.AddComponent<UIAnimationAlpha>().Setup(0.01f, 1f, delay, 0.2f, Interpolators.EasingType.Linear);
		alphaGeneral.animateChildren = false;
		alphaGeneral.multiplyOriginal = true;
		_anims.Add(alphaGeneral);

		AddAppearAnimations(_anims, alphaGeneral, delay);

		_anims.Play();
	}

	protected virtual void AddAppearAnimations(UIAnimationList anims, UIAnimationAlpha alphaGeneral, float delay)
	{
		alphaGeneral.AddWidget(back);
		alphaGeneral.AddWidget(icon);

		anims.Add(ScaleIn(back.gameObject, delay));
		anims.Add(ScaleIn(icon.gameObject, delay + 0.1f));
		AddTextAnimations(anims, alphaGeneral, nameLabel, delay + 0.3f);
		AddTextAnimations(anims, alphaGeneral, statLabel, delay + 0.5f);
		AddTextAnimations(anims, alphaGeneral, statValueLabel, delay + 0.5f);
		anims.Add(ScaleIn(button1.gameObject, delay + 0.2f));
		// A plate without a second button (the suit's) leaves it out.
		if (button2 != null)
		{
			anims.Add(ScaleIn(button2.gameObject, delay + 0.3f));
		}
	}

	static UIAnimation ScaleIn(GameObject go, float delay)
	{
		return go.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(0.001f, 0.001f), Vector2.one, delay, 0.4f, Interpolators.EasingType.Linear);
	}

	static void AddTextAnimations(UIAnimationList anims, UIAnimationAlpha alphaGeneral, UILabel label, float delay)
	{
		if (label == null) return;
		alphaGeneral.AddWidget(label);
		anims.Add(label.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay, 0.4f, Interpolators.EasingType.Linear));
		anims.Add(AnimationPresets.SetupPresetForText(label.gameObject.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>()).Setup(delay + 0.1f, 0.4f, Interpolators.EasingType.Linear));
	}
}
