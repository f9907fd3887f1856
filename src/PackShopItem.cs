/*
 * Defines a bundle shop entry whose contents are looked up in ShopPackData by the entry's id;
 * ownership, DLC locking and combined download state come from those contained items. A special
 * window runs from the player's recorded game start for timerInMinutes; while it lasts a
 * justOnStart pack counts as on sale, and checking the window records its end in overrideEnd. Give
 * hands out every pack entry and reloads the shop screen. SetupShopPlate fills the plate, which
 * uses the same prefab path as weapons, with the pack's price, descriptions and image layout taken
 * from its XML attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using Zenmetor.Localization;

[XmlType("packItem")]
public class PackShopItem : CommonShopItem
{
	/// <summary>
	/// An unset attribute reads as 0, so callers can take .Value without a null check; a zero timer
	/// puts the window end at the game start itself.
	/// </summary>
	public int? timerInMinutes { get { return _timerInMinutes ?? 0; } }
	[XmlAttribute("saleDescription")]
	public string saleDescription = string.Empty;
	[XmlAttribute("timerInMinutes")]
	public int? _timerInMinutes = null;
	[XmlAttribute("description")]
	public string description = string.Empty;
	[XmlAttribute("imagePos")]
	public string imagePos = null;
	[XmlAttribute("imageScale")]
	public string imageScale = null;
	[XmlAttribute("imageColor")]
	public string imageColor = null;
	[XmlAttribute("justOnStart")]
	public bool? _justOnStart = null;
	/// <summary>
	/// Packs without the justOnStart attribute behave as ordinary packs.
	/// </summary>
	public bool justOnStart { get { return _justOnStart ?? false; } }

	public override string GetShopPrefabPath() { return "WeaponShopItemPlate"; }

	public override ShopConfigItem Clone()
	{
		PackShopItem newObject = new PackShopItem();
		Override(newObject);
		return newObject;
	}

	/// <summary>
	/// The argument must be a PackShopItem, since the cast yields null otherwise; each pack field
	/// is passed by reference to OverrideValue after the base fields are handled.
	/// </summary>
	public override void Override(ShopConfigItem other)
	{
		base.Override(other);

		PackShopItem s = other as PackShopItem;
		OverrideValue(ref s._timerInMinutes, this._timerInMinutes);
		OverrideValue(ref s.saleDescription, this.saleDescription);
		OverrideValue(ref s.description, this.description);
		OverrideValue(ref s.imagePos, this.imagePos);
		OverrideValue(ref s.imageScale, this.imageScale);
		OverrideValue(ref s.imageColor, this.imageColor);
		OverrideValue(ref s._justOnStart, this._justOnStart);
	}


	/// <summary>
	/// A justOnStart pack is hidden once its special window has ended; any pack is hidden once
	/// IsBought reports true.
	/// </summary>
	public override bool readyToShow
	{
		get
		{
			return 		!IsBought() &&
				   		(!justOnStart || (justOnStart && IsOnSpecialActive())) &&
						base.readyToShow;
		}
	}

	/// <summary>
	/// Filled on first access and then kept for the life of this instance, so later changes to the
	/// pack data are not picked up.
	/// </summary>
	private List<CommonShopItem> _allItemsInPack = null;
	public List<CommonShopItem> AllItemsInPack
	{
		get
		{
			if( _allItemsInPack == null ) _allItemsInPack = ShopPackData.GetAllCommonItemsInPack(this.id);
			return _allItemsInPack;
		}
	}

	/// <summary>
	/// An empty pack is never locked, because Any returns false on an empty list.
	/// </summary>
	public override bool IsLockedByDLC ()
	{
		return AllItemsInPack.Any(ci => ci.IsLockedByDLC());
	}

	public override void DownloadDLC()
	{
		foreach (CommonShopItem item in AllItemsInPack)
		{
			if (item.IsLockedByDLC())
				item.DownloadDLC();
		}

		base.DownloadDLC();
	}

	/// <summary>
	/// The combined state is the least complete among the items: Failed (not downloaded) beats InProgress,
	/// which beats Downloaded. With no items it reports Downloaded and size 0.
	/// </summary>
	public override DLCHandler.PacksState GetDLCPacksState(out float size, out float loadedSize)
	{
		size = 0;
		loadedSize = 0;

		DLCHandler.PacksState res = DLCHandler.PacksState.Downloaded;
		foreach (CommonShopItem item in AllItemsInPack)
		{
			float itemSize = 0;
			float itemLoaded = 0;
			DLCHandler.PacksState itemState = item.GetDLCPacksState(out itemSize, out itemLoaded);

			// For item states InProgress, Failed, Downloaded the result goes Downloaded →
			// InProgress → Failed → Failed, while size and loadedSize keep summing over every
			// item.
			if (res == DLCHandler.PacksState.Downloaded)
				res = itemState;
			else if (res == DLCHandler.PacksState.InProgress && itemState == DLCHandler.PacksState.Failed )
				res = itemState;

			size += itemSize;
			loadedSize += itemLoaded;
		}

		return res;
	}
	
	/// <summary>
	/// When GetPackById returns null nothing is granted, but the shop screen is still reloaded.
	/// </summary>
	public override void Give()
	{
		List<ShopPackData> packItemsData = ShopPackData.GetPackById(this.id);

		if (packItemsData != null)
		{
			for (int i = 0; i < packItemsData.Count; ++i)
			{
				ShopPackData data = packItemsData[i];
				ShopPackData.GivePackItem( packItemsData[i] );
			}
		}

		Singleton.nui.ReloadShopScreen();
	}

	/// <summary>
	/// Example: game start 10:00 and a 90-minute timer give an end of 11:30; at 11:00 overrideEnd
	/// is set to 11:30 before the base setup runs, and at 12:00 it is left unchanged.
	/// </summary>
	public override void SetupShopPlate(BaseShopItemPlate plate_)
	{
		DateTime gameStartTime = Singleton.playerInfo.statistics.startGameTime;
		DateTime endSaleTimer = gameStartTime.AddMinutes(timerInMinutes.Value);
		if( endSaleTimer > DateTime.Now )
		{
			overrideEnd = endSaleTimer;
		}

		base.SetupShopPlate(plate_);

		// The plate must be a CommonShopItemPlate. The hard price label is written only when a
		// prices block exists, and the soft label is always cleared.
		CommonShopItemPlate plate = plate_ as CommonShopItemPlate;
		if(plate.pricesBlock != null)
		{
			plate.priceHardLabel.text = UIUtil.FormatCurrencyString (this.price, this.currency, true);
		}
		plate.priceSoftLabel.text = string.Empty;

		plate.statusLabel.text = Strings.GetString("SPECIAL!");
		plate.SetStatusBackRed( true );

		plate.tempBlock.SetActive(false);
		plate.SetTier(-1);

		plate.SetPower (false, 0, 0);
		// The sale text is formatted with saleDiscount only while the pack is on sale; the main
		// description receives the item count as {0}, so "{0} items" shows "3 items" for a
		// three-item pack.
		plate.SetDescriptions(IsOnSale() ? Strings.GetStringFormat(this.saleDescription, this.saleDiscount) : string.Empty,
		                      Strings.GetStringFormat(this.description, AllItemsInPack.Count));
		// Both vectors are parsed up front, but each is used only when its string is non-empty:
		// both present give a full resize with offset, scale alone passes true and position alone
		// passes false as the third argument.
		Vector3 pos = Util.StringToVector(imagePos);
		Vector3 scale = Util.StringToVector(imageScale);
		
		if( string.IsNullOrEmpty(imagePos) == false && string.IsNullOrEmpty(imageScale) == false )
		{
			plate.ChangeTextureSize(scale.x, scale.y, pos.x, pos.y);
		}

		else if( string.IsNullOrEmpty(imageScale) == false )
		{
			plate.ChangeTextureSize(scale.x, scale.y, true);
		}
		else if( string.IsNullOrEmpty(imagePos) == false )
		{
			plate.ChangeTextureSize(pos.x, pos.y, false);
		}
		if(string.IsNullOrEmpty(imageColor) == false)
		{
			plate.ChangeTextureColor(Util.RGBAFromString(imageColor));
		}


	}

	/// <summary>
	/// Querying this property also writes overrideEnd, so readyToShow and IsOnSale change that
	/// field as a side effect whenever the window is open.
	/// </summary>
	public bool IsOnSpecialActive()
	{
		DateTime gameStartTime = Singleton.playerInfo.statistics.startGameTime;
		DateTime endSaleTimer = gameStartTime.AddMinutes(timerInMinutes.Value);
		if( endSaleTimer > DateTime.Now )
		{
			overrideEnd = endSaleTimer;
			return true;
		}
		return false;
	}

	public override bool IsOnSale()
	{
		return (justOnStart && IsOnSpecialActive()) || base.IsOnSale();
	}

	/// <summary>
	/// An empty pack never counts as bought. Otherwise every item must be bought or be a
	/// ConsumableShopItem, so a pack made only of consumables reports bought.
	/// </summary>
	public override bool IsBought()
	{
		if( AllItemsInPack.Count == 0 )
			return false;

		bool result = true;
		for( int i=0; i<AllItemsInPack.Count; i++ )
			result = result && ((AllItemsInPack[i].IsBought()|| AllItemsInPack[i] is ConsumableShopItem));

		return result;
	}

	public override void Check () {}
}
