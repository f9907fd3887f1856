/*
 * Shows the hard-currency shop as a horizontal, draggable row of purchase plates built from the
 * "iaps" shop group, and can glide to a suggested plate. Open records how much currency the player
 * is short of. OnActivate subscribes to currency, purchase and IAP-validation events and calls
 * Populate, which rebuilds the plates; during that, AddItem picks the first plate whose amount
 * exceeds the shortfall. Update then scrolls the panel until that plate sits at the viewport's
 * horizontal centre. OnDeactivate drops the subscriptions and removes the plates.
 */
using UnityEngine;
using System.Collections.Generic;
using Zenmetor.Localization;

public class BankPopup : NUIPopup
{
	UISprite _back;
	UIMainButton _freeGoldButton;
	UIMainButton _watchVideoButton;
	UIBaseButton _closeButton;
	UIGrid _shopGrid;
	UIDraggablePanel _dragPanel;
	UILabel _hcLabel;
	/// <summary>
	/// Static so the static Open can set it before the window opens; OnActivate and AddItem read
	/// it.
	/// </summary>
	static int _needMoneyCount = 0;
	List<NUIElement> _shopItems = new List<NUIElement>();

	bool _scrollToSelectedPlate;
	NUIElement _selectedPlate;
	
	public static BankPopup Open(int count)
	{
		// Example: asking for 150 while holding 100 gives 50. If the player already has enough,
		// the value is zero or negative and no auto-scroll is requested.
		_needMoneyCount = count - Singleton.playerInfo.stats.hardCurrency;

		return NUIWindow.Open<BankPopup>();
	}
	
	void Awake()
	{
		GetComponent<UIMainButton>(ref _freeGoldButton, "FreeGoldButton");
		GetComponent<UIMainButton>(ref _watchVideoButton, "WatchVideoButton");
		GetComponent<UIBaseButton>(ref _closeButton, "Right/CloseButton");
		GetComponent<UIDraggablePanel>(ref _dragPanel, "Items/List");
		GetComponent<UIGrid>(ref _shopGrid, "Items/List/Grid");
		GetComponent<UISprite>(ref _back, "Back");
		GetComponent<UILabel>(ref _hcLabel, "HCLabel");

		_closeButton.onClick += Close;
		_freeGoldButton.onClick += OnFreeGoldButton;
		_watchVideoButton.onClick += OnAdColonyButtonClick;

		// The background spans the screen minus 100 units. The list's clip range is then centred
		// at zero and made as wide as that background, keeping its height (w).
		UIUtil.SetWidth(_back, UIUtil.ScreenWidth() - 100f);

		Vector4 clip = _dragPanel.GetComponent<UIPanel>().clipRange;
		_dragPanel.GetComponent<UIPanel>().clipRange = new Vector4(0f, 0f, UIUtil.GetWidth(_back), clip.w);
	}

	void Start()
	{
		_watchVideoButton.label1.text = Strings.GetString("WATCH A VIDEO");
		_watchVideoButton.label2.text = Strings.GetStringFormat("GET {0} FREE!", UIUtil.FormatHcCurrencyString(1, true) + UIUtil.ToNGUIString(Color.white));

		_freeGoldButton.SetStyle(UIMainButton.Style.Misc);
		_freeGoldButton.label1.text = Strings.GetString("GET MORE");
		_freeGoldButton.label2.text = Strings.GetStringFormat("FREE {0}!", string.Format("{0}{1}{2}", UIUtil.ToNGUIString(UIUtil.HcColor), UIUtil.HcSymbol, UIUtil.ToNGUIString(Color.white)));

        _watchVideoButton.gameObject.SetActive(false);

        _freeGoldButton.gameObject.SetActive(false);
	}

	protected override void OnActivate()
	{
        App.NoNetworkWarningWasShown = false;

		Singleton.events.onSoftCurrencyChanged += OnStatsChange;
		Singleton.events.onHardCurrencyChanged += OnStatsChange;
		Singleton.events.onIapPurchased += OnIAPPurchased;

		// Reset before Populate so AddItem can choose a fresh suggestion.
		_selectedPlate = null;

		Singleton.shopData.onIAPsValidationUpdated += Populate;

		// Places the balance label over the home overlay's currency label, at local z of -1.
		UILabel hcLabel = Singleton.nui.windowManager.FindActiveWindowOfType<HomeOverlay>().hcLabel;
		_hcLabel.cachedTransform.position = hcLabel.cachedTransform.position;
		Util.SetLocalZ(_hcLabel.cachedTransform, -1f);
		UpdatePlayerInfo();
		Populate();

		if(QualitySetter.PlayHavenEnabled) {
			AAds.PlayHaven.Show("bank_launch");
		}

        // When the player is short and no plate's amount exceeded the shortfall, the last plate
        // added is suggested. Update performs the scroll.
        if (_needMoneyCount > 0 && _shopItems != null && _shopItems.Count > 0) {
			if (_selectedPlate == null)
			{
				_selectedPlate = _shopItems[_shopItems.Count - 1];
			}
			
			_scrollToSelectedPlate = true;
		}
		
		base.OnActivate();
	}
	
	public void RefreshVideoButtonState()
	{
		bool isNetwork = App.Instance.GetNetworkReachability() != NetworkReachability.NotReachable;
		_watchVideoButton.gameObject.SetActive(false);
		_freeGoldButton.gameObject.transform.position = Util.SetX(_freeGoldButton.gameObject.transform, 0f).position;
	}

