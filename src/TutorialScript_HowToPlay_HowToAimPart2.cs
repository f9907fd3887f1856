using UnityEngine;

public class TutorialScript_HowToPlay_HowToAimPart2 : TutorialScript_HowToPlay_EnemyAppearanceController
{
    bool _released = false;

    protected override void Start()
    {
        // Aiming was learnt while holding; this step shows how to get back behind the cover.
        ShowTips(string.Empty, Zenmetor.Localization.Strings.GetString("RELEASE to take cover"), string.Empty);
        Singleton.events.onStageStarted += OnStageStarted;
        onDestroyDelegate += () => { if (Singleton.Exists()) Singleton.events.onStageStarted -= OnStageStarted; };
        base.Start();
    }

    void Update()
    {
        // The tip goes once the player lets go; the step itself stays until the next stage starts.
        if (!_released && !Singleton.nui.hud.IsPlayerWantsToAim() && !Singleton.nui.hud.IsPlayerAiming()) {
            _released = true;
            HideTips();
        }
    }

    void OnStageStarted(int stageId)
    {
        HideTips();
        Next<TutorialScript_HowToPlay_HowToFocusPart2>().Init(3, true);
    }
}
