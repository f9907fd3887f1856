/*
 * First step of the first mission: hides the HUD buttons, disables both touch zones and switches
 * on alternative controls. Once loading has finished and a second of real time has passed, it
 * pauses the game and the mission starting show behind an intro popup. Its NEXT button unpauses
 * and starts HowToLookAround.
 */
using UnityEngine;

public class TutorialScript_HowToPlay_Welcome : TutorialScript_HowToPlay_EnemyAppearanceController
{
    /// <summary>
    /// A real-time stopwatch, so the one-second delay runs in unscaled time.
    /// </summary>
    StopwatchTimer _scriptTimer = new StopwatchTimer(StopwatchTimer.TimeType.RealTime);
    bool _messageWasShown = false;

    void Awake()
    {
        Singleton.nui.hud.isDroneButtonVisible = false;
        Singleton.nui.hud.isRepairButtonVisible = false;
        Singleton.nui.hud.isPointShootingButtonVisible = false;
        Singleton.nui.hud.isScanButtonVisible = false;
        Singleton.nui.hud.isChangeCoverLeftButtonVisible = false;
        Singleton.nui.hud.isChangeCoverRightButtonVisible = false;
        Singleton.nui.hud.isRightTouchZoneTipVisible = false;
        Singleton.nui.hud.isLeftTouchZoneTipVisible = true;
        Singleton.nui.hud.hudTouch.isLeftZoneEnabled = false;
        Singleton.nui.hud.hudTouch.isRightZoneEnabled = false;
        Singleton.settings.AlternativeControls = true;
        _scriptTimer.Start();
    }

    protected override void Start()
    {
        Scene.Player.minHealthPercent = 0.1f;
        // Passes enemies already present to the hook, which is empty in the base class.
        foreach (Character character in Scene.Enemies) {
            OnCharacterAdded(character);
        }
        base.Start();
    }

    void Update()
    {
        if (!IsReadyAfterLoading()) {
            return;
        }

        // Keeps the popup from opening again on later frames, since the script stays alive until
        // NEXT.
        if (_messageWasShown) {
            return;
        }

        if (_scriptTimer.time < 1f) {
            return;
        }

        Tutorial.missionStartingShowIsPaused = true;
        TutorialInfoPopup message = TutorialInfoPopup.Open();
        message.Init(Zenmetor.Localization.Strings.GetString("TUTORIAL_POPUP_1_TITLE"), Zenmetor.Localization.Strings.GetString("I am Jae Kim, assistant to Dr. Norton. Mattox and I will be helping you with your Simulator training."),
            Zenmetor.Localization.Strings.GetString("NEXT"), Tutorial.Speakers.Kim, () => {
                Tutorial.missionStartingShowIsPaused = false;
                TimeControl.Pause(false, TimeControl.PauseTypes.Misc);
                Next<TutorialScript_HowToPlay_HowToLookAround>();
            });
        TimeControl.Pause(true, TimeControl.PauseTypes.Misc);
        _messageWasShown = true;
    }
}
