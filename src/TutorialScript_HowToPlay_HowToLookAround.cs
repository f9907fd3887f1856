/*
 * Look-around step: shooting is off and the left touch zone is on until the player has looked
 * around for one second in total, then HowToAimPart1 starts. A stage start jumps ahead to
 * HowToFocusPart2.
 */
using UnityEngine;

public class TutorialScript_HowToPlay_HowToLookAround : TutorialScript_HowToPlay_EnemyAppearanceController
{
    GTCountdownTimer _timer = null;
    float _leftTime = 1f;

    void Awake()
    {
        Tutorial.playerCanShoot = false;
    }

    protected override void Start()
    {
        ShowTips(Zenmetor.Localization.Strings.GetString("SCOUT enemies from cover."), string.Empty, string.Empty);
        Singleton.nui.hud.hudTouch.isLeftZoneEnabled = true;
        Singleton.events.onStageStarted += OnStageStarted;
        onDestroyDelegate += () => { if (Singleton.Exists()) Singleton.events.onStageStarted -= OnStageStarted; };

        base.Start();
    }

    void Update()
    {
        // Same accumulating countdown as the aiming step; releasing keeps the remainder, at least
        // 0.01, for the next look.
        if (Singleton.nui.hud.IsPlayerLookingAround()) {
            if (_timer == null) {
                _timer = new GTCountdownTimer();
                _timer.Run(_leftTime);
            } else if (!_timer.IsRunning()) {
                HideTips();
                Next<TutorialScript_HowToPlay_HowToAimPart1>();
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
}
