/*
 * Level-up screen. On activation it resolves the pending level-up, shows the new level and the
 * current level's soft, hard and RP rewards, animates its buttons and plays a sting sound. OK
 * returns to the home screen. Share posts a level-up message and, on success, removes the button
 * and shows a confirmation popup.
 */
using UnityEngine;
using EventType = Zenmetor.Plugins.AAnalytics.EventType;

public sealed class LevelUpScreen : BaseHomeScreen
{
	private UILabel _titleLabel;
	private UILabel _infoLabel;
	private UIMainButton _okButton;
	private UIMainButton _shareButton;

	public static LevelUpScreen Open()
	{
		return NUIWindow.Open<LevelUpScreen>();
	}

	private void Awake()
	{
		GetComponent(ref _okButton, "Center/OkButton");
		GetComponent(ref _shareButton, "Center/ShareButton");
		_titleLabel = transform.Find("Center/TitleLabel").GetComponent<UILabel>();
		_infoLabel = transform.Find("Center/InfoLabel").GetComponent<UILabel>();

		_okButton.onClick += () => { Singleton.nui.OpenHomeScreen(); };
		_shareButton.onClick += OnShareButtonClick;
	}

	private void Start()
	{
		_okButton.SetText(Zenmetor.Localization.Strings.GetString("CONTINUE"));
		_shareButton.SetText(Zenmetor.Localization.Strings.GetString("SHARE"));
	}

	protected override void OnActivate()
	{
		// Base activation has to run first because it opens the HomeOverlay that
		// SetBackButtonAction and ShowBlackSuitInfo use below.
		base.OnActivate();

		// Runs before stats.level and GetCurrentLevelData are read below.
		Singleton.playerInfo.stats.ResolveLevelUp();
		SetBackButtonAction(null);

		_titleLabel.text = Zenmetor.Localization.Strings.GetString("LEVEL UP") + " " + Singleton.playerInfo.stats.level;
		LevelData levelData = Singleton.data.GetCurrentLevelData();
		string infoText = Zenmetor.Localization.Strings.GetString("Rewards") + " ";
		// Each reward is added only when positive; for example, soft 500 and RP 10 with no hard
		// reward give "Rewards 500 SC  10 RP  " before localization.
		infoText += levelData.rewardSoft > 0 ? levelData.rewardSoft + " " + Zenmetor.Localization.Strings.GetString("SC") + "  " : string.Empty;
		infoText += levelData.rewardHard > 0 ? levelData.rewardHard + " " + Zenmetor.Localization.Strings.GetString("HC") + "  " : string.Empty;
		infoText += levelData.rewardRp > 0 ? levelData.rewardRp + " " + Zenmetor.Localization.Strings.GetString("RP") + "  " : string.Empty;
		_infoLabel.text = infoText;

		_shareButton.PlayAppearAnimation(0f);
		_okButton.PlayAppearAnimation(0.2f);

		_shareButton.gameObject.SetActive(Singleton.playerInfo.stats.tutorialState == Tutorial.FinalStateName);
		_shareButton.gameObject.SetActive(false);

		_homeOverlay.ShowBlackSuitInfo(true);

        var snd = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("STING_levelup");
        if (snd != null)
        {
            snd.Play();
            snd.Dispose();
        }
	}

	private void OnShareButtonClick()
	{
		// Repeated taps are throttled through Util.DoRarelyReal under the key "fb_antispam".
		if (Util.DoRarelyReal(this, "fb_antispam", 1.5f))
		{
			if (FacebookManager.PostLevelUpMessageToWall(Singleton.playerInfo.stats.level))
			{
				// The button is destroyed only after a successful post, so a failed post leaves it
				// in place to try again.
				Destroy(_shareButton.gameObject);
                var webPopup = InfoPopup.Open();
				webPopup.Init(
                    Zenmetor.Localization.Strings.GetString("Facebook"), 
                    Zenmetor.Localization.Strings.GetString("Level Up message was posted on the wall."));
				webPopup.AddButton("Ok");
			}
		}
	}
}
