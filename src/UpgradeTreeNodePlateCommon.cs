/*
 * Standard upgrade plate showing a label, an icon and a fill bar that tracks upgrade progress.
 * Init picks a costume or weapon texture for big-icon node types and the setting's sprite for the
 * small icon, and swaps commas in the label for a localised number separator. Each frame an
 * upgrading plate redraws its fill until the saved upgrade stops reporting progress, then asks the
 * base class to recompute state, which arrives in OnStateChanged. Completion plays a shine built
 * from a temporary clone of the plate, tracked in _needRemoveObjects so that Remove can destroy it
 * if the plate goes away first.
 */
using UnityEngine;
using System.Collections.Generic;

public class UpgradeTreeNodePlateCommon : UpgradeTreeNodePlate
{
	private UILabel _label;
	private UISprite _backFill;
	private UISprite _icon;
	private UITexture _iconSuit;
	private UISprite _blob;
	/// <summary>
	/// A new list is created on each Init; it holds the root objects of shine clones that may still
	/// exist.
	/// </summary>
	private List<GameObject> _needRemoveObjects;

    public static UpgradeTreeNodePlateCommon Create()
	{
		return Create<UpgradeTreeNodePlateCommon>();
	}

	protected override void Awake()
	{
		base.Awake();
		GetComponent<UILabel>(ref _label, "Label");
		GetComponent<UISprite>(ref _backFill, "BackFill");
		GetComponent<UISprite>(ref _icon, "Icon");
		GetComponent<UITexture>(ref _iconSuit, "IconSuit");
		GetComponent<UISprite>(ref _blob, "Blob");
	}

	private bool isSuitUnlock
	{
		get
		{
			return node.GetUpgradeType() == UpgradeTreeData.UpgradeType.StatsSuit;
		}
	}

	private bool isWeaponIcon
	{
		get
		{
			return node.GetUpgradeType() == UpgradeTreeData.UpgradeType.WeaponIcon;
		}
	}

	/// <summary>
	/// Weapon icon and suit unlock nodes use the large texture icon instead of the plain sprite.
	/// </summary>
	private bool isBigIcon
	{
		get
		{
			return isWeaponIcon || isSuitUnlock;
		}
	}

	public override void Init(UpgradeTreeData.NodeData node_, string entity, UpgradeNodesSettings settings)
	{
		base.Init(node_, entity, settings);

		_needRemoveObjects = new List<GameObject>();
		if(isSuitUnlock)
		{
			// A suit node is cast to StatNodeData, and its unlock level selects the costume shop
			// item whose image fills a 205 by 205 texture.
			int suitUnlockLevel = (node as UpgradeTreeData.StatNodeData).suitUnlock;
			CostumeShopItem item = Singleton.shopData.GetCostumeShopItemBySuitUnlockLevel(suitUnlockLevel);
			_iconSuit.SetTexture(item.image);
			_iconSuit.SetSize(205, 205);
		}
		if(isWeaponIcon)
		{
			// Costume nodes use the entity's costume image at 205, and other weapon icon nodes use
			// the weapon image at 150.
			if(node_ is UpgradeTreeData.CostumeNodeData)
			{
				_iconSuit.SetTexture(
                            Util.LoadFromResourcesOrBundles<Texture>("Assets/UI/Shop/Textures/Bundles", 
                                    Singleton.shopData.GetCostumeShopItemByCostume(entity).image));
				_iconSuit.SetSize(205, 205);
			}
			else
			{
                _iconSuit.SetTexture(
                          Util.LoadFromResourcesOrBundles<Texture>("Assets/UI/Shop/Textures/Bundles", 
                                  Singleton.shopData.GetWeaponShopItemByWeapon(entity).image));
				_iconSuit.SetSize(150, 150);
			}
		}
		_iconSuit.gameObject.SetActive(isBigIcon);
		
		// The small icon is shown only when the type setting names a sprite, and it is sized by
		// iconScale.
		bool hasIcon = !string.IsNullOrEmpty(_setting.iconName);
		_icon.gameObject.SetActive(hasIcon);
		if(hasIcon)
		{
			_icon.spriteName = _setting.iconName;
			_icon.ResizeToSpriteSize(_setting.iconScale);
		}
		_label.text = node.label.Replace(",", Zenmetor.Localization.Strings.GetStringFormat("NUMBER_SEPERATION_SYMBOL"));
		// The icon sits at y 24 above a non-empty label and is centred at 0 when there is no
		// label.
		_icon.cachedTransform.SetLocalY(string.IsNullOrEmpty(_label.text) ? 0f : 24);
	}

