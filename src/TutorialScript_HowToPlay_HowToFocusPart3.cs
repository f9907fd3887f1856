using UnityEngine;

public class TutorialScript_HowToPlay_HowToFocusPart3 : TutorialScript_HowToPlay_EnemyAppearanceController
{
    // The focus button was hidden by the welcome step; it comes back here, with the bullet camera
    // that the first mission shows until it ends.
    void Awake()
    {
        Singleton.nui.hud.isPointShootingButtonVisible = true;
        Tutorial.pointShootingBulletCameraEnabled = true;
    }

    protected override void Start()
    {
        ShowTips(string.Empty, string.Empty, Zenmetor.Localization.Strings.GetString("Tap FOCUS, then tap the enemies to shoot them all at once"));
        base.Start();
    }

    void Update()
    {
        if (Singleton.nui.hud.IsPlayerShootingWithPointShooting()) {
            HideTips();
            GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.Mission1FocusMode);
            Finish();
        }
    }
}
