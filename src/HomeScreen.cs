/*
 * Runs the main menu screen. Awake finds and wires the shop, mission, settings and optional
 * gifting and more-games buttons, and records the rest positions of the side panels and the bottom
 * button row. OnActivate attaches the bottom menu, records the overlay positions, initialises the
 * sale badges and plays the entry animations. Each frame, Update opens at most one post-mission
 * popup while no popup is open. An idle countdown switches to a "full robocop" view that slides
 * the UI away by shifts from HomeRobocopView, and HideFullRobocop slides it back to the recorded
 * positions. Static helpers clone, align, stack and rewire UISimpleButtons and lazily load a
 * shared atlas.
 */
using ZenmetorFramework;
using static AJavaTools;
using static AAds;

using UnityEngine;
using System.Collections.Generic;

using System;
using System.Linq;

using Zenmetor.Space;
using GoogleMobileAds.Api;

public class HomeScreen : BaseHomeScreen {
    /// <summary>
    /// Inset from the left screen edge for the outermost bottom button. OnLayout mirrors it on the
    /// right side, so the row stays symmetric about the centre.
    /// </summary>
    private const float buttonsSideOffset = 210f;

    private SaleBadge _weaponsSaleBadge = null;
    private SaleBadge _costumesSaleBadge = null;
    private SaleBadge _consumablesSaleBadge = null;

    private UISimpleButton _weaponsButton = null;
    private UISimpleButton _costumesButton = null;
    private UISimpleButton _consumablesButton = null;
    private MissionArrowsButton _missionsButton = null;

    private UISimpleButton _settingsButton = null;
    private UISimpleButton _leaderboardsButton = null;
    private UISimpleButton _getMoreGamesButton = null;
    private UISimpleButton _giftingButton = null;
    private static UISimpleButton _signInButton = null;
    /// <summary>
    /// Static, so one instance is shared by every HomeScreen. The AndroidAtlas getter creates it
    /// and marks it DontDestroyOnLoad, so it outlives scene loads. OnActivate and OnDeactivate only
    /// toggle whether it is visible.
    /// </summary>
    private static GameObject atlas = null;
    private GameObject _leaderboardSprite = null;
    private GameObject _acheivementSprite = null;

    private UISimpleButton _robocopButton = null;
    private UISimpleButton _robocopFullButton = null;

    private UILabelCustom _moreGamesBadgeLabel = null;
    private GameObject _moreGamesBadge = null;

    private HomeBottomMenu _bottomMenu = null;

    private HomeWeaponItemPlate _weaponPlate = null;
    private HomeSuitItemPlate _suitPlate = null;
    private HomeSaleItemPlate _salePlate = null;

    /// <summary>
    /// Set before PromptRateMe is called, so that Update branch runs at most once per activation.
    /// OnDeactivate clears it.
    /// </summary>
    private bool _isRateMePrompted = false;
    /// <summary>
    /// Set when CheckUpgradeRequired shows its popup or when CheckHaveEnoughMoney runs, which
    /// blocks the money check in Update. OnDeactivate clears it only on one specific mission count.
    /// </summary>
    private bool _isCheckedEnoughMoney = false;

    /// <summary>
    /// Holds the move animations of the current full-view transition. It is cleared before each
    /// show or hide, so only the latest transition's animations are played.
    /// </summary>
    private UIAnimationList _anims = new UIAnimationList(16);

    /// <summary>
    /// Rest positions that the full-view transition moves away from and HideFullRobocop returns to.
    /// Left, right and buttons are read in Awake; the bottom menu, overlay and back button are read
    /// in OnActivate.
    /// </summary>
    private Vector2 _basePosLeft = Vector2.zero;
    private Vector2 _basePosRight = Vector2.zero;
    private Vector2 _basePosDownOverlay = Vector2.zero;
    private Vector2 _basePosDownButtons = Vector2.zero;
    private Vector2 _basePosHomeOverlay = Vector2.zero;
    private Vector2 _basePosBackButton = Vector2.zero;
    private Transform _buttonsTransform = null;
    private Transform _leftObjectsTransform = null;
    private Transform _rightObjectsTransform = null;
    /// <summary>
    /// Seconds left before the full robocop view opens on its own. Update counts it down and resets
    /// it to TimeBeforeHideAll whenever the idle conditions fail.
    /// </summary>
    private float _timeLeft = 0f;
    /// <summary>
    /// Kept so HideFullRobocop can stop the back-button slide before it snaps the button back to
    /// its rest position.
    /// </summary>
    private UIAnimationMoveAbsolute _backButtonAnimation = null;
    /// <summary>
    /// True while the full view is shown. ShowFullRobocop and HideFullRobocop check it first, so
    /// repeated calls do nothing until the state flips.
    /// </summary>
    private bool _robocopIsFull = false;

    public HomeScreen() :
        base() {
    }

    /// <summary>
    /// Static, so once set it holds for every later HomeScreen. ShowOneTimeOffer sets it after the
    /// daily progress check passes, and no code here clears it.
    /// </summary>
    public static bool isOneTimeOfferShowed = false;

    public static HomeScreen Open() {
        return NUIWindow.Open<HomeScreen>();
    }

