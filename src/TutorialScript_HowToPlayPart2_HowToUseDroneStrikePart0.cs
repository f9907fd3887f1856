using UnityEngine;

public class TutorialScript_HowToPlayPart2_HowToUseDroneStrikePart0 : TutorialScript
{
    bool _tipShown = false;

    // Only the drone button is left to the player until the first drone strike; the state's mission
    // end puts every button back as well.
    void Awake()
    {
        SetButtonsVisible(false);
    }

    void Start()
    {
        Singleton.events.onConsumed += OnConsumed;
        onDestroyDelegate += () => { if (Singleton.Exists()) Singleton.events.onConsumed -= OnConsumed; };
    }

    void Update()
    {
        // The drone is offered once loading is over and there is someone to strike.
        if (_tipShown || !IsReadyAfterLoading() || !Scene.HasAnyAliveEnemy) {
            return;
        }
        _tipShown = true;
        Singleton.nui.hud.isDroneButtonVisible = true;
        ShowTips(string.Empty, string.Empty, Zenmetor.Localization.Strings.GetString("Tap DRONE to call in a drone strike"));
    }

    void OnConsumed(Player player, Consumable consumable)
    {
        if (consumable is DroneConsumable) {
            HideTips();
            GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.Mission2DronesUsed);
            SetButtonsVisible(true);
            Finish();
        }
    }

    static void SetButtonsVisible(bool visible)
    {
        Singleton.nui.hud.isDroneButtonVisible = visible;
        Singleton.nui.hud.isRepairButtonVisible = visible;
        Singleton.nui.hud.isPointShootingButtonVisible = visible;
        Singleton.nui.hud.isScanButtonVisible = visible;
        Singleton.nui.hud.isChangeCoverLeftButtonVisible = visible;
        Singleton.nui.hud.isChangeCoverRightButtonVisible = visible;
    }
}
