using UnityEngine;

/// <summary>
/// A popup's title: its label, with the font size and transparency set from the popup.
/// </summary>
public class UIPopupTitle : NUIElement
{
	UILabel _label;

	public UILabel label
	{
		get { return _label; }
	}

	void Awake()
	{
		GetComponent(ref _label, "Label");
	}

	public void SetText(string text)
	{
		_label.text = text;
	}

	public void SetText(string text, int fontSize)
	{
		_label.text = text;
		UIUtil.SetFontSize(_label, fontSize);
	}

	public void SetAlpha(float alpha)
	{
		foreach (UIWidget widget in GetComponentsInChildren<UIWidget>(true)) widget.alpha = alpha;
	}
}
