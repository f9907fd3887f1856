/*
 * Warns the player that a mission is above their recommended weapon firepower or suit level. It
 * names whichever gap is larger, with firepower winning ties, and offers a matching upgrade
 * screen, the mission start, or cancel. Once Play starts the mission, _isStartedMission blocks
 * every button, and the popup closes only after the HomeOverlay found in Awake stops its energy
 * spend animation.
 */
using System.Collections;
using UnityEngine;
using Zenmetor.Localization;

public class MissionRestrictionPopup : NUIPopup
{
    public System.Action onClose;

	UILabel _recommendedLabel;
	Transform _powerButton;
	Transform _suitButton;
	UISprite _powerIcon;
	UISprite _suitIcon;
	
	UIMainButton _cancelButton;
	UISimpleButton _closeButton;
	UIMainButton _storeButton;
	UIMainButton _playButton;

	HomeOverlay _homeOverlay;

	bool _isStartedMission;

    public static MissionRestrictionPopup Open()
    {
        return NUIWindow.Open<MissionRestrictionPopup>();
    }

	void Awake()
	{
		// Looked up once here, and needed by WaitAndClose; if no HomeOverlay is active, it stays
		// null.
		_homeOverlay = Singleton.nui.windowManager.FindActiveWindowOfType<HomeOverlay>();

		GetComponent(out _recommendedLabel, "Recommendations/Label");

		GetComponent(out _powerButton, "Recommendations/Power");
		GetComponent(out _suitButton, "Recommendations/Suit");
		
		GetComponent(out _powerIcon, "Recommendations/Power/PowerIcon");
		GetComponent(out _suitIcon, "Recommendations/Suit/SuitIcon");
		
		GetComponent(out _closeButton, "CloseButton");
		GetComponent(out _cancelButton, "Buttons/CancelButton");
		GetComponent(out _storeButton, "Buttons/StoreButton");
		GetComponent(out _playButton, "Buttons/PlayButton");
		
		_cancelButton.onClick = delegate
		{
			if(!_isStartedMission)
			{
				Close();
			}
		};

		_closeButton.onClick = delegate
		{
			if(!_isStartedMission)
			{
				Close();
			}
		};
	}

	void Start()
	{
		_cancelButton.SetStyle(UIMainButton.Style.Normal);
		_storeButton.SetStyle(UIMainButton.Style.Positive);
		_playButton.SetStyle(UIMainButton.Style.Negative);

		_cancelButton.PlayAppearAnimation();
		_storeButton.PlayAppearAnimation();
		_playButton.PlayAppearAnimation();
	}

	/// <summary>
	/// Play and store handlers are reassigned on each call because they capture this call's mission
	/// and difficulties.
	/// </summary>
	public void Init(MissionData mission, Mission.Difficulty difficulty, MissionRecommendations.Difficulty difficultyPower, MissionRecommendations.Difficulty difficultySuit, Color powerColor, Color suitColor)
	{
		_cancelButton.SetText(Strings.GetString("CANCEL"));
		_storeButton.SetText(Strings.GetString("EDIT LOADOUT"));
        _playButton.SetText(Strings.GetString("ACCEPT THE CHALLENGE"));

		_isStartedMission = false;

		_playButton.onClick = delegate()
		{
			// Starts a mission only when its scene name is not empty.
			if(!_isStartedMission && mission.scene != string.Empty)
			{
				_isStartedMission = true;

				Singleton.game.TryGoToGameLevel(mission, difficulty);
				
				StartCoroutine(WaitAndClose());
			}
		};
		
		_storeButton.onClick = delegate()
		{
			if(!_isStartedMission)
			{
				// Closes before opening the upgrade screen, and passes OpenMissionsScreen as the
				// callback for that screen.
				Close();

				if(difficultyPower >= difficultySuit)
				{
					Singleton.nui.OpenUpgradeScreenForCurrentWeapon(Singleton.nui.OpenMissionsScreen);
				}
				else
				{
					Singleton.nui.OpenStatsUpgradeScreen(Singleton.nui.OpenMissionsScreen);
				}
			}
		};
		
		_powerIcon.color = powerColor;
		_suitIcon.color = suitColor;
		
		// Exactly one of the two recommendation icons is shown, using the same comparison as the
		// store button.
		_powerButton.gameObject.SetActive(difficultyPower >= difficultySuit);
		_suitButton.gameObject.SetActive(!(difficultyPower >= difficultySuit));
		
		string s = string.Empty;
		
		Color crColor = powerColor;
		
		if(difficultyPower >= difficultySuit)
		{
			crColor = powerColor;
			// Firepower is the mission's power plus the difficulty delta, cast to int, which
			// truncates the fraction.
			s = Strings.GetStringFormat("Weapon with firepower {0:0} recommended.", (UIUtil.FpSymbol + (int)(mission.power + MissionRecommendations.PowerDelta(mission, difficulty))));
		}
		else
		{
			crColor = suitColor;
			s = Strings.GetStringFormat("Suit level {0:0} recommended.", (UIUtil.SuitSymbol + (mission.suit + MissionRecommendations.SuitDelta(mission, difficulty))));
		}
		
		_recommendedLabel.text = s;
		
		_cancelButton.PlayAppearAnimation();
		_storeButton.PlayAppearAnimation();
		_playButton.PlayAppearAnimation();
	}

	IEnumerator WaitAndClose()
	{
		// Checks once per frame until the energy spend animation has stopped.
		while(_homeOverlay.energySpendAnim.isPlaying)
		{
			yield return null;
		}

		Close();
	}
}
