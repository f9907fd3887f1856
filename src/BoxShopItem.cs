using System.Xml.Serialization;

/// <summary>
/// A mystery box, its id naming the box's rows in the boxes table. The shop pays for a spin itself
/// before Purchase, which only opens the box's popup; the popup spins while spins are queued.
/// </summary>
[XmlType("boxItem")]
public class BoxShopItem : ConsumableShopItem
{
	public override ShopConfigItem Clone()
	{
		BoxShopItem newObject = new BoxShopItem();
		Override(newObject);
		return newObject;
	}

	public override void Purchase()
	{
		MysteryBoxPopup popup = MysteryBoxPopup.Open();
		popup.Init(id, name, currency == "rp" ? price : 0, currency == "hard" ? price : 0);
	}

	// A box given by a pack or a box is one queued spin.
	public override void Give()
	{
		Singleton.playerInfo.stats.AddMysteryBoxSpinCount(id, 1);
	}
}
