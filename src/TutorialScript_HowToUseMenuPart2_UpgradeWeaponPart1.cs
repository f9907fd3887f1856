using UnityEngine;
using Zenmetor.Localization;

/// <summary>
/// Points the tip at the upgrade button of the home screen's weapon plate, keeping a window over the
/// plate, and ends when the weapon's upgrade screen opens.
/// </summary>
public class TutorialScript_HowToUseMenuPart2_UpgradeWeaponPart1 : TutorialScript
{
    bool _tipShown = false;

    void Start()
    {
        Singleton.nui.windowManager.onWindowOpen += OnWindowOpen;
        onDestroyDelegate += () => { if (Singleton.Exists()) Singleton.nui.windowManager.onWindowOpen -= OnWindowOpen; };
    }

    void Update()
    {
        if (!this.DoRarely("WaitForHomeScreen", ScreenScanTimeout)) {
            return;
        }

        HomeScreen homeScreen = Singleton.nui.windowManager.FindActiveWindowOfType<HomeScreen>();
        if (homeScreen && Singleton.nui.GetActivePopupsCount() == 0 && homeScreen.weaponUpgradeButton.gameObject.activeInHierarchy) {
            Singleton.tutorial.tip.SetTarget(Strings.GetString("Upgrade your weapon to make it stronger."), Vector3.zero, homeScreen.weaponUpgradeButton.transform, TutorialTip.Side.Top, 20, int.MaxValue, 80, Tutorial.Speakers.Kim, null, true, homeScreen.GetWeaponPlateWindow());
            _tipShown = true;
        } else if (_tipShown) {
            Singleton.tutorial.tip.Hide();
            _tipShown = false;
        }
    }

    void OnWindowOpen(NUIWindow window)
    {
        if (window is UpgradeScreen) {
            if (_tipShown) {
                Singleton.tutorial.tip.Hide();
            }
            Finish();
        }
    }
}
