using System.Xml.Serialization;

/// <summary>
/// A shop entry the player can buy, shown on a plate made from its prefab. Reloading the config
/// marks the old entries obsolete, so anything still holding one stops showing it.
/// </summary>
public abstract class BaseShopItem : ShopConfigItem
{
	[XmlAttribute("image")]
	public string image;
	[XmlAttribute("prefab")]
	public string prefab;

	bool _obsolete;

	public override bool readyToShow { get { return !_obsolete; } }

	public virtual string GetShopPrefabPath() { return prefab; }

	public abstract void Purchase();

	// Called when something the item's state depends on may have changed.
	public virtual void RefreshState() {}

	public void MarkObsolete()
	{
		_obsolete = true;
	}

	public override void Override(ShopConfigItem other)
	{
		base.Override(other);

		BaseShopItem s = other as BaseShopItem;
		OverrideValue(ref s.image, image);
		OverrideValue(ref s.prefab, prefab);
	}
}
