using UnityEngine;

/// <summary>
/// One of the missions screen's difficulty buttons (the challenge missions' Easy, Normal and Hard):
/// it carries its difficulty's name and shows whether it is the one chosen. A difficulty not yet
/// reached is disabled.
/// </summary>
public class MissionDifficultyButton : UIBaseButton
{
	UISprite _background;
	UILabel _label;
	bool _selected;

	protected override void Awake()
	{
		base.Awake();
		GetComponent(ref _background, "Background");
		GetComponent(ref _label, "Label");
	}

	public void Init(Mission.Difficulty difficulty, string text)
	{
		_label.text = text;
		UpdateLook();
	}

	public bool selected
	{
		get { return _selected; }
		set { _selected = value; UpdateLook(); }
	}

	protected override void OnDisabled(bool disabled)
	{
		base.OnDisabled(disabled);
		UpdateLook();
	}

	void UpdateLook()
	{
		UIColors colors = Singleton.nui.colors;
		_background.color = isDisabled ? colors.mainButtonDisabled : (_selected ? colors.mainButtonPositive : colors.mainButtonNormal);
		_label.alpha = isDisabled ? 0.3f : 1f;
	}
}
