using System;
using UnityEngine;

/// <summary>
/// A plain button with a background and one text; onPress tells when it is pressed and let go.
/// </summary>
public class UISimpleButton : UIBaseButton
{
	public Action<bool> onPress;

	UISprite _background;
	UILabel _textLabel;

	public UISprite background
	{
		get { return _background; }
	}

	public UILabel textLabel
	{
		get { return _textLabel; }
	}

	protected override void Awake()
	{
		base.Awake();
		GetComponent(ref _background, "Background");
		GetComponent(ref _textLabel, "Label");
	}

	public void SetText(string text)
	{
		_textLabel.text = text;
	}

	protected override void OnPress(bool pressed)
	{
		base.OnPress(pressed);
		if (onPress != null && !isDisabled) onPress(pressed);
	}
}