	protected override void OnDeactivate()
	{
		if (Singleton.Exists())
		{
			Singleton.events.onSoftCurrencyChanged -= OnStatsChange;
			Singleton.events.onHardCurrencyChanged -= OnStatsChange;
			Singleton.events.onIapPurchased -= OnIAPPurchased;
		}
		Singleton.shopData.onIAPsValidationUpdated -= Populate;

		Clear();
	}
	
	public void OnIAPPurchased(bool isHC, int count, decimal price)
	{
		Populate();
	}

	void Populate()
	{
		// Clearing first stops repeated calls from purchases and validation updates from stacking
		// duplicate plates.
		Clear();

		foreach (ShopConfigGroup.Reference rItem in Singleton.shopData.shopConfig.FindGroup("iaps").itemRefs)
		{
            if(rItem.item.readyToShow)
			{
			
				AddItem(rItem.item as BaseShopItem);
			}
		}

		// Layout and scroll bounds are refreshed only after every plate exists, so they cover the
		// full row.
		_dragPanel.GetComponent<UIPanel>().Refresh();
		_shopGrid.Reposition();

		_dragPanel.ResetPosition();
	}
	
	void AddItem(BaseShopItem item)
	{
		IAPShopItem iapItem = item as IAPShopItem;
		BaseShopItemPlate itemPlate = AttachElement<BaseShopItemPlate>("Plates/" + item.prefab, _shopGrid.transform);
		itemPlate.Init(item);
		itemPlate.onClick = (BaseShopItem i) =>
		{
			i.Purchase();

			Zenmetor.SoundManager.ISoundEffect PurchasedEffect = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("menu_upgrade_purchased");
			if(PurchasedEffect!=null) {
				PurchasedEffect.Play();
				PurchasedEffect.Dispose();
			}
		};
		
		_shopItems.Add(itemPlate);

		// The comparison is strict. With a shortfall of 50, a 50-unit pack is skipped and the
		// first later plate above 50 is chosen; once a plate is set, later plates don't replace
		// it.
		if (iapItem._amount > _needMoneyCount && _selectedPlate == null)
		{
			_selectedPlate = itemPlate;
		}
	}

	private void Clear()
	{
		_shopItems.ForEach ((NUIElement e) => { e.Remove(); });
		_shopItems.Clear ();
	}

	private void UpdatePlayerInfo()
	{
		StatsSave.Controller stats = Singleton.playerInfo.stats;
		_hcLabel.text = UIUtil.FormatHcCurrencyString (stats.hardCurrency, true);
	}

	private void OnStatsChange(int before, int now)
	{
		UpdatePlayerInfo();
	}

	void OnFreeGoldButton()
	{
		if (App.Instance)
		{
            App.Instance.GetFreeGold();
		}
	}

	void OnAdColonyButtonClick()
	{
		InfoPopup popup = InfoPopup.Open();
		popup.Init(Strings.GetString("VideoAds"), Strings.GetString("Sorry, this service is not ready.\nPlease try again later."));
		popup.AddButton(Strings.GetString("Ok"));
	}

	void Update()
	{
		if (_selectedPlate != null && _scrollToSelectedPlate)
		{
			// Horizontal drag momentum above 0.005 means the user is scrolling, so the auto-scroll
			// stops for good.
			float speed = Mathf.Abs(_dragPanel.currentMomentum.x);
			if (speed > 0.005f)
			{
				_scrollToSelectedPlate = false;
			}
			else
			{
				Vector3 plateWorldPosition = Singleton.nui.uiCamera.cachedCamera.WorldToViewportPoint(_selectedPlate.transform.position);
				
				// o is the plate's viewport offset from centre, roughly -0.5 to 0.5. Times screen
				// width it becomes a distance, e.g. 0.25 on a 1920-wide screen is 480.
				float o = plateWorldPosition.x - 0.5f;
				float absolutePlateOffset = Mathf.Abs(o * UIUtil.ScreenWidth());
				
				// The speed factor eases with distance; its input saturates at 1 once |o| reaches
				// about 0.77.
				float weight = Interpolators.cubicOut(Mathf.Clamp01(Mathf.Abs(o) * 1.3f), 40f, 4960f, 1f);
				
				// Moves opposite to the offset so the plate travels toward centre. Frame time is
				// capped at 0.1 s so a slow frame can't jump far, and the step is clamped to the
				// remaining distance.
				_dragPanel.MoveRelative(new Vector3(Mathf.Clamp(-Mathf.Sign(o) * Mathf.Min(Time.deltaTime, 0.1f) * weight, -absolutePlateOffset, absolutePlateOffset), 0, 0));
				
				// If the move pushed content past the panel limits, it is pulled back and
				// scrolling ends, since the plate can't reach centre.
				Vector3 constraint = _dragPanel.GetComponent<UIPanel>().CalculateConstrainOffset((Vector2)_dragPanel.bounds.min, (Vector2)_dragPanel.bounds.max);
				
				if (constraint.x != 0)
				{
					_dragPanel.MoveRelative(constraint);
					_scrollToSelectedPlate = false;
				}
				
				// Within 1% of the viewport width from centre counts as arrived.
				if (Mathf.Abs(o) < 0.01f)
				{
					_scrollToSelectedPlate = false;
				}
			}
		}
	}
}
