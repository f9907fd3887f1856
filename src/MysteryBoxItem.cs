using UnityEngine;

/// <summary>
/// One prize on the mystery box's spinning strip: a row of the box's table, shown by its name and
/// picture. Receiving it gives the prize once: currencies and experience to the player's stats,
/// anything else as that many of the shop item.
/// </summary>
public class MysteryBoxItem : NUIElement
{
	UILabel _nameLabel;
	UITexture _icon;
	bool _rewardReceived;

	public BoxData itemData { get; private set; }

	void Awake()
	{
		GetComponent(ref _nameLabel, "Label");
		GetComponent(ref _icon, "Icon");
	}

	public void Init(BoxData data)
	{
		itemData = data;
		_rewardReceived = false;
		_nameLabel.text = data.GetItemName();
		BaseShopItem shopItem = BoxData.numerics.Contains(data.item) ? null : Singleton.shopData.GetShopItem(data.GetItem()) as BaseShopItem;
		_icon.mainTexture = shopItem != null ? Util.LoadFromResourcesOrBundles<Texture>("Assets/UI/Shop/Textures/Bundles", shopItem.image) : null;
	}

	public void Animate()
	{
		Util.GetOrAddComponent<UIAnimationScaleRelative>(gameObject).Setup(1.3f, 1f, 0f, 0.5f).Play();
	}

	public bool IsRewardReceived()
	{
		return _rewardReceived;
	}

	public void ReciveReward()
	{
		if (_rewardReceived) return;
		_rewardReceived = true;

		itemData.Give();
	}
}