    /// <summary>
    /// Resolves child components by path relative to this screen. It must run before OnActivate,
    /// which uses the plates and badges, and before any robocop transition, which needs the base
    /// positions recorded here.
    /// </summary>
    void Awake() {
        GetComponent(ref _weaponsButton, "Buttons/WeaponsButton");
        GetComponent(ref _costumesButton, "Buttons/CostumesButton");
        GetComponent(ref _consumablesButton, "Buttons/ConsumablesButton");
        GetComponent(ref _missionsButton, "Buttons/MissionsButton");
        GetComponent(ref _weaponsSaleBadge, "Buttons/WeaponsButton/Sale");
        GetComponent(ref _costumesSaleBadge, "Buttons/CostumesButton/Sale");
        GetComponent(ref _consumablesSaleBadge, "Buttons/ConsumablesButton/Sale");
        GetComponent(ref _robocopButton, "Right/Objects/RobocopButton");
        GetComponent(ref _robocopFullButton, "RobocopFullButton");
        GetComponent(ref _weaponPlate, "Right/Objects/WeaponShopItemPlate");
        GetComponent(ref _suitPlate, "Right/Objects/SuitItemPlate");
        GetComponent(ref _salePlate, "Right/Objects/SaleItemPlate");

        _weaponsButton.onClick += () => Singleton.nui.OpenShopScreenWeapons();
        _costumesButton.onClick += () => Singleton.nui.OpenShopScreenCostumes();
        // The costumes button has two handlers. TurnOffShopLights is added after the open call, so
        // it runs second and can find the ShopScreen that the first handler opened.
        _costumesButton.onClick += TurnOffShopLights;
        _consumablesButton.onClick += () => Singleton.nui.OpenShopScreenItems();
        _missionsButton.onClick += () => Singleton.nui.OpenMissionsScreen();

        if (HomeRobocopView.enabledFullRobocop) {
            _robocopButton.onClick += () => {
                // Tapping the robocop opens the full view only once the tutorial state is named
                // "CompleteTutorial". Earlier taps do nothing.
                if (String.Equals(Singleton.tutorial.state.name, "CompleteTutorial")) {
                    ShowFullRobocop();
                }
            };

            // Stretches the full-view button's box collider to the screen width and height. The
            // button is active only in the full view, and then it covers the whole screen.
            if ((_robocopFullButton.collider as BoxCollider) != null) {
                (_robocopFullButton.collider as BoxCollider).size = new Vector3(UIUtil.ScreenWidth(), UIUtil.ScreenHeight(),
                                                                                0f);
            }
            _robocopButton.gameObject.SetActive(true);
            _robocopFullButton.gameObject.SetActive(false);
        } else {
            _robocopButton.gameObject.SetActive(false);
            _robocopFullButton.gameObject.SetActive(false);
        }

        GetComponent(ref _settingsButton, "Left/Objects/SettingsButton");
        GetComponent(ref _leaderboardsButton, "Left/Objects/LeaderboardsButton");
        GetComponent(ref _getMoreGamesButton, "Left/Objects/GetMoreGamesButton");

        GetComponent(ref _moreGamesBadgeLabel, "Left/Objects/GetMoreGamesButton/Badge/BadgeLabel");
        // The badge object is the label's parent. If the label is missing, the Unity bool
        // conversion leaves the badge null, and the checks below then skip it.
        _moreGamesBadge = _moreGamesBadgeLabel ? _moreGamesBadgeLabel.transform.parent.gameObject : null;

        _settingsButton.onClick += () => Singleton.nui.ShowPausePopup();
        if (_leaderboardsButton) {
            _leaderboardsButton.onClick += () => Singleton.gameCenter.ShowAchievements();
        }
        if (_getMoreGamesButton) {
            _getMoreGamesButton.gameObject.SetActive(QualitySetter.PlayHavenEnabled);
            _getMoreGamesButton.onClick += () => App.Instance.GetMoreGames();

            string badgeNumber = Zenmetor.PlayHavenInterface.GetBadgeNumber();

            // The badge is shown only when the badge number is non-empty; otherwise it is hidden.
            // Both checks guard against a missing badge.
            if (!string.IsNullOrEmpty(badgeNumber) && _moreGamesBadge != null) {
                _moreGamesBadge.SetActive(true);
                _moreGamesBadgeLabel.text = badgeNumber;
            } else if (_moreGamesBadge != null) {
                _moreGamesBadge.SetActive(false);
            }
        }

        GetComponent(ref _leftObjectsTransform, "Left/Objects");
        GetComponent(ref _rightObjectsTransform, "Right/Objects");
        GetComponent(ref _buttonsTransform, "Buttons");

        // Recorded before any robocop animation can move these transforms, so they are true rest
        // positions.
        _basePosLeft = _leftObjectsTransform.localPosition;
        _basePosRight = _rightObjectsTransform.localPosition;
        _basePosDownButtons = _buttonsTransform.localPosition;

        // If Home does not exist yet, the countdown stays at 0 until OnActivate sets it again.
        if (Home.Exists()) {
            _timeLeft = Home.instance.robocopView.TimeBeforeHideAll;
        }

        if (!Properties.IsBuildTStore() && Zenmetor.Plugins.AAds.Advertising.GetMoreGamesSupported) {
            UISimpleButton Button = _getMoreGamesButton.GetComponent<UISimpleButton>();
            _getMoreGamesButton.gameObject.SetActive(true);
            AlignWithButton(ref _getMoreGamesButton, _settingsButton);
            // Assigning with = replaces the earlier GetMoreGames handler. The click then branches
            // per store build: Google shows a PlayHaven placement and launches, Amazon opens a
            // URL, and every other build launches directly. The last step of Awake hides this
            // button again whatever was decided here.
            Button.onClick = () => {
                if (Properties.IsBuildGoogle()) {
                    AAds.PlayHaven.Show("GetMoreGames");
                    Zenmetor.Plugins.AAds.Advertising.LaunchGetMoreGames();
                } else if (Properties.IsBuildAmazon()) {
                    Application.OpenURL(Internet.GetMoreGamesURL());
                } else {
                    Zenmetor.Plugins.AAds.Advertising.LaunchGetMoreGames();
                }
            };
        }

        if (Zenmetor.Plugins.AAds.Gifting.Supported) {
            // The gifting button is a clone of the more-games button, so it keeps that button's
            // icon child and layout. Its placeholder click handler is replaced a few lines below.
            _giftingButton = CreateButton(() => { }).GetComponent<UISimpleButton>();
            _giftingButton.gameObject.SetActive(true);
            _giftingButton.gameObject.name = "GiftingButton";
            // It is reparented before it is aligned, because AlignWithButton copies a local
            // position. That position only matches the settings button when both buttons share a
            // parent.
            AssignParent(ref _giftingButton, _settingsButton.transform.parent);
            AlignWithButton(ref _giftingButton, _settingsButton);
            // Reading AndroidAtlas loads and instantiates the atlas the first time it is used. The
            // icon must use this atlas before ChangeButtonSprite picks sprite 0 from it.
            Util.FindChild(_giftingButton.gameObject, "Icon").GetComponent<UISprite>().atlas = AndroidAtlas.GetComponent<UIAtlas>();
            UISimpleButton st = _giftingButton.GetComponent<UISimpleButton>();
            st.onClick = () => Zenmetor.Plugins.AAds.Gifting.Launch();
            ChangeButtonSprite(ref _giftingButton, 0);
            Util.SetScale(_giftingButton.transform, 1.0f, 1.0f, 1.0f);
        }

        _signInButton = null;

        if (_giftingButton) {
            _giftingButton.gameObject.SetActive(true);
        }

        // Stacks the visible buttons 175 apart. Traced: settings at index 0 gets y =
        // 175*(0-0-1)+175 = 0, and gifting at index 1 gets 175*(1-0-1)+175 = 175. If gifting is
        // absent, settings still sits at 0.
        DisplaceVertically(175, 175, _settingsButton, _giftingButton);

        _leaderboardsButton.gameObject.SetActive(false);
        _getMoreGamesButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Start runs after every Awake, so Singleton.nui's effects manager is expected to be ready
    /// here. For the sign-in and gifting icons it stops their UIAnimation and sets the icon scale
    /// to 82 by 82.
    /// </summary>
    void Start() {
        if (_signInButton) {
            Util.FindChild(_signInButton.gameObject, "Icon").gameObject.GetComponent<UIAnimation>().enabled = false;
            Util.SetScale(Util.FindChild(_signInButton.gameObject, "Icon").transform, 82f, 82f, 1f);
        }

        if (_giftingButton) {
            Util.FindChild(_giftingButton.gameObject, "Icon").GetComponent<UIAnimation>().enabled = false;
            Util.SetScale(Util.FindChild(_giftingButton.gameObject, "Icon").transform, 82f, 82f, 1f);
        }

        UIUtil.SetMaterial(_weaponsButton.textLabel, Singleton.nui.effectsManager.fontDistortion);
        UIUtil.SetMaterial(_costumesButton.textLabel, Singleton.nui.effectsManager.fontDistortion);
        UIUtil.SetMaterial(_consumablesButton.textLabel, Singleton.nui.effectsManager.fontDistortion);
        UIUtil.SetMaterial(_missionsButton.textLabel, Singleton.nui.effectsManager.fontDistortion);
    }

    public void onDisconnectedFromPGSHandler(object sender, EventArgs args) {
    }

    public void onConnectionToPGSFailed(object sender, EventArgs args) {
    }

    public void onConnectedToPGSHandler(object sender, EventArgs args) {
    }

    /// <summary>
    /// Only the first matching branch runs per frame, in priority order: failure upgrade hint,
    /// rate-me, level-up, one-time offer, then the money check. Each earlier branch sets a flag or
    /// opens a popup, so later branches get their turn on later frames.
    /// </summary>
    void Update() {
        int popupsCount = Singleton.nui.GetActivePopupsCount();

        if (popupsCount == 0) {
            MissionData lastMission = Singleton.game.lastMission;

            if (!Singleton.game.missionFailPopupWasShown && lastMission != null &&
                Mission.IsFailure(Singleton.game.lastMissionResult)) {
                CheckUpgradeRequired(lastMission);
            } else if (_isRateMePrompted == false && Tutorial.IsRunning() == false) {
                _isRateMePrompted = true;
                PromptRateMe();
            } else if (Singleton.playerInfo.stats.levelUpState > 0) {
                LevelUpPopup.Open();
            } else if (isOneTimeOfferShowed == false && lastMission != null && lastMission.IsDaily() &&
                       String.IsNullOrEmpty(lastMission.giveWeapon) == false) {
                ShowOneTimeOffer(lastMission);
            } else if (_isCheckedEnoughMoney == false && Tutorial.IsRunning() == false &&
                       Singleton.game.countMissionsPLayed % Singleton.data.common.countBannerMissions == 0) {
                CheckHaveEnoughMoney();
            }
        }

        // The countdown advances only while the robocop button is visible, the tutorial is
        // complete and no popup is open. Any other frame resets it. In the full view the robocop
        // button is inactive, so the timer stays full until HideFullRobocop.
        if (HomeRobocopView.enabledFullRobocop) {
            if (_robocopButton.gameObject.activeSelf &&
                String.Equals(Singleton.tutorial.state.name, "CompleteTutorial") &&
                Singleton.nui.GetActivePopupsCount() == 0) {
                _timeLeft -= Time.deltaTime;
                if (_timeLeft <= 0f) {
                    ShowFullRobocop();
                }
            } else {
                // Unlike the earlier reads of the robocop view, this one has no Home.Exists check,
                // so Home must exist whenever full robocop is enabled.
                _timeLeft = Home.instance.robocopView.TimeBeforeHideAll;
            }
        }
    }

    protected override void OnActivate() {
        base.OnActivate();

        if (atlas != null) {
            atlas.SetActive(true);
        }

        // The bottom menu is attached on every activation and placed at the bottom edge, at y =
        // -ScreenHeight/2. The same value becomes its rest position below.
        _bottomMenu = AttachElement<HomeBottomMenu>(cachedTransform);
        Util.SetLocal(_bottomMenu.cachedTransform, 0f, -UIUtil.ScreenHeight() / 2f, 0f);
        _bottomMenu.PlayAppear(false);

        _basePosDownOverlay = new Vector2(0f, -UIUtil.ScreenHeight() / 2f);
        // The overlay and back-button rest positions are read here rather than in Awake, so they
        // reflect the overlay at the time of activation.
        _basePosHomeOverlay = _homeOverlay.transform.localPosition;
        _basePosBackButton = _homeOverlay.backButtonTransform.localPosition;
        SetBackButtonAction(null);

        _homeOverlay.ShowBlackSuitInfo(true);

        // Switches the Home view to the robocop view and enables its camera. Home.instance is used
        // without a check, so Home must already exist.
        Home.instance.SwitchView(Home.Views.Robocop);
        Home.instance.robocopView.robocopCamera.Toggle(true);

        _salePlate.Init();

        // The weapons badge watches the shop groups of five weapon types. The other two badges
        // each watch one named group.
        _weaponsSaleBadge.Init(new List<string>() {
            WeaponData.Type.Smg.ToShopGroupName(), WeaponData.Type.Shotgun.ToShopGroupName(),
            WeaponData.Type.Railgun.ToShopGroupName(), WeaponData.Type.Plasma.ToShopGroupName(),
            WeaponData.Type.Machinegun.ToShopGroupName()
        });
        _consumablesSaleBadge.Init(new List<string>() { "consumables" });
        _costumesSaleBadge.Init(new List<string>() { "costumes" });

        PlayAppearAnimation();

        if (Singleton.quality.canSetMaxAntiAliasingOnMenu) {
            QualitySettings.antiAliasing = 8;
        }

        if (Home.Exists()) {
            _timeLeft = Home.instance.robocopView.TimeBeforeHideAll;
        }
    }

    /// <summary>
    /// Hiding the full view first puts the panels back at their rest positions and clears the
    /// overlay back action before the base class deactivates.
    /// </summary>
    protected override void OnDeactivate() {
        HideFullRobocop();

        // Clears the money-check flag only when the mission count is one below
        // countBannerMissions. With 3, that happens at count 2, so the next finished mission
        // brings the count to 3 and the check can run.
        if (Singleton.game.countMissionsPLayed == Singleton.data.common.countBannerMissions - 1) {
            _isCheckedEnoughMoney = false;
        }

        _isRateMePrompted = false;

        // atlas is static and is only created by the AndroidAtlas getter, which runs in Awake
        // when gifting is supported. On other builds it stays null and is skipped here and in
        // OnActivate.
        if (atlas != null) {
            atlas.SetActive(false);
        }

        base.OnDeactivate();
    }

    /// <summary>
    /// GetOrAddComponent reuses an existing move component, so repeated activations do not stack
    /// animations on the left buttons. The three plates start with increasing values of 0.3, 0.6
    /// and 0.9, which staggers their entry.
    /// </summary>
    private void PlayAppearAnimation() {
        Util.GetOrAddComponent<UIAnimationMoveHere>(_settingsButton.gameObject)
                 .Setup(-500, 0, 0f, 1.2f, Interpolators.EasingType.QuinticOut).Play();
        Util.GetOrAddComponent<UIAnimationMoveHere>(_leaderboardsButton.gameObject)
                 .Setup(-500, 0, 0f, 1.2f, Interpolators.EasingType.QuinticOut).Play();
        if (_getMoreGamesButton) {
            Util.GetOrAddComponent<UIAnimationMoveHere>(_getMoreGamesButton.gameObject)
                     .Setup(-500, 0, 0f, 1.2f, Interpolators.EasingType.QuinticOut).Play();
        }

        if (_giftingButton) {
            Util.GetOrAddComponent<UIAnimationMoveHere>(_giftingButton.gameObject)
                     .Setup(-500, 0, 0f, 1.2f, Interpolators.EasingType.QuinticOut).Play();
        }

        _weaponPlate.PlayAppearAnimation(0.3f);
        _suitPlate.PlayAppearAnimation(0.6f);
        _salePlate.PlayAppearAnimation(0.9f);
    }

    /// <summary>
    /// Spreads the four bottom buttons symmetrically about the centre. For a 1280-wide screen:
    /// offsetX = 640 and buttonsOffsetX = -640 + 210 = -430. Weapons sit at -430, consumables at
    /// about -141.9, costumes at about 141.9 and missions at 430.
    /// </summary>
    protected override void OnLayout() {
        float offsetX = UIUtil.ScreenWidth() * 0.5f;

        float buttonsOffsetX = -offsetX + buttonsSideOffset;

        Util.SetLocalX(_weaponsButton.transform, buttonsOffsetX);
        Util.SetLocalX(_consumablesButton.transform, buttonsOffsetX * 0.33f);
        Util.SetLocalX(_costumesButton.transform, -buttonsOffsetX * 0.33f);
        Util.SetLocalX(_missionsButton.transform, -buttonsOffsetX);
    }

    private void CheckUpgradeRequired(MissionData lastMission) {
        // The flag is set before any test, so Update stops routing to this check even when no
        // popup is shown.
        Singleton.game.missionFailPopupWasShown = true;

        int challengeInt = 1;
        int powerChallengeInt = (int)MissionRecommendations.DifficultyPower(lastMission, Mission.Difficulty.Normal);
        int suitChallengeInt = (int)MissionRecommendations.DifficultySuit(lastMission, Mission.Difficulty.Normal);

        // The popup appears for story missions, or when either recommended difficulty cast to int
        // is above 1. Otherwise nothing is shown and the money check stays possible.
        if (lastMission.IsStory() || powerChallengeInt > challengeInt || suitChallengeInt > challengeInt) {
            _isCheckedEnoughMoney = true;

            // The callback works out which upgrades are unlocked when the button is tapped, not
            // when the popup opens. So it sees the player's state at tap time.
            Action buttonCallback =
                () => {
                WeaponData equippedWeapon = Singleton.playerInfo.weapons.GetEquippedWeaponData();
                UpgradeTreeData weaponUpgradeTreeData = equippedWeapon != null ?
                    Singleton.data.upgradeTrees[equippedWeapon.upgradeTreeId]
                                                       : null;
                bool hasWeaponAvailableUpgrade = weaponUpgradeTreeData != null ?
                    weaponUpgradeTreeData.HasUnlockedNode(equippedWeapon.id)
                                                   : false;
                UpgradeTreeData statsUpgradeTreeData = Singleton.data.upgradeTrees["stats"];
                bool hasStatsAvailableUpgrade = statsUpgradeTreeData != null ?
                    statsUpgradeTreeData.HasUnlockedNode("player")
                                                : false;
                CostumeData equippedCostume = Singleton.playerInfo.costumes.GetEquippedCostumeData();
                UpgradeTreeData costumeUpgradeTreeData = equippedCostume != null &&
                                                !string.IsNullOrEmpty(equippedCostume.upgradeTreeId) ?
                                                Singleton.data.upgradeTrees[equippedCostume.upgradeTreeId]
                                                : null;
                bool hasCostumeAvailableUpgrade = costumeUpgradeTreeData != null ?
                    costumeUpgradeTreeData.HasUnlockedNode(equippedCostume.id) :
                                                 false;

                // The weapon screen wins if a weapon upgrade exists and power exceeds 1, or suit
                // is at most 1, or no stats or costume upgrade exists. For example, with power 1,
                // suit 2 and a stats upgrade available, every part fails and the stats screen
                // opens instead.
                if (hasWeaponAvailableUpgrade == true &&
                    (powerChallengeInt > challengeInt || suitChallengeInt <= challengeInt ||
                     (hasStatsAvailableUpgrade == false && hasCostumeAvailableUpgrade == false)))
                    {
                        Singleton.nui.OpenUpgradeScreenForCurrentWeapon(Singleton.nui.OpenMissionsScreen);
                    }
                else if (hasStatsAvailableUpgrade == true)
                    {
                        Singleton.nui.OpenStatsUpgradeScreen(Singleton.nui.OpenMissionsScreen);
                    }
                else if (hasCostumeAvailableUpgrade == true)
                    {
                        // Returning from the costume upgrade goes to the current screen's last
                        // back action, or to the home screen if there is none.
                        Action action = (Singleton.nui.screen as BaseHomeScreen).GetLastBackAction();
                        if (action == null) action = () => Singleton.nui.OpenHomeScreen();

                        CostumeShopItem costume =
                            Singleton.shopData.GetCostumeShopItemByCostume(equippedCostume.id);
                        Singleton.nui.OpenUpgradeScreen(costume, action);
                    }
                else
                    {
                        Singleton.nui.OpenShopScreenWeapons();
                    }
            };

            // Opens the popup with one positive UPGRADE button, because the second button text is
            // empty. The callback above is the only action.
            TutorialInfoPopup.Open().
                Init(Zenmetor.Localization.Strings.GetString("Test failed!"),
                     Zenmetor.Localization.Strings.GetString("Try to upgrade your weapons and suit to complete test easily."),
                     Zenmetor.Localization.Strings.GetString("UPGRADE"), string.Empty,
                     UIMainButton.Style.Positive, UIMainButton.Style.Positive, Tutorial.Speakers.Kim, buttonCallback,
                     null);
        }
    }

    /// <summary>
    /// Looks for the first affordable item in a fixed order: a new weapon to buy, then a costume
    /// upgrade, then a stats upgrade, then a weapon upgrade. The popup opens only if one is found.
    /// The flag is set first, so this runs at most once until OnDeactivate clears it.
    /// </summary>
    private void CheckHaveEnoughMoney() {
        _isCheckedEnoughMoney = true;
        bool shownNotification = false;

        string name = string.Empty;
        string text = string.Empty;
        string iconSprite = string.Empty;
        int iconWeaponTier = -1;
        string description = string.Empty;
        Action action = null;
        string buttonText = string.Empty;
        Texture iconAtlasTexture = null;

        WeaponShopItem newWeapon = Singleton.shopData.GetNewAvailableWeaponToNotify();
        if (newWeapon != null) {
            shownNotification = true;

            name = Zenmetor.Localization.Strings.GetString("WEAPON AVAILABLE");
            // The currency symbol is wrapped in the currency colour, then reset to white, before
            // it is formatted into {0} of the message.
            text = Zenmetor.Localization.Strings.GetStringFormat("You have enough {0} to purchase",
                                                            UIUtil.ToNGUIString(UIUtil.ScColor) + UIUtil.ScSymbol + UIUtil.ToNGUIString(Color.white));
            iconSprite = newWeapon.image;
            iconWeaponTier = newWeapon.tier;
            description = UIUtil.ToNGUIString(UIUtil.ScColor) +
                          Zenmetor.Localization.Strings.GetString(newWeapon.nameId);
            action = () =>
            Singleton.nui.OpenShopScreenAndSelectItem(newWeapon.GetShopGroup().id, newWeapon.id, Singleton.nui.OpenHomeScreen);
            buttonText = Zenmetor.Localization.Strings.GetString("BUY");
        } else {
            // The back action is computed once and captured by the upgrade closures below, so it
            // reflects the screen at the time of the check.
            Action backAction = (Singleton.nui.screen as BaseHomeScreen).GetLastBackAction();
            if (backAction == null) backAction = () => Singleton.nui.OpenHomeScreen();

            CostumeData equippedCostume = Singleton.playerInfo.costumes.GetEquippedCostumeData();
            CostumeShopItem costume = Singleton.shopData.GetCostumeShopItemByCostume(equippedCostume.id);
            UpgradeTreeData costumeUpgradeTreeData = !string.IsNullOrEmpty(equippedCostume.upgradeTreeId) ?
                Singleton.data.upgradeTrees[equippedCostume.upgradeTreeId]
                                                         : null;
            UpgradeTreeData.NodeData costumeUpgrade = costumeUpgradeTreeData != null ?
                costumeUpgradeTreeData.GetAvailableForBuyUpgradeNode(equippedCostume.id)
                                                      : null;
            if (costumeUpgrade != null) {
                shownNotification = true;

                name = Zenmetor.Localization.Strings.GetString("UPGRADE AVAILABLE");
                text = Zenmetor.Localization.Strings.GetStringFormat("You have enough {0} to upgrade",
                                                                UIUtil.ToNGUIString(UIUtil.ScColor) + UIUtil.ScSymbol + UIUtil.ToNGUIString(Color.white));
                iconSprite = costume.image;
                // -1 is passed for icons that are not weapons, the same as the variable's initial
                // value. The costume branch also supplies its mini-icon texture.
                iconWeaponTier = -1;
                iconAtlasTexture = costume.miniIcon;
                description = UIUtil.ToNGUIString(UIUtil.ScColor) + costumeUpgrade.GetNodeDescription();
                action = () => {
                    // Each upgrade action opens its screen and then preselects the node only if
                    // the screen that opened is an UpgradeScreen.
                    if (costume != null) {
                        Singleton.nui.OpenUpgradeScreen(costume, backAction);
                        if (Singleton.nui.screen is UpgradeScreen)
                            (Singleton.nui.screen as UpgradeScreen).SelectPlate(costumeUpgrade, true);
                    }
                };
            } else {
                UpgradeTreeData statsUpgradeTreeData = Singleton.data.upgradeTrees["stats"];
                UpgradeTreeData.NodeData statsUpgrade = statsUpgradeTreeData != null ?
                    statsUpgradeTreeData.GetAvailableForBuyUpgradeNode("player")
                                                      : null;
                if (statsUpgrade != null) {
                    int suitUnlockLevel = Singleton.data.statsUpgradeSumNode.suitUnlock;

                    shownNotification = true;

                    name = Zenmetor.Localization.Strings.GetString("UPGRADE AVAILABLE");
                    text = Zenmetor.Localization.Strings.GetStringFormat("You have enough {0} to upgrade",
                                                                    UIUtil.ToNGUIString(UIUtil.ScColor) + UIUtil.ScSymbol + UIUtil.ToNGUIString(Color.white));
                    // The stats icon is the costume tied to the suit-unlock level from the stats
                    // sum node, or empty if there is no such costume.
                    CostumeShopItem scostume = Singleton.shopData.GetCostumeShopItemBySuitUnlockLevel(suitUnlockLevel);
                    iconSprite = scostume != null ? scostume.image : string.Empty;
                    iconWeaponTier = -1;
                    description = UIUtil.ToNGUIString(Color.white) + UIUtil.SuitSymbol + UIUtil.ToNGUIString(UIUtil.ScColor) + " " +
                                  statsUpgrade.GetNodeDescription();
                    action = () => {
                        Singleton.nui.OpenStatsUpgradeScreen(backAction);
                        if (Singleton.nui.screen is UpgradeScreen)
                            (Singleton.nui.screen as UpgradeScreen).SelectPlate(statsUpgrade, true);
                    };
                } else {
                    WeaponData equippedWeapon = Singleton.playerInfo.weapons.GetEquippedWeaponData();
                    WeaponShopItem weapon = Singleton.shopData.GetWeaponShopItemByWeapon(equippedWeapon.id);
                    UpgradeTreeData weaponUpgradeTreeData = Singleton.data.upgradeTrees[equippedWeapon.upgradeTreeId];
                    UpgradeTreeData.NodeData weaponUpgrade = weaponUpgradeTreeData != null ?
                        weaponUpgradeTreeData.GetAvailableForBuyUpgradeNode(equippedWeapon.id)
                                                          : null;
                    if (weaponUpgrade != null) {
                        shownNotification = true;
                        text = Zenmetor.Localization.Strings.GetStringFormat("You have enough {0} to upgrade",
                                                                        UIUtil.ToNGUIString(UIUtil.ScColor) + UIUtil.ScSymbol + UIUtil.ToNGUIString(Color.white));
                        iconSprite = weapon.image;
                        iconWeaponTier = weapon.tier;
                        description = Zenmetor.Localization.Strings.GetString(weapon.nameId);
                        // BreakThrough weapon upgrades show only the weapon name. Other types add
                        // the node description in the currency colour.
                        if (weaponUpgrade.GetUpgradeType() != UpgradeTreeData.UpgradeType.BreakThrough) {
                            description = description + UIUtil.ToNGUIString(UIUtil.ScColor) + " " +
                                          weaponUpgrade.GetNodeDescription();
                        }
                        action = () => {
                            if (weapon != null) {
                                Singleton.nui.OpenUpgradeScreen(weapon, backAction);
                                if (Singleton.nui.screen is UpgradeScreen)
                                    (Singleton.nui.screen as UpgradeScreen).SelectPlate(weaponUpgrade, true);
                            }
                        };
                    }
                }
            }

            // In every upgrade outcome the title and button text are set here, after the cascade.
            // The weapon-upgrade branch relies on this line for its title.
            name = Zenmetor.Localization.Strings.GetString("UPGRADE AVAILABLE");
            buttonText = Zenmetor.Localization.Strings.GetString("UPGRADE");
        }

        if (shownNotification) {
            EnoughCurrencyPopup popup = EnoughCurrencyPopup.Open();
            popup.Init(name, text, iconSprite, iconWeaponTier, iconAtlasTexture, description, action,
                       Zenmetor.Localization.Strings.GetString("NO, THANKS"), buttonText);
        }
    }


    private void ShowOneTimeOffer(MissionData lastMission) {
        int missionProgess, missionNeed;
        Singleton.playerInfo.missions.ProgressOf("daily", lastMission.tier, out missionProgess,
                                                 out missionNeed);

        // The offer appears only once daily progress for this mission's tier is complete, meaning
        // progress equals need. Returning early leaves the flag unset, so a later frame can try
        // again.
        if (missionProgess != missionNeed) {
            return;
        }

        isOneTimeOfferShowed = true;

        WeaponShopItem weaponItem = null;

        // Parses the mission's weapon list, maps each entry to weapon data and keeps only weapons
        // the player does not own. The query is lazy, so Any, Count and ElementAt each evaluate it
        // again.
        IEnumerable<WeaponData> newWeapons = Util.HumanListToList(lastMission.giveWeapon).Select(s => Singleton.data.weapons[s]).
                                             Where(w => Singleton.playerInfo.weapons.HasWeapon(w.name) == false);

        if (newWeapons.Any()) {
            // The stored counter chooses the weapon, wrapping at both ends. With 3 candidates, a
            // counter of 5 gives index 4, which is too large, so it uses 0. A counter of 0 gives
            // -1, so it uses index 2.
            int weaponIndex = Singleton.statistics.globalStatistics.dailyMissionWeapon - 1;

            if (weaponIndex > newWeapons.Count() - 1) {
                weaponIndex = 0;
            } else if (weaponIndex < 0) {
                weaponIndex = newWeapons.Count() - 1;
            }

            weaponItem = Singleton.shopData.GetWeaponShopItemByWeapon(newWeapons.ElementAt(weaponIndex).id);
        }

        DailyMissionsDiscountData discountData = weaponItem != null ?
            Singleton.data.dailyDiscounts[weaponItem.id]
                                             : null;

        float discount = discountData != null ? discountData.GetDiscount(lastMission.tier) : 0f;
        // The popup opens only for a found weapon with a positive discount for this tier.
        // Otherwise nothing is shown, but the static flag is already set.
        if (weaponItem != null && discount > 0f) {
            string weaponName = Zenmetor.Localization.Strings.GetString(weaponItem.nameId);
            DailyHuntPopup dailyPopup = DailyHuntPopup.Open();
            dailyPopup.Init(Zenmetor.Localization.Strings.GetString("ONE TIME OFFER"),
                            Zenmetor.Localization.Strings.GetStringFormat(
                                "You did an excellent job with the {0}! We're so impressed we'd like to offer you this weapon at a great discount!",
                                UIUtil.ToNGUIString(Color.yellow) + weaponName + UIUtil.ToNGUIString(Color.white)),
                            weaponItem,
                            Zenmetor.Localization.Strings.GetString("BUY"), UIMainButton.Style.Positive, () => {
                // The price is truncated toward zero. For example, a base price of 999 with a 0.25
                // discount gives (int)749.25 = 749.
                int price = (int)(weaponItem.basePrice * (1f - discount));

                bool buyResult = false;

                if (Singleton.playerInfo.stats.IsEnoughMoney(weaponItem.currency, price)) {
                    buyResult = Singleton.playerInfo.stats.SpendMoney(weaponItem.currency, price, weaponItem.id,
                                                                      weaponItem.GetCategory(), "DEBIT_IN_APP_PURCHASE");
                }

                // The purchase fails both when the funds check fails and when SpendMoney reports
                // failure. Either case shows the not-enough-money prompt for the discounted price.
                if (buyResult == false) {
                    Singleton.nui.ShowNotEnoughMoney(weaponItem.currency, price);
                } else {
                    weaponItem.Give();
                    Singleton.events.onItemPurchased(weaponItem.id);
                    weaponItem.onStateChange();
                    weaponItem.onActualPurchase();
                    dailyPopup.Close();

                    // After a purchase, the counter is decremented, so the next offer's index
                    // calculation picks the preceding candidate.
                    Singleton.statistics.globalStatistics.dailyMissionWeapon--;
                }
            },
                            Zenmetor.Localization.Strings.GetString("NO, THANKS"), UIMainButton.Style.Negative, null,
                            discount);
        }
    }

    private void PromptRateMe() {
    }

    /// <summary>
    /// Returns the weapon plate's backdrop as a viewport rectangle, with x as left, y as bottom, z
    /// as right and w as top, using localScale as the size in pixels. For example, a viewport
    /// position of (0.6, 0.7), scale (256, 128) and a 1280x720 screen give (0.6, 0.522, 0.8, 0.7).
    /// All zeros means there is no backdrop.
    /// </summary>
    public Vector4 GetWeaponPlateWindow() {
        Vector4 plateWindow = new Vector4(0f, 0f, 0f, 0f);
        if (_weaponPlate.back != null) {
            Vector3 pos = Singleton.nui.uiCamera.cachedCamera.WorldToViewportPoint(_weaponPlate.back.transform.position);
            plateWindow.x = pos.x;
            plateWindow.y = pos.y - _weaponPlate.back.transform.localScale.y / UIUtil.ScreenHeight();
            plateWindow.z = plateWindow.x + _weaponPlate.back.transform.localScale.x / UIUtil.ScreenWidth();
            plateWindow.w = pos.y;
        }
        return plateWindow;
    }

    private void OnRateMeAccepted() {
    }

    /// <summary>
    /// Expose the plate and bottom-row buttons to code outside this screen.
    /// </summary>
    public UIMainButton suitUpgradeButton {
        get { return _suitPlate.button1; }
    }

    public UIMainButton weaponUpgradeButton {
        get { return _weaponPlate.button1; }
    }

    public UIMainButton weaponSwapButton {
        get { return _weaponPlate.button2; }
    }

    public UISimpleButton weaponsButton {
        get { return _weaponsButton; }
    }

    public UISimpleButton consumablesButton {
        get { return _consumablesButton; }
    }

    public UISimpleButton costumesButton {
        get { return _costumesButton; }
    }

    public MissionArrowsButton missionsButton {
        get { return _missionsButton; }
    }

    /// <summary>
    /// Clones the whole more-games button object, including its children, and replaces its click
    /// handler. The clone has no parent until the caller sets one.
    /// </summary>
    private GameObject CreateButton(Action onClick) {
        GameObject SimpleButton = (GameObject)Instantiate(_getMoreGamesButton.gameObject);
        var Button = SimpleButton.GetComponent<UISimpleButton>();
        Button.onClick = onClick;
        return SimpleButton;
    }

    /// <summary>
    /// The same cloning as CreateButton, but from any given button.
    /// </summary>
    public static GameObject CopyButton(Action onClick, UISimpleButton SimpleButton) {
        GameObject SimpleButtonCopy = (GameObject)Instantiate(SimpleButton.gameObject);
        var Button = SimpleButtonCopy.GetComponent<UISimpleButton>();
        Button.onClick = onClick;
        return SimpleButtonCopy;
    }

    public static void AssignParent(ref UISimpleButton child, Transform Parent) {
        Util.SetParent(child.transform, Parent);
    }

    /// <summary>
    /// Copies only the local position, so the result matches visually only when both buttons share
    /// a parent.
    /// </summary>
    public static void AlignWithButton(ref UISimpleButton Button, UISimpleButton ButtonTwo) {
        Button.transform.localPosition = ButtonTwo.transform.localPosition;
    }

    public static void DisplaceVertically(ref UISimpleButton Button, float Displacement) {
        Vector3 temp = Button.transform.position;
        temp.y += Displacement;
        Button.transform.localPosition = temp;
    }

    /// <summary>
    /// Stacks the buttons along y by array position. Null or inactive entries are skipped without
    /// taking a slot. The first visible button lands at Displacement - Spacing, and each later
    /// visible one is Spacing higher. Only y changes; x and z are kept.
    /// </summary>
    public static void DisplaceVertically(float Spacing, float Displacement, params UISimpleButton[] Buttons) {
        int Skipped = 0;
        for (int i = 0; i < Buttons.Length; i++) {
            if (Buttons[i] != null && Buttons[i].gameObject.activeSelf) {
                Vector3 temp = Buttons[i].transform.localPosition;
                temp.y = Spacing * (i - Skipped - 1) + Displacement;
                Buttons[i].transform.localPosition = temp;
            } else
                ++ Skipped;
        }
    }

    /// <summary>
    /// Loads the prefab from Resources on first access and keeps the instance alive across scenes.
    /// Later reads return the same object. The setter does nothing.
    /// </summary>
    public static GameObject AndroidAtlas {
        get {
            if (atlas == null) {
                atlas = (GameObject)Instantiate(Resources.Load("AndroidAtlas/AndroidAtlas", typeof(GameObject)));
                DontDestroyOnLoad(atlas);
            }

            return atlas;
        }
        private set { }
    }

    /// <summary>
    /// Replaces any existing press handler with one that calls Pressed on press-down and Released
    /// on release.
    /// </summary>
    public static void ButtonPressLogic(UISimpleButton Button, Action Pressed, Action Released) {
        UISimpleButton b = Button.GetComponent<UISimpleButton>();
        b.onPress = (bool pressed) => {
            if (pressed)
                Pressed();
            else
                Released();
        };
    }

    /// <summary>
    /// Fires only the press-down half of the handler. Nothing is called on release.
    /// </summary>
    public static void ButtonPress(UISimpleButton Button) {
        UISimpleButton b = Button.GetComponent<UISimpleButton>();
        if (b.onPress != null)
            b.onPress(true);
    }

    public static void ButtonClickLogic(UISimpleButton Button, Action OnClick) {
        UISimpleButton b = Button.GetComponent<UISimpleButton>();
        b.onClick = OnClick;
    }

    /// <summary>
    /// Sets the child sprite to the atlas sprite at the given index. The index must be less than
    /// the atlas's sprite list count.
    /// </summary>
    public static void ChangeButtonSprite(ref UISimpleButton Button, int SpriteIndex, String ChildName = "Icon") {
        if (Util.FindChild(Button.gameObject, ChildName).GetComponent<UISprite>() != null)
            Util.FindChild(Button.gameObject, ChildName).GetComponent<UISprite>().spriteName =
                Util.FindChild(Button.gameObject, ChildName).GetComponent<UISprite>().atlas.spriteList[SpriteIndex].
                                                                                                          name;
    }

    public static void SignInSetActive(bool OnOff) {
    }

    /// <summary>
    /// Slides the left and right panels, the button row, the bottom menu and the overlay from where
    /// they are now back to their rest positions over 1 second. The back button snaps back instead
    /// of animating. It then restores the camera, swaps the two robocop buttons, restarts the
    /// countdown and removes the overlay's back action.
    /// </summary>
    public void HideFullRobocop() {
        if (_robocopIsFull == false || _homeOverlay == null) {
            return;
        }

        _robocopIsFull = false;

        _anims.Clear();

        HomeRobocopView roboView = Home.instance.robocopView;

        _anims.Add(_leftObjectsTransform.gameObject.AddComponent<UIAnimationMoveAbsolute>().
                       Setup(_leftObjectsTransform.localPosition, _basePosLeft, 0f, 1f, Interpolators.EasingType.Linear));
        _anims.Add(_rightObjectsTransform.gameObject.AddComponent<UIAnimationMoveAbsolute>().
                       Setup(_rightObjectsTransform.localPosition, _basePosRight, 0f, 1f, Interpolators.EasingType.Linear));
        _anims.Add(_buttonsTransform.gameObject.AddComponent<UIAnimationMoveAbsolute>().
                       Setup(_buttonsTransform.localPosition, _basePosDownButtons, 0f, 1f, Interpolators.EasingType.Linear));
        
        _anims.Add(_bottomMenu.gameObject.AddComponent<UIAnimationMoveAbsolute>().
                   Setup(_bottomMenu.transform.localPosition, _basePosDownOverlay, 0f, 1f, Interpolators.EasingType.Linear));
        _anims.Add(_homeOverlay.gameObject.AddComponent<UIAnimationMoveAbsolute>().
                   Setup(_homeOverlay.transform.localPosition, _basePosHomeOverlay, 0f, 1f, Interpolators.EasingType.Linear));

        if (_backButtonAnimation != null) {
            _backButtonAnimation.Stop();
        }
        
        Util.SetLocalX(_homeOverlay.backButtonTransform, _basePosBackButton.x);
        Util.SetLocalY(_homeOverlay.backButtonTransform, _basePosBackButton.y);
        _anims.Play();

        roboView.SetCameraPos(true);

        _robocopButton.gameObject.SetActive(true);
        _robocopFullButton.gameObject.SetActive(false);

        _timeLeft = roboView.TimeBeforeHideAll;

        _homeOverlay.SetBackButtonAction(null);
    }

    /// <summary>
    /// Slides the same elements to their rest positions plus the view's shifts over 1 second, and
    /// moves the camera. Registering HideFullRobocop as the overlay back action makes the back
    /// button leave the full view. Swapping the buttons makes the screen-sized full button active.
    /// </summary>
    private void ShowFullRobocop() {
        if (_robocopIsFull || _homeOverlay == null) {
            return;
        }

        _robocopIsFull = true;

        _anims.Clear();

        HomeRobocopView roboView = Home.instance.robocopView;

        _anims.Add(_leftObjectsTransform.gameObject.AddComponent<UIAnimationMoveAbsolute>().
                   Setup(_leftObjectsTransform.localPosition, _basePosLeft + roboView.leftShift, 0f, 1f, Interpolators.EasingType.Linear));
        _anims.Add(_rightObjectsTransform.gameObject.AddComponent<UIAnimationMoveAbsolute>().
                   Setup(_rightObjectsTransform.localPosition, _basePosRight + roboView.rightShift, 0f, 1f, Interpolators.EasingType.Linear));
        _anims.Add(_buttonsTransform.gameObject.AddComponent<UIAnimationMoveAbsolute>().
                   Setup(_buttonsTransform.localPosition, _basePosDownButtons + roboView.downShift, 0f, 1f, Interpolators.EasingType.Linear));
        
        _anims.Add(_bottomMenu.gameObject.AddComponent<UIAnimationMoveAbsolute>().
                   Setup(_bottomMenu.transform.localPosition, _basePosDownOverlay + roboView.downShift, 0f, 1f, Interpolators.EasingType.Linear));
        _anims.Add(_homeOverlay.gameObject.AddComponent<UIAnimationMoveAbsolute>().
                   Setup(_homeOverlay.transform.localPosition, _basePosHomeOverlay + roboView.upShift, 0f, 1f, Interpolators.EasingType.Linear));


        _backButtonAnimation = _homeOverlay.backButtonTransform.gameObject.AddComponent<UIAnimationMoveAbsolute>().
                   Setup(new Vector2(_homeOverlay.backButtonTransform.localPosition.x, _homeOverlay.backButtonTransform.localPosition.y) + roboView.upShift, _basePosBackButton - roboView.upShift, 0f, 1f, Interpolators.EasingType.Linear);
        _anims.Add(_backButtonAnimation);

        _homeOverlay.AddBackButtonActionNoSignInUpdate(HideFullRobocop);

        _anims.Play();

        roboView.SetCameraPos(false);

        _robocopButton.gameObject.SetActive(false);
        _robocopFullButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Does nothing if no ShopScreen is active. Otherwise it sets that screen's second light colour
    /// to black.
    /// </summary>
    public void TurnOffShopLights() {
        ShopScreen shopScreen = Singleton.nui.windowManager.FindActiveWindowOfType<ShopScreen>();
        if (shopScreen) {
            shopScreen.SetLight2Color(Color.black);
        }
    }
}
