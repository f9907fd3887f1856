using UnityEngine;
using Zenmetor.Localization;

/// <summary>
/// Congratulates the player on the home screen, pays the tutorial's soft-currency reward once and
/// ends the tutorial.
/// </summary>
public class TutorialScript_HowToUseMenuPart3_Congratulations : TutorialScript
{
    bool _messageWasShown = false;

    void Update()
    {
        if (_messageWasShown || !this.DoRarely("WaitForHomeScreen", ScreenScanTimeout)) {
            return;
        }

        // Waits for the home screen with no other popup on it.
        if (!Singleton.nui.windowManager.FindActiveWindowOfType<HomeScreen>() || Singleton.nui.GetActivePopupsCount() > 0) {
            return;
        }

        _messageWasShown = true;
        int reward = Singleton.data.common.tutorialSCReward;
        TutorialInfoPopup message = TutorialInfoPopup.Open();
        message.Init(Strings.GetString("CONGRATULATIONS"),
            Strings.GetStringFormat("You have completed your Simulator training. Here is {0} to start your career with.",
                UIUtil.FormatScCurrencyString(reward, true) + UIUtil.ToNGUIString(Color.white)),
            Strings.GetString("OK"), Tutorial.Speakers.Kim, () => {
                // The save remembers the reward once paid, so it is never paid twice.
                if (Singleton.playerInfo.stats.tutorialSCReward == 0) {
                    Singleton.playerInfo.stats.tutorialSCReward = reward;
                    Singleton.playerInfo.stats.EarnMoney("soft", reward, "Tutorial", "Reward", "CREDIT_IN_GAME_AWARD");
                }
                Singleton.tutorial.Finish();
            });
    }
}
