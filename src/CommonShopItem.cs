using System;
using System.Xml.Serialization;
using UnityEngine;
using Zenmetor.Localization;

/// <summary>
/// An item bought with the game's currencies: a price in one currency and optionally a second
/// price in another. A sale discount lowers the first price; a sale set by a timed store override
/// ends with its window. Items show from their unlock level on.
/// </summary>
public abstract class CommonShopItem : BaseShopItem
{
	[XmlAttribute("currency")]
	public string currency;
	[XmlAttribute("price")]
	public int? _price;
	[XmlAttribute("currency2")]
	public string currency2;
	[XmlAttribute("price2")]
	public int? _price2;
	[XmlAttribute("saleDiscount")]
	public int? saleDiscount;
	[XmlAttribute("unlockLevel")]
	public int? _unlockLevel;

	public Action onStateChange = delegate { };
	// Only a real purchase, not an item handed out by a pack or a box.
	public Action onActualPurchase = delegate { };

	public string name { get { return Strings.GetString(nameId); } }

	public int basePrice { get { return _price ?? 0; } }

	// Example: 1000 at a 25% discount costs 750.
	public int salePrice { get { return Mathf.RoundToInt(basePrice * (100 - (saleDiscount ?? 0)) / 100f); } }

	public int price { get { return IsOnSale() ? salePrice : basePrice; } }

	public int price2 { get { return _price2 ?? 0; } }

	public int unlockLevel { get { return _unlockLevel ?? 0; } }

	public bool isSaleWithTimer { get { return overrideEnd != null; } }

	public virtual int selectionPriority { get { return 1; } }

	public override bool readyToShow
	{
		get { return base.readyToShow && Singleton.playerInfo.stats.level >= unlockLevel; }
	}

	public virtual bool IsOnSale()
	{
		return saleDiscount > 0 && (overrideEnd == null || overrideTimeLeft > TimeSpan.Zero);
	}

	public bool IsDefaultPriceAvailable() { return !string.IsNullOrEmpty(currency); }

	public bool IsSecondPriceAvailable() { return !string.IsNullOrEmpty(currency2); }

	public virtual bool CanBeBought() { return readyToShow && (IsDefaultPriceAvailable() || IsSecondPriceAvailable()); }

	public virtual bool IsBought() { return false; }

	public virtual bool IsEquipped() { return false; }

	public virtual bool CanBeEquipped() { return false; }

	public virtual bool CanBeUpgraded() { return false; }

	public virtual void Equip() {}

	// Hands the item to the player, without any payment.
	public abstract void Give();

	public virtual void Check() {}

	public virtual string GetShopDescription() { return string.Empty; }

	public virtual string GetUpgradeTreeId() { return null; }

	public virtual string GetUpgradeTreeEntity() { return null; }

	public ShopConfigGroup GetShopGroup() { return Singleton.shopData.FindGroupWithItem(this); }

	public string GetCategory()
	{
		ShopConfigGroup group = GetShopGroup();
		return group != null ? group.id : string.Empty;
	}

	public override void Purchase() { Buy(currency, price); }

	public virtual void PurchaseForSecondPrice() { Buy(currency2, price2); }

	// Pays from the player's balance and gives the item; a price past the balance opens the
	// not-enough-money popup and nothing changes.
	void Buy(string payCurrency, int payPrice)
	{
		if (!Singleton.playerInfo.stats.SpendMoney(payCurrency, payPrice, id, GetCategory()))
		{
			Singleton.nui.ShowNotEnoughMoney(payCurrency, payPrice);
			return;
		}
		Give();
		Singleton.events.onItemPurchased(id);
		onStateChange();
		onActualPurchase();
	}

	public override void RefreshState() { onStateChange(); }

	public virtual bool IsLockedByDLC() { return false; }

	// Overrides start their packs' download first; the shop data then watches the item until it
	// is unlocked.
	public virtual void DownloadDLC()
	{
		Singleton.shopData.RegisterDLCDownloadingStart(this);
	}

	public virtual DLCHandler.PacksState GetDLCPacksState(out float size, out float loadedSize)
	{
		size = 0;
		loadedSize = 0;
		return DLCHandler.PacksState.Downloaded;
	}

	// Fills the plate's name and prices; an item on sale is marked with its discount.
	public virtual void SetupShopPlate(BaseShopItemPlate plate_)
	{
		CommonShopItemPlate plate = plate_ as CommonShopItemPlate;

		plate.nameLabel.text = name;
		plate.priceHardLabel.text = IsDefaultPriceAvailable() && !IsBought() ? UIUtil.FormatCurrencyString(price, currency, true) : string.Empty;
		plate.priceSoftLabel.text = IsSecondPriceAvailable() && !IsBought() ? UIUtil.FormatCurrencyString(price2, currency2, true) : string.Empty;
		plate.statusLabel.text = IsOnSale() ? Strings.GetStringFormat("{0}% OFF", saleDiscount) : string.Empty;
		plate.SetStatusBackRed(IsOnSale());
		plate.alternativeLabel.text = string.Empty;
		plate.tempBlock.SetActive(false);
		plate.SetTier(-1);
		plate.SetPower(false, 0, 0);
		plate.SetDescriptions(string.Empty, string.Empty);
	}

	public override void Override(ShopConfigItem other)
	{
		base.Override(other);

		CommonShopItem s = other as CommonShopItem;
		OverrideValue(ref s.currency, currency);
		OverrideValue(ref s._price, _price);
		OverrideValue(ref s.currency2, currency2);
		OverrideValue(ref s._price2, _price2);
		OverrideValue(ref s.saleDiscount, saleDiscount);
		OverrideValue(ref s._unlockLevel, _unlockLevel);
	}
}
