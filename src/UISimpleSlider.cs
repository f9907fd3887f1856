using System;
using UnityEngine;

/// <summary>
/// A slider from 0 to 1: its bar fills its back to the value. Setting the value tells
/// onValueChanged; a disabled slider ignores drags.
/// </summary>
public class UISimpleSlider : MonoBehaviour
{
	public Action<float> onValueChanged;
	public bool isDisabled;

	UISprite _back;
	UISprite _bar;
	float _value;

	public float progressValue
	{
		get { return _value; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (v == _value) return;
			_value = v;
			UpdateBar();
			if (onValueChanged != null) onValueChanged(_value);
		}
	}

	void Awake()
	{
		_back = NUIElement.FindComponent<UISprite>(transform, "Back");
		_bar = NUIElement.FindComponent<UISprite>(transform, "Bar");
		UpdateBar();
	}

	public void SetColor(Color color)
	{
		_bar.color = color;
	}

	/// <summary>
	/// The library's drag message: a drag across the whole back moves the value from 0 to 1.
	/// </summary>
	void OnDrag(Vector2 delta)
	{
		if (isDisabled) return;
		float width = _back.GetWidth();
		if (width > 0f) progressValue = _value + delta.x * UIUtil.PixelsToLocal() / width;
	}

	void UpdateBar()
	{
		if (_bar != null) _bar.SetWidth(_back.GetWidth() * _value);
	}
}