	/// <summary>
	/// Weapon icons and suit nodes with an unlock level of 1 or less cannot be selected; for
	/// example, suitUnlock 1 returns false, while 2 falls through to the base and returns true.
	/// </summary>
	public override bool CanBeSelected()
	{
		var t = node.GetUpgradeType();
		if(t == UpgradeTreeData.UpgradeType.WeaponIcon
			|| (t == UpgradeTreeData.UpgradeType.StatsSuit
				&& (node as UpgradeTreeData.StatNodeData).suitUnlock <= 1))
		{
			return false;
		}
		return base.CanBeSelected();
	}
	
	/// <summary>
	/// The base UpdateVisual runs first, and the colours and fill are then applied over its scale
	/// reset.
	/// </summary>
	protected override void UpdateVisual()
	{
		base.UpdateVisual();
		float normal = 1f;
		
		_back.color = IsUpgraded() ? _setting.backColor : _settings.upgradeLockedBackColor;
		_back.ResizeToSpriteSize(normal);
		
		_blob.color = _setting.backColor;
		// The blob is kept invisible here and is shown only through its own animations during
		// completion.
		_blob.alpha = 0f;
		
		if(isBigIcon)
		{
			// Big icons get a white outline and their alpha is left unchanged; other plates show
			// the outline only while Available.
			_outline.color = Color.white;
		}
		else
		{
			_outline.color = _setting.backColor;
			_outline.alpha = (state == State.Available) ? 1 : 0;
		}
		
		_backFill.ResizeToSpriteSize(normal);
		_backFill.color = _setting.backColor;
		_backFill.gameObject.SetActive(state == State.Upgrading);
		
		_icon.alpha = (state == State.Upgraded) ? 0.7f : 0.2f;
		
		if(state == State.Upgrading && _upgrade != null)
		{
			// The fill shows elapsed time. With upgradeTime 600 and 150 s left, val is 0.25 and
			// the fill is 0.75; an upgradeTime of 0 gives a full bar.
			float val = (node.upgradeTime > 0) ? (float)_upgrade.GetUpgradeTimeLeft().TotalSeconds / (float)node.upgradeTime : 0;
			_backFill.fillAmount = 1f - Mathf.Clamp01(val);
		}
		else if(state == State.Upgraded)
		{
			_backFill.fillAmount = 1;
		}
	}
	
	public override bool IsBreakthroughNode()
	{
		return false;
	}
	
	protected override void Update()
	{
		base.Update();
		
		// While upgrading, the fill is redrawn each frame, and once the record stops reporting
		// progress the state is recomputed, which leads to the completion path.
		if(state == State.Upgrading)
		{
			if(_upgrade.IsUpgrading())
			{
				UpdateVisual();
			}
			else
			{
				UpdateState();
			}
		}
	}
	
	protected override void OnStateChanged(bool fromInit)
	{
		if(state == State.Available)
		{
			// Becoming Available at runtime raises stateChanged, but the initial draw does not.
			if (fromInit == false)
			{
				stateChanged = true;
			}
			PlayBecomeAvailable();
		}
		else if(state == State.Upgraded)
		{
			if ((fromInit == false) || ShouldPlayComplete())
			{
				// On init the shine is delayed by 1 s, and at runtime it is invoked with no delay.
				Invoke(
					"PlayCompleteAnimation", 
					fromInit ? 1 : 0);
			}
			else
			{
				UpdateVisual();
			}
		} 
		else
		{
			// this callbacks for hack style updating
			if (fromInit == false)
			{
				stateChanged = true;
			}
			UpdateVisual();
		}
	}
	
	public override string GetDescription()
	{
		return node.GetNodeDescription();
	}
	
