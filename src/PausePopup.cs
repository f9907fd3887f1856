using System;
using System.Collections.Generic;
using UnityEngine;
using Zenmetor.Localization;

/// <summary>
/// The settings popup of the home screen, which is the pause popup in a mission. Its tabs are the
/// settings (sound and music volume, camera sensitivity, inverted camera, notifications, the language,
/// and the promo code entry while the codes are on) and the help, about and credits texts. A setting
/// takes effect and is saved at once. In a mission the game stays paused while the popup is open, and
/// the popup offers to continue or, past the tutorial, to quit the mission.
/// </summary>
public class PausePopup : BasePopup
{
	const float Width = 1400f;
	const float Height = 900f;
	const float PageWidth = 1200f;
	const float PageHeight = 560f;
	const float RowHeight = 80f;
	// Sensitivity runs from 0 to 2 around its default of 1; the slider shows half of it.
	const float MaxSensitivity = 2f;

	readonly List<UIMainButton> _tabs = new List<UIMainButton>();
	readonly List<GameObject> _pages = new List<GameObject>();
	Transform _settingsPage;
	int _rows;
	bool _pausedGame;

	protected override void OnActivate()
	{
		base.OnActivate();
		SetSize(Width, Height);
		LayoutAbsolute(_closeButton, UIAnchorCustom.Side.TopRight, -60f, -50f, _background);

		if (Loader.IsGameScene())
		{
			TimeControl.Pause(true, TimeControl.PauseTypes.Dialog);
			_pausedGame = true;
		}

		AddPage("Settings", Strings.GetString("SETTINGS"), CreateSettingsPage());
		AddPage("Help", Strings.GetString("HELP"), CreateTextPage<HelpContainer>());
		AddPage("About", Strings.GetString("ABOUT"), CreateTextPage<AboutContainer>());
		AddPage("Credits", Strings.GetString("CREDITS"), CreateTextPage<CreditsContainer>());
		SelectPage(0);

		if (Loader.IsGameScene())
		{
			bool canQuit = Singleton.playerInfo.stats.tutorialState == Tutorial.FinalStateName;
			AddBottomButton("ContinueButton", Strings.GetString("Continue"), UIMainButton.Style.Positive, canQuit ? 250f : 0f, Close);
			if (canQuit)
			{
				AddBottomButton("QuitButton", Strings.GetString("Quit"), UIMainButton.Style.Negative, -250f, () =>
				{
					Close();
					Scene.Mission.ExitMission();
				});
			}
		}
	}

	protected override void OnDeactivate()
	{
		_tabs.Clear();
		_pages.Clear();
		_rows = 0;
		if (_pausedGame)
		{
			TimeControl.Pause(false, TimeControl.PauseTypes.Dialog);
			_pausedGame = false;
		}
		base.OnDeactivate();
	}

	void AddPage(string name, string title, GameObject page)
	{
		int index = _pages.Count;
		UIMainButton tab = AttachPrefab<UIMainButton>("MainButton", transform);
		tab.name = name + "Tab";
		tab.SetText(title);
		tab.SetWidth(300f);
		tab.onClick = () => SelectPage(index);
		SetZOrder(tab, -1);
		LayoutAbsolute(tab, UIAnchorCustom.Side.Top, (index - 1.5f) * 320f, -90f, _background);

		page.name = name;
		page.transform.localPosition = new Vector3(0f, -30f, -1f);
		_tabs.Add(tab);
		_pages.Add(page);
	}

	void SelectPage(int index)
	{
		for (int i = 0; i < _pages.Count; i++)
		{
			_pages[i].SetActive(i == index);
			_tabs[i].SetStyle(i == index ? UIMainButton.Style.Positive : UIMainButton.Style.Normal);
		}
	}

	GameObject CreateTextPage<T>() where T : PausePopupContainerWithText
	{
		T container = AttachElement<T>(null, transform);
		container.Init(this, PageWidth, PageHeight);
		return container.gameObject;
	}

