/*
 * Sells a suit: buying gives it and puts it on. The checks for buying, wearing and upgrading read
 * the player's costume save, while DLC state and the upgrade tree come from the suit's data,
 * looked up by id.
 */
using System.Xml.Serialization;
using UnityEngine;
using Zenmetor.Localization;

/// <summary>
/// A suit offer keyed by the costume id; buying it adds the suit and puts it on.
/// </summary>
[XmlType("costumeItem")]
public class CostumeShopItem : CommonShopItem
{
	[XmlAttribute("costume")]
	public string costume;
	[XmlAttribute("miniIcon")]
	public string miniIconPath;

	public Texture miniIcon
	{
		// Loaded again on each read, from the shop's bundle textures.
		get { return Util.LoadFromResourcesOrBundles<Texture>("Assets/UI/Shop/Textures/Bundles", miniIconPath); }
	}

	public override string GetShopPrefabPath() { return "CommonShopItemPlate"; }

	public override ShopConfigItem Clone()
	{
		CostumeShopItem newObject = new CostumeShopItem();
		Override(newObject);
		return newObject;
	}

	public override void Override(ShopConfigItem other)
	{
		base.Override(other);

		CostumeShopItem s = other as CostumeShopItem;
		OverrideValue(ref s.costume, costume);
		OverrideValue(ref s.miniIconPath, miniIconPath);
	}

	// this is a read-only object
	public CostumeData GetCostumeData() { CostumeData data; Singleton.data.costumes.TryGetValue(costume, out data); return data; }

	public override void Give()
	{
		// A suit already owned is not added twice, but it is still worn.
		if (!Singleton.playerInfo.costumes.HasCostume(costume))
			Singleton.playerInfo.costumes.AddCostume(costume);
		Equip();
	}

	public override void Equip() { Singleton.playerInfo.costumes.EquipCostume(costume); }

	public override bool IsEquipped() { return Singleton.playerInfo.costumes.IsEquipped(costume); }

	public override bool IsBought() { return Singleton.playerInfo.costumes.HasCostume(costume); }

	public override bool CanBeBought() { return !IsBought() && base.CanBeBought(); }

	/// <summary>
	/// Only an owned suit not already worn can be equipped; EquipCostume itself ignores suits not
	/// owned.
	/// </summary>
	public override bool CanBeEquipped() { return IsBought() && !IsEquipped(); }

	// A suit without its own tree is improved through the player's stats instead.
	public override bool CanBeUpgraded() { return IsBought() && !string.IsNullOrEmpty(GetCostumeData().upgradeTreeId); }

	public override string GetUpgradeTreeId() { return GetCostumeData().upgradeTreeId; }

	public override string GetUpgradeTreeEntity() { return costume; }

	public override int selectionPriority { get { return IsEquipped() ? 10 : 1; } }

	public override bool IsLockedByDLC() { return GetCostumeData().IsLockedByDLC(); }

	public override void DownloadDLC()
	{
		// The suit data starts its packs' download before the shop data registers the item to
		// watch.
		GetCostumeData().DownloadDLC();
		base.DownloadDLC();
	}

	public override DLCHandler.PacksState GetDLCPacksState(out float size, out float loadedSize)
	{
		return GetCostumeData().GetDLCPacksState(out size, out loadedSize);
	}

	public override void SetupShopPlate(BaseShopItemPlate plate_)
	{
		base.SetupShopPlate(plate_);

		CommonShopItemPlate plate = plate_ as CommonShopItemPlate;
		// Equipped wins over Bought; either replaces the sale text the base call wrote, and Bought
		// turns the status back gray.
		if (IsEquipped())
		{
			plate.statusLabel.text = Strings.GetString("Equipped");
			plate.SetStatusBackBlue(true);
		}
		else if (IsBought())
		{
			plate.statusLabel.text = Strings.GetString("Bought");
			plate.SetStatusBackBlue(false);
		}
	}
}