	// shine effect
	public override void PlayCompleteAnimation()
	{
		// new plate clone creation
		Transform newPlate = new GameObject("UnlockedPlate").transform;
		newPlate.SetParentAndReset(cachedTransform.parent);
		newPlate.gameObject.layer = Const.LayerGui;
		newPlate.gameObject.AddComponent<UIPanel>();
		_needRemoveObjects.Add(newPlate.gameObject);
		
		UISprite newBack = 
			(UnityEngine.Object.Instantiate(_back.gameObject) as GameObject).GetComponent<UISprite>();
		newBack.color = _setting.backColor;
		newBack.cachedTransform.parent = newPlate;
		newBack.cachedTransform.CopyLocalFrom(_back.cachedTransform);
		
		Transform newIcon = (UnityEngine.Object.Instantiate(_icon.gameObject) as GameObject).transform;
		newIcon.parent = newPlate;
		newIcon.CopyLocalFrom(_icon.cachedTransform);
		
		Transform newLabel = (UnityEngine.Object.Instantiate(_label.gameObject) as GameObject).transform;
		newLabel.parent = newPlate;
		newLabel.CopyLocalFrom(_label.cachedTransform);
		newPlate.CopyLocalFrom(cachedTransform);
		newPlate.SetLocalZ(-10f);
		
		newPlate.gameObject.AddComponent<UIAnimationScaleRelative>()
				.Setup(5f, 1f, 0f, 0.93f, Interpolators.EasingType.ExponentialOut)
					.Play();

		newPlate.gameObject.AddComponent<UIAnimationAlphaPanel>()
				.Setup(0f, 1f, 0f, 0.15f, Interpolators.EasingType.Linear)
					.Play();

		UIAnimationAlphaPanel disappear = 
			newPlate.gameObject.AddComponent<UIAnimationAlphaPanel>()
				.Setup(1f, 0f, 0f, 0.7f, Interpolators.EasingType.Linear);
		disappear.delayBeforeStart = 0.73f;
		disappear.onFinish += () =>
		{
			Destroy(newPlate.gameObject);
			UpdateVisual();
			stateChanged = true;
			justCompleted = true;
		};
		disappear.Play();
		
		_blob.PlayAllUIAnimations();
		_back.gameObject.AddComponent<UIAnimationColor>()
						.Setup(_back.color, _setting.backColor, 
																0.73f, 0.2f, Interpolators.EasingType.Linear)
								.Play();

		UIAnimationScaleAbsolute selectionPulse = _selection.gameObject.AddComponent<UIAnimationScaleAbsolute>()
							.Setup(_selectionOriginalScale, _selectionOriginalScale * 1.3f,
																0.15f, 0.63f, Interpolators.EasingType.ExponentialIn);
		selectionPulse.pingPong = true;
		selectionPulse.Play();

		if (_upgrade != null)
		{
			_upgrade.completePlayed = true;
		}
	}

	/// <summary>
	/// Assigning onFinish replaces any earlier handler on the shared outline animation, so only the
	/// latest redraw runs.
	/// </summary>
	public void PlayBecomeAvailable()
	{
		UIAnimation anim = _outline.GetUIAnimationById("available");
		anim.onFinish = () =>
		{
			UpdateVisual();
		};
		anim.Play();
	}
	
	/// <summary>
	/// The blob animations and the first colour and scale animations found are stopped, and any
	/// shine clones still present are destroyed. The null check skips clones already destroyed by
	/// their own fade-out.
	/// </summary>
	public override void Remove()
	{
		_blob.StopAllUIAnimations();
		
		UIAnimationColor _back_anim = _back.gameObject.GetComponent<UIAnimationColor>();
		if(_back_anim)
		{
			_back_anim.Stop();
		}
		
		UIAnimationScaleAbsolute _selection_anim = _selection.gameObject.GetComponent<UIAnimationScaleAbsolute>();
		if(_selection_anim)
		{
			_selection_anim.Stop();
		}
			
		if(_needRemoveObjects != null)
		{
			for (int i = 0; i < _needRemoveObjects.Count; i++)
			{
				if(_needRemoveObjects[i] != null)
				{
					Destroy(_needRemoveObjects[i]);
				}
			}
		}
		base.Remove();
	}
}
