/*
 * Aiming step: the player must hold aim for one second in total and score more than three kills
 * before the tip clears and HowToAimPart2 starts. A stage start jumps ahead to HowToFocusPart2.
 */
using UnityEngine;

public class TutorialScript_HowToPlay_HowToAimPart1 : TutorialScript_HowToPlay_EnemyAppearanceController
{
    GTCountdownTimer _timer = null;
    int _numKills = 0;
    /// <summary>
    /// Remaining aim time, carried across separate holds.
    /// </summary>
    float _leftTime = 1f;

    void Awake()
    {
        Tutorial.playerCanShoot = true;
        Singleton.nui.hud.isRightTouchZoneTipVisible = true;
        Singleton.nui.hud.isLeftTouchZoneTipVisible = false;
        Singleton.nui.hud.hudTouch.isLeftZoneEnabled = true;
        Singleton.nui.hud.hudTouch.isRightZoneEnabled = true;
    }

    protected override void Start()
    {
        ShowTips(string.Empty, Zenmetor.Localization.Strings.GetString("HOLD to aim and fire"), string.Empty);
        Singleton.events.onStageStarted += OnStageStarted;
        Singleton.events.onKill += OnKill;
        onDestroyDelegate += () => {
            if (Singleton.Exists()) {
                Singleton.events.onStageStarted -= OnStageStarted;
                Singleton.events.onKill -= OnKill;
            }
        };
        base.Start();
    }

    void Update()
    {
        // A new hold starts a countdown from what is left and logs the aiming step each time.
        // Releasing saves the remainder, at least 0.01, so holds add up, e.g. 0.4 s held then
        // released leaves 0.6 s.
        if (Singleton.nui.hud.IsPlayerWantsToAim() || Singleton.nui.hud.IsPlayerAiming()) {
            if (_timer == null) {
                _timer = new GTCountdownTimer();
                _timer.Run(_leftTime);
                
                //Analytics
                GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.Mission1FirstTimeAiming);
            } else if (!_timer.IsRunning() && _numKills > 3) {
                // Reached only while still holding after the countdown has ended with at least
                // four kills.
                HideTips();
                Singleton.nui.hud.isRightTouchZoneTipVisible = false;
                Next<TutorialScript_HowToPlay_HowToAimPart2>();
            }
        } else {
            if (_timer != null) {
                _leftTime = Mathf.Max(0.01f, _timer.LeftTime());
            }
            _timer = null;
        }
    }

    void OnStageStarted(int stageId)
    {
        HideTips();
        Next<TutorialScript_HowToPlay_HowToFocusPart2>().Init(3, true);
    }

    void OnKill(Character killer, Character victim, DamageInfo damageInfo)
    {
        _numKills++;
        // Only the first kill logs the shooting step.
        if (_numKills == 1) {
            //Analytics
            GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.Mission1FirstTimeShooting);
        }
    }
}
