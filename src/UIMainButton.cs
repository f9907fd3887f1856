using UnityEngine;

/// <summary>
/// The main button: a coloured background (its style) with a main text line and an optional second
/// one, e.g. "BUY" and a price.
/// </summary>
public class UIMainButton : UIBaseButton
{
	public enum Style
	{
		Normal,
		Positive,
		Negative,
		Misc,
		Disabled
	}

	const float TextPadding = 80f;

	UISprite _background;
	UILabel _label1;
	UILabel _label2;
	float _width;
	float _height;

	public UILabel label1
	{
		get { return _label1; }
	}

	public UILabel label2
	{
		get { return _label2; }
	}

	public float width
	{
		get { return _width; }
	}

	public float height
	{
		get { return _height; }
	}

	protected override void Awake()
	{
		base.Awake();
		GetComponent(ref _background, "Background");
		GetComponent(ref _label1, "Label1");
		GetComponent(ref _label2, "Label2");
		_width = _background.GetWidth();
		_height = _background.GetHeight();
	}

	public void SetText(string text)
	{
		SetText(text, string.Empty);
	}

	/// <summary>
	/// An empty second text hides the second line.
	/// </summary>
	public void SetText(string text1, string text2)
	{
		_label1.text = text1;
		_label2.text = text2 ?? string.Empty;
		_label2.gameObject.SetActive(!string.IsNullOrEmpty(text2));
	}

	/// <summary>
	/// Only the look changes: a Disabled style still runs onClick.
	/// </summary>
	public void SetStyle(Style style)
	{
		UIColors colors = Singleton.nui.colors;
		switch (style)
		{
			case Style.Positive: _background.color = colors.mainButtonPositive; break;
			case Style.Negative: _background.color = colors.mainButtonNegative; break;
			case Style.Misc: _background.color = colors.mainButtonMisc; break;
			case Style.Disabled: _background.color = colors.mainButtonDisabled; break;
			default: _background.color = colors.mainButtonNormal; break;
		}
	}

	public void SetWidth(float width)
	{
		SetSize(width, _height);
	}

	public void SetSize(float width, float height)
	{
		_width = width;
		_height = height;
		_background.SetSize(width, height);
	}

	/// <summary>
	/// Widens the button to hold its longer text line.
	/// </summary>
	public void FitSizeToText()
	{
		float textWidth = Mathf.Max(UIUtil.GetTextSize(_label1).x, _label2.gameObject.activeSelf ? UIUtil.GetTextSize(_label2).x : 0f);
		if (textWidth + TextPadding > _width) SetWidth(textWidth + TextPadding);
	}

	/// <summary>
	/// Gives both buttons' main texts the smaller of their two font sizes.
	/// </summary>
	public void SinchronizeTextSizes(UIMainButton other)
	{
		Vector3 scale = _label1.cachedTransform.localScale.x <= other._label1.cachedTransform.localScale.x
			? _label1.cachedTransform.localScale
			: other._label1.cachedTransform.localScale;
		_label1.cachedTransform.localScale = scale;
		other._label1.cachedTransform.localScale = scale;
	}

	public void PlayAppearAnimation(float delay = 0f)
	{
		UIAnimationScaleRelative anim = GetComponent<UIAnimationScaleRelative>();
		if (anim == null) anim = gameObject.AddComponent<UIAnimationScaleRelative>();
		anim.Setup(0.01f, 1f, delay, 0.3f, Interpolators.EasingType.ExponentialOut).Play();
	}
}
