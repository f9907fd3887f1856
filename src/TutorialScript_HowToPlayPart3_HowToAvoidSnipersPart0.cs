using UnityEngine;
using System.Linq;

public class TutorialScript_HowToPlayPart3_HowToAvoidSnipersPart0 : TutorialScript
{
    bool _sniperAppeared = false;
    Cover _cover;

    // Changing cover is kept back until a sniper shows why it is needed.
    void Awake()
    {
        Singleton.nui.hud.isChangeCoverLeftButtonVisible = false;
        Singleton.nui.hud.isChangeCoverRightButtonVisible = false;
    }

    void Update()
    {
        if (!this.DoRarely("WaitForSniper", 0.25f) || !Scene.Player) {
            return;
        }

        if (!_sniperAppeared) {
            if (Scene.Enemies.OfType<Bot>().Any(bot => bot.IsSniper())) {
                _sniperAppeared = true;
                _cover = Scene.Player.GetCoverAny();
                GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.Mission3SniperAppeared);
                Singleton.nui.hud.isChangeCoverLeftButtonVisible = true;
                Singleton.nui.hud.isChangeCoverRightButtonVisible = true;
                ShowTips(string.Empty, string.Empty, Zenmetor.Localization.Strings.GetString("A SNIPER has you in sight! CHANGE COVER to get away from him."));
            }
            return;
        }

        // Done once the player stands in a cover other than the one the sniper found him in.
        Cover cover = Scene.Player.GetCoverAny();
        if (_cover == null) {
            _cover = cover;
        } else if (cover != null && cover != _cover) {
            HideTips();
            GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.Mission3CoverChanged);
            Finish();
        }
    }
}
