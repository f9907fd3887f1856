using UnityEngine;

/// <summary>
/// A progress bar that fills in whole steps, e.g. energy shown as ten cells: the bar covers the
/// filled cells of its back.
/// </summary>
public class DiscreteProgressBar : NUIElement
{
	public int steps = 10;

	UISprite _bar;
	UISprite _back;
	float _value;

	public float progressValue
	{
		get { return _value; }
		set
		{
			_value = Mathf.Clamp01(value);
			UpdateBar();
		}
	}

	void Awake()
	{
		GetComponent(ref _bar, "Bar");
		GetComponent(ref _back, "Back");
	}

	public void SetWidth(float width)
	{
		_back.SetWidth(width);
		UpdateBar();
	}

	void UpdateBar()
	{
		_bar.SetWidth(_back.GetWidth() * Mathf.Floor(_value * steps) / steps);
	}
}