	GameObject CreateSettingsPage()
	{
		_settingsPage = AttachPrefab<Transform>(null, transform);
		Settings settings = Singleton.settings;

		AddSlider("Sound", Strings.GetString("SOUND"), settings.SoundVolume, v => settings.SoundVolume = v);
		AddSlider("Music", Strings.GetString("MUSIC"), settings.MusicVolume, v => settings.MusicVolume = v);
		AddSlider("Sensitivity", Strings.GetString("SENSITIVITY"), settings.Sensitivity / MaxSensitivity, v => settings.Sensitivity = v * MaxSensitivity);
		AddSwitch("InvertY", Strings.GetString("INVERT Y AXIS"), () => settings.InvertYAxis, v => settings.InvertYAxis = v);
		AddSwitch("Notifications", Strings.GetString("NOTIFICATIONS"), () => settings.Notifications, v => settings.Notifications = v);

		float y = AddRowTitle(Strings.GetString("LANGUAGE"));
		UILabel language = AttachLabel(40, 0, _settingsPage);
		language.text = settings.MainLocale.ToUpper();
		language.cachedTransform.localPosition = new Vector3(150f, y, 0f);

		// The promotion codes are switched on and off in their table.
		if (Singleton.data.mgmCodes != null && Singleton.data.mgmCodes.enabled)
		{
			y = AddRowTitle(Strings.GetString("PROMO CODE"));
			UIMainButton code = AddRowButton("PromoCodeButton", y);
			code.SetText(Strings.GetString("ENTER"));
			code.onClick = () => MGMCodePopup.Open();
		}

		return _settingsPage.gameObject;
	}

	// A slider with its value in percent after it.
	void AddSlider(string name, string title, float value, Action<float> set)
	{
		float y = AddRowTitle(title);
		UILabel percent = AttachLabel(40, 0, _settingsPage);
		percent.name = name + "Value";
		percent.pivot = UIWidget.Pivot.Left;
		percent.cachedTransform.localPosition = new Vector3(520f, y, 0f);
		percent.text = Mathf.RoundToInt(value * 100f) + "%";

		UISimpleSlider slider = AttachPrefab<UISimpleSlider>("Slider", _settingsPage);
		slider.name = name + "Slider";
		slider.progressValue = value;
		slider.onValueChanged = v =>
		{
			set(v);
			Singleton.settings.Save();
			percent.text = Mathf.RoundToInt(v * 100f) + "%";
		};
		slider.transform.localPosition = new Vector3(150f, y, 0f);
	}

	void AddSwitch(string name, string title, Func<bool> get, Action<bool> set)
	{
		float y = AddRowTitle(title);
		UIMainButton button = AddRowButton(name + "Switch", y);
		Action show = () => button.SetText(Strings.GetString(get() ? "ON" : "OFF"));
		show();
		button.onClick = () =>
		{
			set(!get());
			Singleton.settings.Save();
			show();
		};
	}

	UIMainButton AddRowButton(string name, float y)
	{
		UIMainButton button = AttachPrefab<UIMainButton>("MainButton", _settingsPage);
		button.name = name;
		button.SetWidth(300f);
		button.pressSound = "generic_button_tap";
		button.transform.localPosition = new Vector3(150f, y, 0f);
		return button;
	}

	// The rows run down from the top of the page; each begins with its title on the left.
	float AddRowTitle(string title)
	{
		float y = PageHeight / 2f - RowHeight * (_rows + 0.5f);
		_rows++;
		UILabel label = AttachLabel(40, 0, _settingsPage);
		label.text = title;
		label.pivot = UIWidget.Pivot.Left;
		label.cachedTransform.localPosition = new Vector3(-PageWidth / 2f, y, 0f);
		return y;
	}

	void AddBottomButton(string name, string text, UIMainButton.Style style, float x, Action onClick)
	{
		UIMainButton button = AttachPrefab<UIMainButton>("MainButton", transform);
		button.name = name;
		button.SetText(text);
		button.SetStyle(style);
		button.pressSound = "generic_button_tap";
		button.onClick = onClick;
		SetZOrder(button, -1);
		LayoutAbsolute(button, UIAnchorCustom.Side.Bottom, x, 90f, _background);
	}
}
