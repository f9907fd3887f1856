/*
 * Builds a pause popup with a Continue button, plus Quit only in the game scene once the tutorial
 * has reached its final state. The grid and back sprite are sized to the buttons added in Awake.
 * Each button closes the popup before running its action. Press events on all buttons, each within
 * a second of the previous, also close it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Zenmetor.Localization;

public class OldPausePopup : NUIPopup
{
	private int _buttonsCount = 0;
	private UISprite _backSprite;
	private UIGridLayout _buttonsGrid;
	private float _buttonHeight;
	private float spacingY = 40f;
	
	private HashSet<int> _buttons = new HashSet<int>();
	private float _lastMagic;
	
	public static PausePopup Open()
	{
		return NUIWindow.Open<PausePopup>();
	}
	
	public override bool IsCached()
	{
		return false;
	}
	
	private void Awake()
	{
		_backSprite = transform.Find("Back").GetComponent<UISprite>();
		_buttonsGrid = transform.Find("Buttons").GetComponent<UIGridLayout>();

		bool isGameScene = Loader.IsGameScene();

		AddButton(Strings.GetString("Continue"), () => {});
		
		string state = Singleton.playerInfo.stats.tutorialState;
		if (isGameScene && state == Tutorial.FinalStateName)
		{
			AddButton(Strings.GetString("Quit"), Scene.Mission.ExitMission);
		}

		// One gap sits above each button and one below the last: two 80-unit buttons give
		// (40+80)*2+40 = 280. The back sprite adds two more gaps.
		float height = (spacingY + _buttonHeight) * _buttonsCount + spacingY;
		_buttonsGrid.Height = height;
		_buttonsGrid.UpdateLayout();

		_backSprite.SetSize(_backSprite.GetWidth(), height + spacingY*2);
	}
	
	private void AddButton(string text, Action action)
	{
		UISimpleButton button = Util.CreateGameObject("ZombieButton").GetComponent<UISimpleButton>();
		// Only the newest button's height is kept, so every button is sized as that one.
		_buttonHeight = button.GetComponentInChildren<UISprite>().GetHeight();
		
		_buttonsGrid.AddItem(button.gameObject, 0, _buttonsCount);
		
		button.SetText(text);
		button.onClick += () =>
		{
			Close();
			action();
		};
		
		// The copy gives each press handler its own button number.
		int buttonNum = _buttonsCount;
		button.onPress += (isPressed) => Magic(buttonNum);
		
		++_buttonsCount;
	}
	
	/// <summary>
	/// A gap of over a second since the last press event clears the set. Once the set holds every
	/// button index, the popup closes.
	/// </summary>
	private void Magic(int buttonNum)
	{
		if (Time.realtimeSinceStartup - _lastMagic > 1.0f)
		{
			_buttons.Clear();
		}
		
		_lastMagic = Time.realtimeSinceStartup;
		
		_buttons.Add(buttonNum);
		if (_buttons.Count == _buttonsCount)
		{
			Close();
		}
	}
}
