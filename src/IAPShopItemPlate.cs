/*
 * Shows one in-app purchase offer on a shop plate and keeps it in step with the item's purchase
 * state. Init stores the item, may hide the plate for some product and channel combinations, then
 * loads the icon and fills the labels. Each frame, Update turns the loading indicator and calls
 * UpdateState. UpdateState shows the loading overlay or refreshes the labels, but only when the
 * item's state has changed.
 */
using Zenmetor.Localization;
using UnityEngine;
public class IAPShopItemPlate : BaseShopItemPlate {
	
	IAPShopItem _item;
	
	/// <summary>
	/// The price and bonus texts live on the button's two labels, so _button must be assigned in
	/// Awake before either is read.
	/// </summary>
	UILabel _priceLabel { get { return _button.label1; } }
	UILabel _bonusLabel { get { return _button.label2; } }
	UILabel _countLabel;
	UITexture _icon;
	UILabel _cornerBadgeLabel;
	UILabel _topBadgeLabel;
	
	bool _isLoading;
	UITexture _loadingFade;
	UITexture _loadingCircle;
	
	/// <summary>
	/// The last state UpdateState acted on, compared each frame so the work runs only on a change.
	/// </summary>
	IAPShopItem.State _cachedState;
		
	UIMainButton _button;
	
	/// <summary>
	/// True until the first Update, so the starting state is applied even when it equals the
	/// default _cachedState.
	/// </summary>
	bool _forceUpdate = true;

	protected override void Awake () {
		base.Awake ();
		GetComponent<UILabel> (ref _countLabel, "CountLabel");
		GetComponent<UITexture> (ref _icon, "Icon");
		GetComponent<UILabel> (ref _cornerBadgeLabel, "BadgeCorner/Label");
		GetComponent<UILabel> (ref _topBadgeLabel, "BadgeTop/Label");
		GetComponent<UITexture> (ref _loadingFade, "LoadingFade");
		GetComponent<UITexture> (ref _loadingCircle, "LoadingCircle");
		
		_button = GetComponent<UIMainButton>();
		
		// Clicks pass the item stored by Init, so a click before Init sends null.
		_button.onClick += () => {
			if (onClick != null) {
				onClick(_item);
			}
		};
		
		_cornerBadgeLabel.text = Strings.GetString("MOST\nPOPULAR!");
	}
	
	void Start(){
	}

	public override void Init (BaseShopItem item) {
		_item = item as IAPShopItem;
		
		// Matching plates are deactivated and return before the icon and labels are filled.
		if (_item.productId.Equals ("com.zenmetor.robocop.hc_1") && App.hc1_pay == 1) {

			gameObject.SetActive (false);
			return;
		}
		if (_item.productId.Equals ("com.zenmetor.robocop.hc_9") || _item.productId.Equals ("com.zenmetor.robocop.hc_10")) {
			// if ddby or sony or LeNovo, 
			if (AGlucnTools.Settings.GetChannel () == GlucnChannelType.GlucnCNDDBY ||
				AGlucnTools.Settings.GetChannel () == GlucnChannelType.GlucnCNSony ||
				AGlucnTools.Settings.GetChannel () == GlucnChannelType.GlucnCNLeNovo || 
				AGlucnTools.Settings.GetChannel () == GlucnChannelType.GlucnCNYinLu) {
				gameObject.SetActive (false);
				return;
			}
		}
		_icon.mainTexture = Util.LoadFromResourcesOrBundles<Texture>("Assets/UI/Shop/Textures/Bundles",_item.image);
		UpdateData();
	}

	
	void ShowLoading () {
		_isLoading = true;
		_loadingFade.gameObject.SetActive(true);
		_loadingCircle.gameObject.SetActive(true);
		// HideLoading leaves this text in place; the price comes back only when UpdateData runs
		// afterwards.
		_priceLabel.text = Strings.GetString("Loading...");
	}

	void HideLoading () {
		_isLoading = false;
		_loadingFade.gameObject.SetActive(false);
		_loadingCircle.gameObject.SetActive(false);
	}
	
	void UpdateData () {
		_countLabel.text = UIUtil.FormatCurrencyString(_item.amount, _item.currency);
		
		_priceLabel.text = _item.GetPriceAsString();
		
		_bonusLabel.text = _item.bonusPercent > 0 ? Strings.GetStringFormat("{0}% MORE FREE", _item.bonusPercent) : string.Empty;
		
		bool hasBadge = _item.mostPopular || _item.availableOnlyIfFirst;
		
		_cornerBadgeLabel.cachedTransform.parent.gameObject.SetActive(hasBadge);
		
		// это чтоб текст "одной монеткой 100 монеток" был по левей границе кнопки
		Util.SetLocalX(_countLabel.cachedTransform, hasBadge ? 100 : 0);
		
		// When both flags are set, mostPopular wins.
		_cornerBadgeLabel.text = Strings.GetString(_item.mostPopular ? "MOST POPULAR" :
			(_item.availableOnlyIfFirst) ? "ONE TIME OFFER" : string.Empty);
		
		bool hasDiscount = _item.discountPercent > 0;
		
		_topBadgeLabel.cachedTransform.parent.gameObject.SetActive(hasDiscount);
		if (hasDiscount) {
			_topBadgeLabel.text = Strings.GetStringFormat("{0}% OFF", _item.discountPercent);
		}
	}
	
	void UpdateState (bool force) {
		
		if (_item == null) {
			return;
		}
		
		if (_cachedState == _item.state && !force) {
			return;
		}
		
		_cachedState = _item.state;
		
		switch (_cachedState) {
		
		case IAPShopItem.State.AvailableForPurchase:
			HideLoading();
			UpdateData();
			break;
		
		// Undefined and UnavailableForPurchase both keep the loading overlay up.
		case IAPShopItem.State.Undefined:
			ShowLoading();
			break;
		
		case IAPShopItem.State.UnavailableForPurchase:
			ShowLoading();
			break;
		}	
	}
	
	void Update () {
		if (_loadingCircle.gameObject.activeSelf) {
			// Turns in 30-degree steps, 12 steps per unit of gameTime: at gameTime 0.25 the step
			// is (int)3, giving -90 degrees.
			_loadingCircle.cachedTransform.localRotation = Quaternion.Euler(0, 0, - ((int) (TimeControl.gameTime * 360/30))*30);
		}
		
		UpdateState(_forceUpdate);
		_forceUpdate = false;
	}
}
