using UnityEngine;
using Zenmetor.Localization;

/// <summary>
/// Points the tip at the level-up popup's claim button; once the reward is claimed, at the missions
/// button of the home screen, and ends when the missions screen opens.
/// </summary>
public class TutorialScript_HowToUseMenu_LevelUpPart1 : TutorialScript
{
    bool _levelUpClaimed = false;
    bool _tipShown = false;

    void Start()
    {
        Singleton.nui.windowManager.onWindowOpen += OnWindowOpen;
        Singleton.nui.windowManager.onWindowClose += OnWindowClose;
        onDestroyDelegate += () => {
            if (Singleton.Exists()) {
                Singleton.nui.windowManager.onWindowOpen -= OnWindowOpen;
                Singleton.nui.windowManager.onWindowClose -= OnWindowClose;
            }
        };
    }

    void Update()
    {
        if (!this.DoRarely("WaitForHomeScreen", ScreenScanTimeout)) {
            return;
        }

        LevelUpPopup popup = Singleton.nui.windowManager.FindActiveWindowOfType<LevelUpPopup>();
        HomeScreen homeScreen = Singleton.nui.windowManager.FindActiveWindowOfType<HomeScreen>();
        if (popup) {
            // The claim button appears when the popup's animation has played.
            if (popup.okButton.gameObject.activeSelf) {
                ShowTip(Strings.GetString("You have been promoted! Claim your reward."), popup.okButton.transform);
            }
        } else if (!_levelUpClaimed && Singleton.playerInfo.stats.levelUpState == 0) {
            // A level-up claimed before this run needs no popup.
            _levelUpClaimed = true;
        } else if (_levelUpClaimed && homeScreen && Singleton.nui.GetActivePopupsCount() == 0) {
            ShowTip(Strings.GetString("Ready for the next test? Go to MISSIONS."), homeScreen.missionsButton.transform);
        } else {
            HideTip();
        }
    }

    void ShowTip(string text, Transform target)
    {
        Singleton.tutorial.tip.SetTarget(text, target, TutorialTip.Side.Top, 0f, 0, 60, Tutorial.Speakers.Kim);
        _tipShown = true;
    }

    void HideTip()
    {
        if (_tipShown) {
            Singleton.tutorial.tip.Hide();
            _tipShown = false;
        }
    }

    void OnWindowClose(NUIWindow window)
    {
        if (window is LevelUpPopup) {
            HideTip();
            _levelUpClaimed = true;
            GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.Menu1LevelUpReceived);
        }
    }

    void OnWindowOpen(NUIWindow window)
    {
        if (_levelUpClaimed && window is MissionsScreen) {
            HideTip();
            GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.Menu1MissionSelected);
            Finish();
        }
    }
}
