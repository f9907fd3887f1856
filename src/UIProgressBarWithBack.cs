using UnityEngine;

/// <summary>
/// A progress bar over its back: the bar is as wide as the back times the value from 0 to 1.
/// </summary>
public class UIProgressBarWithBack : MonoBehaviour
{
	UISprite _bar;
	UISprite _back;
	float _value;

	public UISprite bar
	{
		get { return _bar; }
	}

	public float barMaxWidth { get; private set; }

	public float progressValue
	{
		get { return _value; }
		set
		{
			_value = Mathf.Clamp01(value);
			UpdateState();
		}
	}

	protected virtual void Awake()
	{
		_bar = NUIElement.FindComponent<UISprite>(transform, "Bar");
		_back = NUIElement.FindComponent<UISprite>(transform, "Back");
		barMaxWidth = _back.GetWidth();
		UpdateState();
	}

	public void SetWidth(float width)
	{
		_back.SetWidth(width);
		barMaxWidth = width;
		UpdateState();
	}

	public virtual float GetBarWidth()
	{
		return barMaxWidth * _value;
	}

	protected virtual void UpdateState()
	{
		_bar.SetWidth(GetBarWidth());
	}
}
