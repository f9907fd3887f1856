/*
 * General message popup with a title, body text and a grid of buttons added at run time. Awake
 * creates the button grid once. Each activation attaches a new title and label, lays them and the
 * grid out against the background, and plays a notification sound. Init writes into the title and
 * label created on activation, so it has to run after activation; it also clears buttons left from
 * earlier use. The AddButton overloads then add buttons that close the popup by default.
 */
using Zenmetor.SoundManager;
using Zenmetor.Localization;
using System;
using UnityEngine;

public class InfoPopup : BasePopup
{
	private UIPopupTitle _title;

	private UILabel _textLabel;

	protected UIGridLayout _buttons;

	public static InfoPopup Open()
	{
		return Open<InfoPopup>(null);
	}

	private void Awake()
	{
		// The grid is made in Awake, not in OnActivate, so it persists across activations and
		// relies on Init to clear it.
		_buttons = new GameObject("Buttons").AddComponent<UIGridLayout>();
		Util.SetParentAndReset(_buttons.transform, base.transform);
		_buttons.Width = 1000f;
		SetZOrder(_buttons, -1);
	}

	protected override void OnActivate()
	{
		base.OnActivate();
		_title = AttachElement<UIPopupTitle>("PopupTitle", base.transform);
		SetZOrder(_title, -1);
		LayoutAbsolute(_title, UIAnchorCustom.Side.Top, 0f, -60f, _background);
		_textLabel = AttachLabel(34, 900);
		SetZOrder(_textLabel, -1);
		LayoutAbsolute(_textLabel, UIAnchorCustom.Side.Center, 0f, 45f, _background);
		LayoutAbsolute(_buttons, UIAnchorCustom.Side.Bottom, 0f, 123f, _background);
		ISoundEffect effect = SoundManager.Instance.GetEffect("notification");
		if (effect != null)
		{
			effect.Play();
			effect.Dispose();
		}
	}

	public void Init(string title, string text)
	{
		SetText(text);
		SetTitle(title.ToUpper());
		_buttons.Clear();
	}

	public void SetText(string text)
	{
		_textLabel.text = text;
		// The height follows the text: text 120 high gives a popup height of 620, adding a fixed
		// 500.
		height = UIUtil.GetTextSize(_textLabel).y + 500f;
	}

	public override void SetSize(float width, float height)
	{
		base.SetSize(width, height);
		// The grid is 100 narrower than the popup, e.g. an 1100-wide popup gives a 1000-wide grid,
		// matching the Awake default.
		_buttons.Width = width - 100f;
		_buttons.UpdateLayout();
	}

	public void SetHeight(float height)
	{
		base.height = height;
		_buttons.Height = height;
		_buttons.UpdateLayout();
	}

	public void SetTitle(string text)
	{
		_title.label.text = text;
		if (_title != null)
		{
			// An empty title is hidden by zero alpha, while its object stays active.
			_title.SetAlpha((text != string.Empty) ? 1f : 0f);
		}
	}

	public UIMainButton AddButton(string text)
	{
		return AddButton(text, UIMainButton.Style.Normal);
	}

	public UIMainButton AddButton(string text, UIMainButton.Style style)
	{
		return AddButton(text, style, null);
	}

	public UIMainButton AddButton(string text, UIMainButton.Style style, Action action)
	{
		return AddButton(text, style, action, true, 0, false);
	}

	public UIMainButton AddButton(string text, UIMainButton.Style style, Action action, bool close, int Col = 0, bool AddToCol = false)
	{
		UIMainButton uIMainButton = AttachPrefab<UIMainButton>("MainButton", base.transform);
		uIMainButton.SetText(text);
		// Any handler the prefab already carries is cleared before the new handler chain is built.
		uIMainButton.onClick = null;
		uIMainButton.SetStyle(style);
		uIMainButton.FitSizeToText();
		if (close)
		{
			// Close is combined first, so the popup closes before the caller's action runs.
			uIMainButton.onClick = (Action)Delegate.Combine(uIMainButton.onClick, new Action(Close));
		}
		if (action != null)
		{
			uIMainButton.onClick = (Action)Delegate.Combine(uIMainButton.onClick, action);
		}
		// The appear animation is delayed 0.2 seconds per existing grid column, e.g. 0.4 with two
		// columns.
		uIMainButton.PlayAppearAnimation((float)_buttons.colCount * 0.2f);
		uIMainButton.pressSound = "generic_button_tap";
		// With AddToCol the button goes into column Col; otherwise Col is used as the row index.
		if (AddToCol)
		{
			_buttons.AddItemInCol(uIMainButton.gameObject, Col);
		}
		else
		{
			_buttons.AddItemInRow(uIMainButton.gameObject, Col);
		}
		return uIMainButton;
	}

	public void SetTitleActive(bool value)
	{
		_title.gameObject.SetActive(value);
	}

	public void SetLabelActive(bool value)
	{
		_textLabel.gameObject.SetActive(value);
	}

	public void CenterButtons()
	{
		LayoutAbsolute(_buttons, UIAnchorCustom.Side.Center, 0f, 0f, _background);
	}

	public void BottomButtons()
	{
		LayoutAbsolute(_buttons, UIAnchorCustom.Side.Bottom, 0f, 123f, _background);
	}
}
