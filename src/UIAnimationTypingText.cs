using UnityEngine;

/// <summary>
/// Types its label's text out letter by letter. The text is taken when played; colour tags such as
/// [ff0000] are kept whole. Stopping shows the whole text.
/// </summary>
public class UIAnimationTypingText : UIAnimation
{
	string _text;

	public UIAnimationTypingText Setup(float delay, float duration, Interpolators.EasingType easing = Interpolators.EasingType.Linear)
	{
		SetTiming(delay, duration, easing);
		return this;
	}

	protected override void OnPlay()
	{
		UILabel label = GetComponent<UILabel>();
		if (!isPlaying && label != null) _text = label.text;
	}

	protected override void OnStop()
	{
		UILabel label = GetComponent<UILabel>();
		if (label != null && _text != null) label.text = _text;
	}

	protected override void Sample(float t)
	{
		UILabel label = GetComponent<UILabel>();
		if (label == null || _text == null) return;
		label.text = Prefix(_text, Mathf.RoundToInt(VisibleLength(_text) * Mathf.Clamp01(t)));
	}

	static int VisibleLength(string text)
	{
		int count = 0;
		for (int i = 0; i < text.Length; i++)
		{
			int end = TagEnd(text, i);
			if (end > i) i = end;
			else count++;
		}
		return count;
	}

	static string Prefix(string text, int visible)
	{
		int i = 0;
		for (; i < text.Length && visible > 0; i++)
		{
			int end = TagEnd(text, i);
			if (end > i) i = end;
			else visible--;
		}
		return text.Substring(0, i);
	}

	static int TagEnd(string text, int i)
	{
		return text[i] == '[' ? text.IndexOf(']', i) : -1;
	}
}
