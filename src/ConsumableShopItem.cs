/*
 * Sells one consumable: each Give adds one to the player's stock of that id, and the plate shows
 * how many are owned.
 */
using System.Xml.Serialization;
using Zenmetor.Localization;

/// <summary>
/// A consumable offer keyed by the consumable id; each one given adds one to the player's stock.
/// The model fields place its 3D model in the shop and in pack views.
/// </summary>
[XmlType("consumableItem")]
public class ConsumableShopItem : CommonShopItem
{
	[XmlAttribute("consumable")]
	public string consumable;
	[XmlAttribute("description")]
	public string description;
	[XmlAttribute("model")]
	public string model;
	[XmlAttribute("modelPos")]
	public string modelPos;
	[XmlAttribute("modelRot")]
	public string modelRot;
	[XmlAttribute("modelColor")]
	public string modelColor;
	[XmlAttribute("modelPosInPack")]
	public string modelPosInPack;
	[XmlAttribute("modelScaleInPack")]
	public string modelScaleInPack;

	public override string GetShopPrefabPath() { return "ConsumableShopItemPlate"; }

	public override ShopConfigItem Clone()
	{
		ConsumableShopItem newObject = new ConsumableShopItem();
		// Clone builds an empty item and lets Override carry this item's fields, base ones first,
		// into it.
		Override(newObject);
		return newObject;
	}

	public override void Override(ShopConfigItem other)
	{
		base.Override(other);

		ConsumableShopItem s = other as ConsumableShopItem;
		OverrideValue(ref s.consumable, consumable);
		OverrideValue(ref s.description, description);
		OverrideValue(ref s.model, model);
		OverrideValue(ref s.modelPos, modelPos);
		OverrideValue(ref s.modelRot, modelRot);
		OverrideValue(ref s.modelColor, modelColor);
		OverrideValue(ref s.modelPosInPack, modelPosInPack);
		OverrideValue(ref s.modelScaleInPack, modelScaleInPack);
	}

	/// <summary>
	/// When the string lookup gives null, an empty description is shown.
	/// </summary>
	public override string GetShopDescription() { return Strings.GetString(description) ?? string.Empty; }

	public override void Give()
	{
		var consumables = Singleton.playerInfo.consumables;
		// Reads then writes the count, so a consumable never held goes from 0 to 1; the write
		// marks the save for flushing.
		consumables.SetConsumableCount(consumable, consumables.GetConsumableCount(consumable) + 1);
	}

	public override void SetupShopPlate(BaseShopItemPlate plate_)
	{
		base.SetupShopPlate(plate_);

		CommonShopItemPlate plate = plate_ as CommonShopItemPlate;
		// Set after the base call, which clears this label; with no consumable id it stays empty.
		if (!string.IsNullOrEmpty(consumable))
			plate.alternativeLabel.text = Strings.GetStringFormat("OWNED: {0}", Singleton.playerInfo.consumables.GetConsumableCount(consumable));
	}
}
