using System;
using System.Xml.Serialization;

/// <summary>
/// A pack of currency sold for real money through the store channel's billing. The channel sells
/// at the configured price, so a current item is available at once. The billing answers through
/// App's purchase callback, which delivers the item or reports the failure.
/// </summary>
[XmlType("iapItem")]
public class IAPShopItem : BaseShopItem
{
	public enum State
	{
		Undefined,
		AvailableForPurchase,
		UnavailableForPurchase
	}

	[XmlAttribute("productId")]
	public string productId;
	[XmlAttribute("defaultPrice")]
	public float? _defaultPrice;
	[XmlAttribute("currency")]
	public string currency;
	[XmlAttribute("amount")]
	public int? _amount;
	[XmlAttribute("bonusPercent")]
	public int? bonusPercent;
	[XmlAttribute("discountPercent")]
	public int? discountPercent;
	[XmlAttribute("mostPopular")]
	public bool? _mostPopular;
	[XmlAttribute("availableOnlyIfFirst")]
	public bool? _availableOnlyIfFirst;

	public IAPShopItem()
	{
		prefab = "IAPShopItemPlate";
	}

	public State state { get; private set; }

	public float defaultPrice { get { return _defaultPrice ?? 0f; } }
	public int amount { get { return _amount ?? 0; } }
	public bool mostPopular { get { return _mostPopular ?? false; } }
	// A first-purchase offer, gone once the player has paid for anything.
	public bool availableOnlyIfFirst { get { return _availableOnlyIfFirst ?? false; } }

	public override bool readyToShow
	{
		get
		{
			return base.readyToShow && state == State.AvailableForPurchase &&
				(!availableOnlyIfFirst || !Singleton.playerInfo.stats.IsDonator());
		}
	}

	public override void RefreshState()
	{
		state = base.readyToShow ? State.AvailableForPurchase : State.Undefined;
	}

	public float GetPrice() { return defaultPrice; }

	public string GetPriceAsString() { return string.Format("${0:0.00}", defaultPrice); }

	public bool IsOnSale()
	{
		return discountPercent > 0 && (overrideEnd == null || overrideTimeLeft > TimeSpan.Zero);
	}

	int priceInCents { get { return (int)(defaultPrice * 100); } }

	// Asks the billing for the product and waits behind the wait popup; App.buyItem is the item
	// its callback answers for.
	public override void Purchase()
	{
		GameAnalytics.LogIAPPurchaseClicked(productId, priceInCents, productId, currency);
		App.buyItem = this;
		IAPBuyPopup.Open().Init(this);
	}

	public void Deliver()
	{
		Singleton.playerInfo.stats.EarnMoney(currency, amount, "IAP", productId, "CREDIT_GC_PURCHASE");
		Singleton.events.onIapPurchased(currency == "hard", amount, (decimal)defaultPrice);
	}

	public void OnPurchaseFailed()
	{
		GameAnalytics.LogIAPPurchaseFailed(productId, priceInCents, "Failed", productId, currency);
	}

	public void OnPurchaseCanceled()
	{
		GameAnalytics.LogIAPCancelClicked(productId, priceInCents, productId, currency);
	}

	public override ShopConfigItem Clone()
	{
		IAPShopItem newObject = new IAPShopItem();
		Override(newObject);
		return newObject;
	}

	public override void Override(ShopConfigItem other)
	{
		base.Override(other);

		IAPShopItem s = other as IAPShopItem;
		OverrideValue(ref s.productId, productId);
		OverrideValue(ref s._defaultPrice, _defaultPrice);
		OverrideValue(ref s.currency, currency);
		OverrideValue(ref s._amount, _amount);
		OverrideValue(ref s.bonusPercent, bonusPercent);
		OverrideValue(ref s.discountPercent, discountPercent);
		OverrideValue(ref s._mostPopular, _mostPopular);
		OverrideValue(ref s._availableOnlyIfFirst, _availableOnlyIfFirst);
	}
}
