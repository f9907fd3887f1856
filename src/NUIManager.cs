using System;
using UnityEngine;
using Zenmetor.Localization;

/// <summary>
/// The user interface service (Singleton.nui): the UI camera that holds every window, the window
/// manager, the shared colours and effects, the screen fader, and the ways into the game's screens
/// and common popups. Each level load fades the screen in; a mission's level gets the HUD (the home
/// level's Home opens the home screen itself).
/// </summary>
public class NUIManager : MonoBehaviour
{
	public NUIWindowManager windowManager { get; private set; }
	public UICamera uiCamera { get; private set; }
	public NUIFader fader { get; private set; }
	public UIColors colors { get; private set; }
	public NUIEffectsManager effectsManager { get; private set; }

	public NUIScreen screen
	{
		get { return windowManager.screen; }
	}

	/// <summary>
	/// The HUD in a mission (null elsewhere). It is opened when the mission's level has loaded, or
	/// at once if the level's objects ask for it before.
	/// </summary>
	public HudScreen hud
	{
		get
		{
			HudScreen hudScreen = windowManager.FindActiveWindowOfType<HudScreen>();
			if (hudScreen == null && Loader.IsGameScene()) hudScreen = NUIWindow.Open<HudScreen>();
			return hudScreen;
		}
	}

	void Awake()
	{
		GameObject ui = new GameObject("UI");
		ui.transform.SetParent(transform, false);
		Camera camera = ui.AddComponent<Camera>();
		camera.orthographic = true;
		// As the UI library's root does, the screen's height is two units of the world.
		ui.transform.localScale = Vector3.one * (2f / UIUtil.ScreenHeight());
		camera.orthographicSize = 1f;
		uiCamera = ui.AddComponent<UICamera>();
		fader = ui.AddComponent<NUIFader>();
		windowManager = new NUIWindowManager(ui.transform);
		colors = new UIColors();
		effectsManager = new NUIEffectsManager();
	}

	void Start()
	{
		Singleton.loader.onLevelLoaded += OnLevelLoaded;
	}

	void OnLevelLoaded(string level)
	{
		fader.FadeIn();
		if (Loader.IsGameScene() && windowManager.FindActiveWindowOfType<HudScreen>() == null) NUIWindow.Open<HudScreen>();
	}

	public int GetActivePopupsCount()
	{
		return windowManager.GetActiveWindowsCount(w => w is NUIPopup);
	}

	public void OpenHomeScreen()
	{
		HomeScreen.Open();
	}

	public void OpenMissionsScreen()
	{
		SetBackButtonAction(NUIWindow.Open<MissionsScreen>(), OpenHomeScreen);
	}

	/// <summary>
	/// The shop starts on the weapon types; picking one lists its weapons.
	/// </summary>
	public void OpenShopScreenWeapons()
	{
		ShopScreen shop = ShopScreen.Open();
		shop.PopulateWithWeaponTypes();
		shop.SetBackButtonAction(OpenHomeScreen);
	}

	public void OpenShopScreenCostumes()
	{
		OpenShopScreenAndSelectItem("costumes", string.Empty, OpenHomeScreen);
	}

	public void OpenShopScreenItems()
	{
		OpenShopScreenAndSelectItem("consumables", string.Empty, OpenHomeScreen);
	}

	public void OpenShopScreenLastGroup()
	{
		OpenShopScreenAndSelectItem(ShopScreen.lastGroupName, string.Empty, OpenHomeScreen);
	}

	public void OpenShopScreenAndSelectItem(string groupId, string itemId, Action backAction)
	{
		ShopScreen shop = ShopScreen.Open();
		shop.Populate(groupId, itemId);
		shop.SetBackButtonAction(backAction);
	}

	/// <summary>
	/// Rebuilds the shop's list if the shop is open, e.g. after a pack's content changed.
	/// </summary>
	public void ReloadShopScreen()
	{
		ShopScreen shop = windowManager.FindActiveWindowOfType<ShopScreen>();
		if (shop != null) shop.Refresh();
	}

	public void OpenUpgradeScreen(WeaponShopItem item, Action backAction)
	{
		UpgradeScreen upgrade = UpgradeScreen.Open();
		upgrade.OpenTree(item);
		upgrade.SetBackButtonAction(backAction);
	}

	public void OpenUpgradeScreen(CostumeShopItem item, Action backAction)
	{
		UpgradeScreen upgrade = UpgradeScreen.Open();
		upgrade.OpenTree(item);
		upgrade.SetBackButtonAction(backAction);
	}

	public void OpenUpgradeScreenForCurrentWeapon(Action backAction)
	{
		string weapon = Singleton.playerInfo.weapons.GetEquippedWeapon();
		OpenUpgradeScreen(Singleton.shopData.GetWeaponShopItemByWeapon(weapon), backAction);
	}

	/// <summary>
	/// Without a back action the back button leads home.
	/// </summary>
	public void OpenStatsUpgradeScreen(Action backAction = null)
	{
		UpgradeScreen upgrade = UpgradeScreen.Open();
		upgrade.OpenStatsTree();
		upgrade.SetBackButtonAction(backAction ?? OpenHomeScreen);
	}

	public void ShowPausePopup()
	{
		NUIWindow.Open<PausePopup>();
	}

	/// <summary>
	/// Short of hard currency the bank opens at the missing amount; short of anything else the
	/// player is told what is missing.
	/// </summary>
	public void ShowNotEnoughMoney(string currency, int amount)
	{
		if (currency == "hard")
		{
			BankPopup.Open(amount);
			return;
		}
		ShowInfoPopup(Strings.GetString("NOT ENOUGH FUNDS"), Strings.GetStringFormat("You need {0} for this.", UIUtil.FormatCurrencyString(amount, currency, true) + UIUtil.ToNGUIString(Color.white)));
	}

	public void ShowInfoPopup(string text)
	{
		ShowInfoPopup(string.Empty, text);
	}

	public void ShowInfoPopup(string title, string text)
	{
		InfoPopup popup = InfoPopup.Open();
		popup.Init(title, text);
		popup.AddButton(Strings.GetString("OK"));
	}

	public void ShowIAPFailedPopup()
	{
		ShowInfoPopup(Strings.GetString("PURCHASE FAILED"), Strings.GetString("The purchase could not be completed. Please try again later."));
	}

	public void ShowIAPCanceledPopup()
	{
		ShowInfoPopup(Strings.GetString("PURCHASE CANCELED"), Strings.GetString("The purchase was canceled."));
	}

	static void SetBackButtonAction(NUIWindow window, Action action)
	{
		BaseHomeScreen screen = window as BaseHomeScreen;
		if (screen != null) screen.SetBackButtonAction(action);
	}
}
