using UnityEngine;

/// <summary>
/// The big offer button: a coloured background with four text lines, e.g. "BUY", the sale price,
/// the offer and the old price.
/// </summary>
public class UIBigButton : UIBaseButton
{
	public enum Style
	{
		Normal,
		Positive
	}

	UISprite _background;
	UILabel _label1;
	UILabel _label2;
	UILabel _label3;
	UILabel _label4;

	public UILabel label3
	{
		get { return _label3; }
	}

	protected override void Awake()
	{
		base.Awake();
		GetComponent(ref _background, "Background");
		GetComponent(ref _label1, "Label1");
		GetComponent(ref _label2, "Label2");
		GetComponent(ref _label3, "Label3");
		GetComponent(ref _label4, "Label4");
	}

	public void SetText(string text1, string text2, string text3, string text4)
	{
		_label1.text = text1;
		_label2.text = text2;
		_label3.text = text3;
		_label4.text = text4;
	}

	public void SetStyle(Style style)
	{
		UIColors colors = Singleton.nui.colors;
		_background.color = style == Style.Positive ? colors.mainButtonPositive : colors.mainButtonNormal;
	}

	public void PlayAppearAnimation()
	{
		UIAnimationScaleRelative anim = GetComponent<UIAnimationScaleRelative>();
		if (anim == null) anim = gameObject.AddComponent<UIAnimationScaleRelative>();
		anim.Setup(0.01f, 1f, 0f, 0.3f, Interpolators.EasingType.ExponentialOut).Play();
	}
}
