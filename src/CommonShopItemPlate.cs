using System;
using UnityEngine;

/// <summary>
/// The shop's plate for a currency item: its picture, name, prices, a status line and the blocks
/// the item's SetupShopPlate fills in. It follows its item: when the item's state changes (bought,
/// equipped) the plate is set up again and tells its own listeners. A tap selects it.
/// </summary>
public class CommonShopItemPlate : BaseShopItemPlate
{
	public UITexture icon;
	public UILabel nameLabel;
	public UILabel priceHardLabel;
	public UILabel priceSoftLabel;
	public GameObject pricesBlock;
	public UILabel statusLabel;
	public UISprite statusBack;
	public UILabel alternativeLabel;
	public GameObject tempBlock;
	public UILabel tempLabel;
	public UILabel powerLabel;
	public UISprite tierIcon;
	public UILabel saleDescriptionLabel;
	public UILabel descriptionLabel;
	public UISprite back;
	public GameObject selection;

	public event Action onStateChange;

	public CommonShopItem item { get; private set; }

	Vector2 _iconSize;
	Vector3 _iconPos;

	public bool selected
	{
		get { return selection.activeSelf; }
		set { selection.SetActive(value); }
	}

	protected override void Awake()
	{
		base.Awake();
		_iconSize = UIUtil.GetSize(icon);
		_iconPos = icon.cachedTransform.localPosition;
		selection.SetActive(false);
	}

	public override void Init(BaseShopItem item)
	{
		this.item = item as CommonShopItem;
		this.item.onStateChange += OnItemStateChange;
		icon.mainTexture = Util.LoadFromResourcesOrBundles<Texture>("Assets/UI/Shop/Textures/Bundles", item.image);
		this.item.SetupShopPlate(this);
	}

	protected override void OnDeactivate()
	{
		if (item != null) item.onStateChange -= OnItemStateChange;
		base.OnDeactivate();
	}

	void OnItemStateChange()
	{
		RefreshState();
		if (onStateChange != null) onStateChange();
	}

	// The picture too: a pack that arrives while the plate shows brings the item's image.
	protected virtual void RefreshState()
	{
		icon.mainTexture = Util.LoadFromResourcesOrBundles<Texture>("Assets/UI/Shop/Textures/Bundles", item.image);
		item.SetupShopPlate(this);
	}

	// Taps reach the plate's collider.
	void OnClick()
	{
		if (onClick != null) onClick(item);
	}

	public override int GetSelectionPriority() { return item.selectionPriority; }

	public void SetStatusBackBlue(bool blue)
	{
		statusBack.color = blue ? Singleton.nui.colors.statsBlue : Color.gray;
	}

	public void SetStatusBackRed(bool red)
	{
		statusBack.color = red ? Singleton.nui.colors.statsNegative : Color.gray;
	}

	// Experimental weapons (sold for research points) get the research colour.
	public void UpdateColor(bool isExperimental)
	{
		back.color = isExperimental ? UIUtil.RpColor : Color.white;
	}

	// A tier below 1 hides the tier icon.
	public void SetTier(int tier)
	{
		tierIcon.gameObject.SetActive(tier > 0);
		if (tier > 0) UIUtil.SetupTierIcon(tierIcon, tier);
	}

	// The power shows green above the compared power, red below it.
	public void SetPower(bool show, int power, int comparePower)
	{
		powerLabel.gameObject.SetActive(show);
		UIColors colors = Singleton.nui.colors;
		Color color = power > comparePower ? colors.statsPositive : (power < comparePower ? colors.statsNegative : Color.white);
		powerLabel.text = UIUtil.ToNGUIString(color) + UIUtil.FpSymbol + power;
	}

	public void SetDescriptions(string saleDescription, string description)
	{
		saleDescriptionLabel.text = saleDescription;
		saleDescriptionLabel.gameObject.SetActive(!string.IsNullOrEmpty(saleDescription));
		descriptionLabel.text = description;
		descriptionLabel.gameObject.SetActive(!string.IsNullOrEmpty(description));
	}

	// Size and offset of the picture from its place on the prefab.
	public void ChangeTextureSize(float width, float height, float x, float y)
	{
		UIUtil.SetSize(icon, width, height);
		icon.cachedTransform.localPosition = _iconPos + new Vector3(x, y, 0f);
	}

	// The two values are the picture's size when isScale is set, else its offset.
	public void ChangeTextureSize(float a, float b, bool isScale)
	{
		if (isScale)
			ChangeTextureSize(a, b, 0f, 0f);
		else
			ChangeTextureSize(_iconSize.x, _iconSize.y, a, b);
	}

	public void ChangeTextureColor(Color color)
	{
		icon.color = color;
	}
}
