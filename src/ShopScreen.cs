/*
 * Runs a shop screen made of a horizontally scrolling strip of item plates, a detail panel on the
 * right, a 3D model preview and up to three action buttons. Populate builds the strip from one
 * shop config group; PopulateWithWeaponTypes instead builds a row of five weapon-type plates.
 * Every spawned grid child is tracked in _shopElements so that Clear can remove it. After
 * building, a plate is chosen and passed to SelectPlate, which sends the plate's item to a
 * type-specific SelectItem overload that fills labels, stats, model and button handlers, and then
 * lays out the two main buttons according to which of them ended up active. Update scrolls the
 * strip toward the selected plate until the user drags it or the plate is centred. Window open and
 * close events hide the model whenever a popup is showing.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public sealed class ShopScreen : BaseHomeScreen
{
	/// <summary>
	/// Local X of _button2 while _button1 is also shown. SelectPlate puts button 2 back here in
	/// that case, and otherwise moves it into the wide slot that starts at button 1's left edge.
	/// </summary>
	const float _baseButton2XPos = -292.0f;
	/// <summary>
	/// Gap added after each plate and separator when the strip is laid out. It is also subtracted
	/// twice from each weapon-type plate's width.
	/// </summary>
	const float ItemsMargin = 8.0f;
	/// <summary>
	/// Timing value passed to the bottom menu's appear animation and to the separator fade and
	/// label typing animations.
	/// </summary>
	const float BottomAppearDuration = 0.4f;
	/// <summary>
	/// Number of plates PopulateWithWeaponTypes adds. The screen width is divided by it, so the row
	/// spans one screen.
	/// </summary>
	const int WeaponTypesCount = 5;
	
	Transform _shopGrid;
	UIDraggablePanel _dragPanel;
	UIPanel _itemsClipPanel;
	UIPanelOffscreenDisabler _panelOffscreenDisabler;
	/// <summary>
	/// Every element spawned into _shopGrid: plates, separators and extenders. Clear removes them.
	/// Its Count also feeds plate numbering and appear delays, so separators count too.
	/// </summary>
	List<NUIElement> _shopElements = new List<NUIElement>();
	/// <summary>
	/// Only the item plates created by Populate, scanned by UpdatePlatesWithType. Separators,
	/// extenders and weapon-type plates are not added to it.
	/// </summary>
	List<BaseShopItemPlate> _shopPlates = new List<BaseShopItemPlate>();
	UILabel _titleLabel;
	UILabel _nameLabel;
	UILabel _descriptionLabel;
	UILabel _descriptionBigLabel1;
	UILabel _descriptionBigLabel2;
	UILabel _descriptionBigTitleLabel;
	UITexture _descriptionBigIcon;
	UISprite _descriptionBigBack1;
	UISprite _descriptionBigBack2;
	UISprite _descriptionBigLine;
	GameObject _mysteryBoxContent;
	UITexture _mysteryBoxWeaponTexture;
	UITexture _mysteryBoxHCIcon;
	UITexture _mysteryBoxSCIcon;
	UITexture _mysteryBoxRPIcon;
	UITexture _mysteryBoxItemIcon1;
	UITexture _mysteryBoxItemIcon2;
	ShopScreenPackPlates _packPlates;
	UILabel _powerLabel;
	UILabel _orLabel;
	UIMainButton _button1;
	UIMainButton _button2;
	UIBigButton _button3;
	HomeBottomMenu _bottomMenu;
	ShopModelCamera _modelCamera;
	Transform _welcomeBlock;
	/// <summary>
	/// Running X cursor for the next element in the grid, in grid local units. Clear resets it to
	/// 0.
	/// </summary>
	float _gridX;
	Transform _rightAnchor;
	StatsGrid _statsGrid;
	LogoOCP _logoOCP;
	DLCLoadingInfo _dlcLoadingInfo;
	
	/// <summary>
	/// Copied onto the logo each time the screen activates, so changes take effect on the next
	/// activation.
	/// </summary>
	public float logoRotateSpeed = 1.5f;
	public int logoRotatesCount = 3;
	
	static public ShopScreen Open()
	{
		return NUIWindow.Open<ShopScreen>();
	}
	
	/// <summary>
	/// Group shown by the most recent Populate call. Refresh rebuilds from it, and the weapon stat
	/// comparison looks this group up again.
	/// </summary>
	static public string lastGroupName
	{
		get; private set;
	}
	
	/// <summary>
	/// Raised each time a different plate becomes selected. Update uses it to auto-scroll and
	/// lowers it when the user drags or the plate reaches the centre.
	/// </summary>
	bool _scrollToSelectedPlate = false;
	CommonShopItemPlate _selectedPlate;
	/// <summary>
	/// The setter keeps exactly one plate flagged as selected and subscribed to onStateChange.
	/// Assigning the plate that is already selected does nothing, so it neither resubscribes nor
	/// restarts scrolling. Selecting a plate also stops the drag panel's spring, so that Update's
	/// MoveRelative calls move the panel.
	/// </summary>
	CommonShopItemPlate selectedPlate
	{
		get { return _selectedPlate; }
		set
		{
			if (_selectedPlate != value)
			{
				if (_selectedPlate != null)
				{
					_selectedPlate.selected = false;
					_selectedPlate.onStateChange -= OnItemStateChange;
				}
				_selectedPlate = value;
				if (_selectedPlate != null)
				{
					_selectedPlate.selected = true;
					_selectedPlate.onStateChange += OnItemStateChange;
					_scrollToSelectedPlate = true;
					_dragPanel.DisableSpring();
				}
			}
		}
	}
	
	#region NUIElement Interface
	
	/// <summary>
	/// Looks up child components by hierarchy path, so these strings must match the prefab. Creates
	/// the three action buttons and sizes the clip panel and the model collider to the current
	/// screen width.
	/// </summary>
	void Awake()
	{
		GetComponent(ref _rightAnchor, "Right");
		GetComponent(ref _shopGrid, "Items/List/Grid");
		GetComponent(ref _dragPanel, "Items/List");
		GetComponent( ref _titleLabel, "TitleLabel" );
		GetComponent( ref _descriptionLabel, "Right/Description/Label");
		GetComponent( ref _descriptionBigLabel1, "Right/DescriptionBig/Label1" );
		GetComponent( ref _descriptionBigLabel2, "Right/DescriptionBig/Label2" );
		GetComponent( ref _descriptionBigTitleLabel, "Right/DescriptionBig/TitleLabel" );
		GetComponent( ref _descriptionBigIcon, "Right/DescriptionBig/Icon" );
		GetComponent( ref _descriptionBigBack1, "Right/DescriptionBig/Back1" );
		GetComponent( ref _descriptionBigBack2, "Right/DescriptionBig/Back2" );
		GetComponent( ref _descriptionBigLine, "Right/DescriptionBig/Line" );
		_mysteryBoxContent = Util.FindChild(this, "Right/MysteryBoxContent");
		GetComponent(ref _mysteryBoxWeaponTexture, "Right/MysteryBoxContent/MysteryWeaponTexture");
		GetComponent(ref _mysteryBoxHCIcon, "Right/MysteryBoxContent/HCCurrencyIcon");
		GetComponent(ref _mysteryBoxSCIcon, "Right/MysteryBoxContent/SCCurrencyIcon");
		GetComponent(ref _mysteryBoxRPIcon, "Right/MysteryBoxContent/RPCurrencyIcon");
		GetComponent(ref _mysteryBoxItemIcon1, "Right/MysteryBoxContent/ItemIcon1");
		GetComponent(ref _mysteryBoxItemIcon2, "Right/MysteryBoxContent/ItemIcon2");
		// These icon textures do not change with the selected box, so they are loaded once.
		// SetMysteryBoxContent only toggles their visibility.
		_mysteryBoxSCIcon.mainTexture = Resources.Load("IAPs/cash_mistery_box") as Texture;
		_mysteryBoxRPIcon.mainTexture = Resources.Load("IAPs/rp_mistery_box") as Texture;
		_mysteryBoxHCIcon.mainTexture = Resources.Load("IAPs/gold_01") as Texture;
		_mysteryBoxItemIcon1.mainTexture = Resources.Load("Consumables/Drone") as Texture;
		_mysteryBoxItemIcon2.mainTexture = Resources.Load("Consumables/Medkit") as Texture;
		GetComponent(ref _packPlates, "Right/Pack");
		GetComponent(ref _nameLabel, "NameLabel");
		GetComponent(ref _powerLabel, "Right/PowerLabel");
		GetComponent(ref _orLabel, "Right/OrLabel");
		GetComponent(ref _statsGrid, "Right/StatsGrid");
		GetComponent(ref _modelCamera, "Left/ModelCamera");
		GetComponent(ref _welcomeBlock, "WelcomeBlock");
		_itemsClipPanel = _dragPanel.GetComponent<UIPanel>();
		Vector4 tPanelClipU = _itemsClipPanel.clipRange;
		// Keeps the clip height (w), centres the clip at 0 and makes it exactly one screen wide.
		_itemsClipPanel.clipRange = new Vector4(0.0f, 0.0f, UIUtil.ScreenWidth(), tPanelClipU.w);
		
		// Buttons are created at runtime under the right anchor. Each starts 291.6 wide with a
		// one-line label limited to 90% of that width, for example FloorToInt(262.44) = 262.
		_button1 = Util.CreateGameObject("MainButton").GetComponent<UIMainButton>();
		Util.SetParentAndReset(_button1.cachedTransform, _rightAnchor);
		Util.SetLocal(_button1.cachedTransform, -671.0f, -116.0f, -5.0f);
		_button1.SetWidth(291.6f);
		_button1.label1.shrinkToFit = true;
		_button1.label1.maxLineCount = 1;
		_button1.label1.lineWidth = Mathf.FloorToInt(_button1.width * 0.9f);
		 
		_button2 = Util.CreateGameObject("MainButton").GetComponent<UIMainButton>();
		Util.SetParentAndReset(_button2.cachedTransform, _rightAnchor);
		Util.SetLocal(_button2.cachedTransform, _baseButton2XPos, -116.0f, -5.0f);
		_button2.SetWidth(291.6f);
		_button2.label1.shrinkToFit = true;
		_button2.label1.maxLineCount = 1;
		_button2.label1.lineWidth = Mathf.FloorToInt(_button2.width * 0.9f);
		
		_button3 = Util.CreateGameObject("BigButton").GetComponent<UIBigButton>();
		Util.SetParentAndReset(_button3.cachedTransform, _rightAnchor);
		Util.SetLocal(_button3.cachedTransform, -455.0f, -116.0f, -5.0f);
		
		_orLabel.text = Zenmetor.Localization.Strings.GetString("or");
		
		_panelOffscreenDisabler = _dragPanel.gameObject.AddComponent<UIPanelOffscreenDisabler>();
		
		// Four rows, matching the four AddStat calls made for weapons.
		_statsGrid.Init(4);
		
		// Sizes the model-rotation collider to the area left of the detail panel. Its width is the
		// screen width minus 850, so a 1920-wide screen gives 1070. Both size and centre are
		// divided by the camera's local scale, so the collider is expressed in the camera's local
		// units.
		BoxCollider tBoxCollider = _modelCamera.collider as BoxCollider;
		if (tBoxCollider != null)
		{
			float tNewBoxColliderSizeX = UIUtil.ScreenWidth() - 850.0f;
			float tNewBoxColliderSizeY = 770.0f;
			Vector3 tCamDelta = transform.position - _modelCamera.transform.position;
			tBoxCollider.size = new Vector3(tNewBoxColliderSizeX / _modelCamera.transform.localScale.x, tNewBoxColliderSizeY / _modelCamera.transform.localScale.y, 0f);
			tBoxCollider.center = new Vector3((tCamDelta.x - 425.0f) / _modelCamera.transform.localScale.x, (tCamDelta.y + 150.0f) / _modelCamera.transform.localScale.y, -1.0f);
		}
		
		// Hides the "Hidden" child as soon as the screen is built.
		areTutorialBlindBoxesOpened = true;
	}
	
	void Start()
	{
		
	}
	
	/// <summary>
	/// The logo and bottom menu are attached on every activation. The window-event subscriptions
	/// made here are undone in OnDeactivate.
	/// </summary>
	protected override void OnActivate()
	{
		base.OnActivate();
		
		_logoOCP = this.AttachElement<LogoOCP>(_welcomeBlock);
		_logoOCP.SetLogoPos(0.0f, 0.057f, 0.45f);
		_logoOCP.rotateAnimSpeed = logoRotateSpeed;
		_logoOCP.rotatesCount = logoRotatesCount;
		_logoOCP.ToggleSmoke(true);
		_logoOCP.rotaionLoop = true;
		
		_bottomMenu = this.AttachElement<HomeBottomMenu>(cachedTransform);
		// Puts the bottom menu on the bottom screen edge, at half the screen height below centre.
		Util.SetLocal(_bottomMenu.cachedTransform, 0.0f, -UIUtil.ScreenHeight() / 2.0f + 0.0f, 0.0f);
		_bottomMenu.PlayAppear(true, BottomAppearDuration);
		
		Singleton.nui.windowManager.onWindowOpen += OnWindowOpen;
		Singleton.nui.windowManager.onWindowClose += OnWindowClose;
		
		Home.instance.SwitchView(Home.Views.OnlyBack);
		
		if (Singleton.quality.canSetMaxAntiAliasingOnMenu)
		{
			// Eight-sample MSAA, applied only when the quality settings allow it in menus.
			QualitySettings.antiAliasing = 8;
		}
	}
	
	/// <summary>
	/// The Singleton.Exists check covers the case where the singleton is already gone when the
	/// screen deactivates. Selecting null unsubscribes from the current plate's onStateChange and
	/// clears the detail panel.
	/// </summary>
	protected override void OnDeactivate()
	{
		base.OnDeactivate();
		
		if (Singleton.Exists())
		{
			Singleton.nui.windowManager.onWindowOpen -= OnWindowOpen;
			Singleton.nui.windowManager.onWindowClose -= OnWindowClose;
		}
		
		SelectPlate((CommonShopItemPlate)null);
		_shopElements.Clear();
		_panelOffscreenDisabler.Clear();
	}
	
	/// <summary>
	/// Raised by the selected plate. It re-runs SetupShopPlate on all plates of the same item type,
	/// then reselects the same plate. Because the plate is unchanged, the setter is a no-op, and a
	/// reselected consumable does not replay the button appear animations.
	/// </summary>
	void OnItemStateChange()
	{
		UpdatePlatesWithType(selectedPlate.item);
		SelectPlate(selectedPlate);
	}
	
	/// <summary>
	/// Matches plates on the exact runtime type of the item, so subclasses of the given item's type
	/// are not refreshed.
	/// </summary>
	public void UpdatePlatesWithType(CommonShopItem item)
	{
		if (item != null && _shopPlates != null)
		{
			for (int tPlateIndex = 0; tPlateIndex < _shopPlates.Count; tPlateIndex++)
			{
				CommonShopItemPlate tPlate = _shopPlates[tPlateIndex] as CommonShopItemPlate;
				if (tPlate != null && tPlate.item.GetType() == item.GetType())
				{
					tPlate.item.SetupShopPlate(tPlate);
				}
			}
		}
	}
	
	#endregion
	
	#region Populate
	
	public void Populate(string groupName)
	{
		Populate(groupName, string.Empty);
	}
	
	/// <summary>
	/// With an empty itemId, the plate with the highest GetSelectionPriority is selected, and the
	/// first one wins ties because the comparison is strict. With an itemId, the plate whose item
	/// id matches is selected, and the first shown plate is used if none match.
	/// </summary>
	public void Populate(string groupName, string itemId)
	{
		lastGroupName = groupName;
		_welcomeBlock.gameObject.SetActive(false);
		Clear();
		BaseShopItemPlate tShopItemPlateToSelect = null;
		_shopPlates.Clear();
		ShopConfigGroup tGroup = Singleton.shopData.shopConfig.FindGroup(groupName);
		foreach (ShopConfigGroup.Reference tGroupItemRef in tGroup.rawItemRefs)
		{
			// A reference whose visible flag is null counts as visible. Items that are missing or
			// not readyToShow get no plate.
			if ((tGroupItemRef.visible ?? true) && tGroupItemRef.item != null && tGroupItemRef.item.readyToShow)
			{
				BaseShopItem tItem = tGroupItemRef.item as BaseShopItem;
				BaseShopItemPlate tPlate = AddItem(tItem);
				_shopPlates.Add(tPlate);
				if (tShopItemPlateToSelect == null)
				{
					tShopItemPlateToSelect = tPlate;
				}
				
				// The candidate was set just above, so the -1 branch is not taken. For the first
				// item the plate is compared with itself, and the strict > keeps it. Priorities 1,
				// 3, 3 therefore select the second plate.
				int tShopItemPriority = (tShopItemPlateToSelect == null ? -1 : tShopItemPlateToSelect.GetSelectionPriority());
				if (itemId != string.Empty)
				{
					if (tGroupItemRef.item.id == itemId)
					{
						tShopItemPlateToSelect = tPlate;
					}
				}
				else if (tPlate.GetSelectionPriority() > tShopItemPriority)
				{
					tShopItemPlateToSelect = tPlate;
				}
			}
		}
		// Extenders sit half a screen beyond the last and first elements. They widen the grid's
		// content, so the end plates can be scrolled to the centre of the screen.
		if (_shopElements.Count > 0)
		{
			Vector3 tScreenSize = new Vector3(0.5f * UIUtil.ScreenWidth(), 0f, 0f);
			AddExtender(_shopElements[_shopElements.Count - 1].cachedTransform.localPosition + tScreenSize);
			AddExtender(_shopElements[0].cachedTransform.localPosition - tScreenSize);
		}
		// Soft clip edges in the item view; the weapon-type view sets them to 0.
		_itemsClipPanel.clipSoftness = new Vector2(40.0f, 40.0f);
		_itemsClipPanel.Refresh();
		_dragPanel.ResetPosition();
		// Initialised only after every element exists, so it sees the whole grid.
		_panelOffscreenDisabler.Init();
		
		SelectPlate(tShopItemPlateToSelect);
		
		_statsGrid.PlayAppearAnimation();
		
		// The store ad runs only when it is enabled, nothing is loading and no video ad is
		// playing.
		if (QualitySetter.PlayHavenEnabled && !Singleton.loader.IsLoading() && !Home.adColonyVideoIsPlaying)
		{
			AAds.PlayHaven.Show("store_launch");
		}
	}
	
	/// <summary>
	/// Uses _logoOCP, which is created in OnActivate, so this must be called after activation. The
	/// first plate gets no leading separator, and the others get a faint one at alpha 0.23.
	/// </summary>
	public void PopulateWithWeaponTypes()
	{
		_welcomeBlock.gameObject.SetActive(true);
		_logoOCP.PlayRotation();
		Clear();
		SelectPlate((CommonShopItemPlate)null);
		AddWeaponTypeItem(WeaponData.Type.Smg, false);
		AddWeaponTypeItem(WeaponData.Type.Shotgun, true);
		AddWeaponTypeItem(WeaponData.Type.Railgun, true);
		AddWeaponTypeItem(WeaponData.Type.Plasma, true);
		AddWeaponTypeItem(WeaponData.Type.Machinegun, true);
		_itemsClipPanel.clipSoftness = new Vector2(0.0f, 0.0f);
		_itemsClipPanel.Refresh();
		_dragPanel.ResetPosition();
		
		// The row is laid out from x = 0 rightwards, so moving the panel left by half a screen
		// puts the row's start at the left screen edge.
		Util.SetLocalX(_dragPanel.transform, -UIUtil.ScreenWidth() / 2.0f);
	}
	
	/// <summary>
	/// Rebuilds the last group with no itemId, so the highest-priority plate is selected again
	/// rather than the previous selection.
	/// </summary>
	public void Refresh()
	{
		Populate(lastGroupName);
	}
	
	#endregion
	
	/// <summary>
	/// Leaves _shopPlates untouched; Populate empties that list itself.
	/// </summary>
	void Clear()
	{
		_panelOffscreenDisabler.Clear();
		_shopElements.ForEach(e => e.Remove());
		_shopElements.Clear();
		_gridX = 0;
	}
	
	void AddExtender(Vector3 pos)
	{
		// An empty UITexture gives the extender a widget to occupy space in the grid without
		// drawing anything visible.
		NUIElement tExtender = this.AttachElement<NUIElement>(null, _shopGrid);
		tExtender.name = "Extender";
		tExtender.cachedTransform.localPosition = pos;
		tExtender.gameObject.layer = Const.LayerGui;
		tExtender.gameObject.AddComponent<UITexture>();
		_shopElements.Add(tExtender);
	}
	
	/// <summary>
	/// Places the separator at the cursor and advances the cursor by the margin plus the X scale it
	/// has before being rescaled to 5.
	/// </summary>
	void AddVerticalSeparator(float height, float alpha)
	{
		NUIElement tSeparatorElement = this.AttachElement<NUIElement>("VerticalSeparator", _shopGrid);
		Util.SetLocal(tSeparatorElement.cachedTransform, _gridX, 0, 0);
		_gridX += ItemsMargin + tSeparatorElement.cachedTransform.localScale.x;
		Util.SetScale(tSeparatorElement.cachedTransform, 5.0f, height, 1.0f);
		//Animator for separator alpha appearing
		UIAnimationAlpha tAlphaAnimation1 = Util.GetOrAddComponent<UIAnimationAlpha>(tSeparatorElement.gameObject);
		tAlphaAnimation1.Setup(0.0f, alpha, 0.3f, BottomAppearDuration, Interpolators.EasingType.Linear);
		tAlphaAnimation1.Play();
		
		_shopElements.Add(tSeparatorElement);
	}
	
	/// <summary>
	/// Places a separator at the cursor, then centres the plate at cursor plus half its width, and
	/// advances the cursor past the plate and one margin.
	/// </summary>
	BaseShopItemPlate AddItem(BaseShopItem item)
	{
		BaseShopItemPlate tPlate = this.AttachElement<BaseShopItemPlate>("Plates/" + item.GetShopPrefabPath(), _shopGrid);
		tPlate.Init(item);
		// Clicking the plate that is already selected is ignored.
		tPlate.onClick = item_ => { if (selectedPlate != tPlate) { SelectPlate(tPlate); } };
		tPlate.SetNumber(_shopElements.Count + 1);
		
		float tPlateWidth = tPlate.GetWidth();
		float tPlateHeight = tPlate.GetHeight();
		
		AddVerticalSeparator(tPlateHeight, 1.0f);
		
		Util.SetLocal(tPlate.cachedTransform, _gridX + tPlateWidth * 0.5f, 0.0f, -10.0f);
		_gridX += tPlateWidth + ItemsMargin;
		
		// Count includes the separator just added. For the first plate it is 1, which gives a 0.55
		// s delay. For the second plate it is already 3, so with one separator per plate only the
		// first plate plays an appear animation.
		if (_shopElements.Count < 3)
		{
			tPlate.PlayAppearAnimation(0.2f + _shopElements.Count * 0.35f);
		}
		
		_shopElements.Add(tPlate);
		
		return tPlate;
	}
	
	/// <summary>
	/// Each weapon-type plate opens its shop group when clicked and registers this row as the back
	/// action, so Back rebuilds the weapon-type view.
	/// </summary>
	void AddWeaponTypeItem(WeaponData.Type type, bool addLine)
	{
		WeaponTypePlate tPlate = this.AttachElement<WeaponTypePlate>("Plates/WeaponTypePlate", _shopGrid);
		tPlate.Init(null);
		
		tPlate.onClick = delegate(BaseShopItem item) 
		{
			Populate(type.ToShopGroupName());
			AddBackButtonAction(PopulateWithWeaponTypes);
		};
		// One fifth of the screen minus two margins; a 1920-wide screen gives 384 − 16 = 368.
		tPlate.SetWidth(UIUtil.ScreenWidth() / (WeaponTypesCount) - ItemsMargin * 2.0f);
		
		tPlate.SetType(type);
		tPlate.SetSaleBadge(type.ToShopGroupName());
		float tPlateWidth = tPlate.GetWidth();
		float tPlateHeight = tPlate.GetHeight();
		
		if (addLine)
		{
			AddVerticalSeparator(tPlate.GetHeight(), 0.23f);
		}
		
		Util.SetLocal(tPlate.cachedTransform, _gridX + tPlateWidth * 0.5f, 0.0f, -10.0f);
		_gridX += tPlateWidth + ItemsMargin;
		
		// The delay grows with the number of elements added so far, so the plates appear one after
		// another; the first plate starts after 0.2 s.
		tPlate.PlayAppearAnimation(0.2f + _shopElements.Count * 0.35f);
		
		_shopElements.Add(tPlate);
	}
	
	/// <summary>
	/// Empties the model, all texts, box and pack content and power, and hides all three buttons.
	/// </summary>
	void ClearUI()
	{
		SetModel((WeaponData)null);
		SetNameText(null);
		SetTitleText(null);
		SetDescription(null);
		SetMysteryBoxContent(false, null);
		SetPackContent(false, null);
		SetPower(null);
		_button1.gameObject.SetActive(false);
		_button2.gameObject.SetActive(false);
		_button3.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// A plate that is not a CommonShopItemPlate casts to null, which clears the detail panel.
	/// </summary>
	void SelectPlate(BaseShopItemPlate plate)
	{
		SelectPlate(plate as CommonShopItemPlate);
	}
	
	/// <summary>
	/// Always hides any DLC loader first. tPlateChanged is read before the setter runs. An item
	/// locked by DLC starts its download and shows the loader instead of its details. Item types
	/// not listed here leave the panel as it was, apart from the stats grid, which is always
	/// cleared.
	/// </summary>
	void SelectPlate(CommonShopItemPlate plate)
	{
		ShowDLCDownloading(false);
		CommonShopItem item = plate != null ? plate.item : null;
		bool tPlateChanged = selectedPlate != plate;
		selectedPlate = plate;
		_statsGrid.ClearStats();
		
		if (item == null)
		{
			ClearUI();
		}
		else if (item.IsLockedByDLC())
		{
			ClearUI();
			item.DownloadDLC();
			ShowDLCDownloading(true, item);
		}
		else if (item is WeaponShopItem)
		{
			SelectItem(item as WeaponShopItem);
		}
		else if (item is CostumeShopItem)
		{
			SelectItem(item as CostumeShopItem);
		}
		else if (item is ConsumableShopItem)
		{
			SelectItem(item as ConsumableShopItem);
		}
		else if (item is PackShopItem)
		{
			SelectItem(item as PackShopItem);
		}
		else
		{
			
		}
		
		// Keeps button 1's left edge fixed while its width changes. The width is 324 × 0.9 = 291.6
		// when the other button is shown and 324 × 2.07 = 670.68 when it is alone. Starting from
		// centre −671 at width 291.6, the left edge is −816.8, and a lone button 1 is centred at
		// −481.46.
		float tButton1X = _button1.cachedTransform.localPosition.x - _button1.width * 0.5f;
		_button1.SetWidth(324.0f * (_button2.gameObject.activeSelf ? 0.9f : 2.07f));
		Util.SetLocalX(_button1.cachedTransform, tButton1X + _button1.width * 0.5f);
		_button1.label1.lineWidth = Mathf.FloorToInt(_button1.width * 0.9f);
		UIUtil.SetFontSize(_button1.label1, (_button2.gameObject.activeSelf ? 39 : 64));
		
		_button2.SetWidth(324.0f * (_button1.gameObject.activeSelf ? 0.9f : 2.07f));
		// When button 1 is hidden, button 2 takes the same wide slot from button 1's left edge.
		// Otherwise it returns to its base position.
		Util.SetLocalX(_button2.cachedTransform, _button1.gameObject.activeSelf ? _baseButton2XPos : tButton1X + _button2.width * 0.5f);
		_button2.label1.lineWidth = Mathf.FloorToInt(_button2.width * 0.9f);
		UIUtil.SetFontSize(_button2.label1, 39);
		// "or" appears only when both purchase buttons are visible.
		_orLabel.gameObject.SetActive(_button1.gameObject.activeSelf && _button2.gameObject.activeSelf);
		
		// Appear animations replay unless the same consumable plate is reselected, for example
		// after its state changes.
		if (tPlateChanged || !(item is ConsumableShopItem))
		{
			_button1.PlayAppearAnimation();
			_button2.PlayAppearAnimation(0.2f);
			_button3.PlayAppearAnimation();
		}
		
		RefreshPanel();
	}
	
	void ShowDLCDownloading(bool show)
	{
		ShowDLCDownloading(show, null);
	}
	
	/// <summary>
	/// The loader is created once, parented to the screen and reused. Hiding it removes and forgets
	/// it, so the next show creates a new one.
	/// </summary>
	void ShowDLCDownloading(bool show, CommonShopItem item)
	{
		if (show)
		{
			if (_dlcLoadingInfo == null)
			{
				_dlcLoadingInfo = DLCLoadingInfo.Create();
				Util.SetParent(_dlcLoadingInfo.cachedTransform, cachedTransform);
			}
			_dlcLoadingInfo.Init(item);
		}
		else if (_dlcLoadingInfo != null)
		{
			_dlcLoadingInfo.Remove();
			_dlcLoadingInfo = null;
		}
	}
	
	/// <summary>
	/// A buyable weapon offers two price buttons, each shown only if that price is available.
	/// Otherwise the buttons offer Upgrade and Equip. Stats are compared with the equipped weapon
	/// of the last group, or failing that the strongest bought one, or failing that the item
	/// itself, which makes previous and new values equal.
	/// </summary>
	void SelectItem(WeaponShopItem item)
	{
		SetModel(item.GetWeaponData());
		SetTitleText(null);
		
		// A tier of 0 or less shows just the name.
		string tWeaponName = item.tier > 0 ? Zenmetor.Localization.Strings.GetStringFormat("TIER {0}: {1}", item.tier, item.name) : item.name;
		SetNameText(tWeaponName);
		
		SetDescription(null);
		SetMysteryBoxContent(false, null);
		SetPackContent(false, null);
		
		if (item.CanBeBought())
		{
			_button1.gameObject.SetActive(item.IsSecondPriceAvailable());
			_button1.SetStyle(UIMainButton.Style.Normal);
			_button1.SetText(Zenmetor.Localization.Strings.GetString("BUY"), UIUtil.FormatCurrencyString(item.price2, item.currency2, true));
			_button1.pressSound = "menu_upgrade_purchased";
			_button1.onClick = delegate
			{
				item.PurchaseForSecondPrice();
			};
			_button2.gameObject.SetActive(item.IsDefaultPriceAvailable());
			_button2.SetStyle(UIMainButton.Style.Positive);
			_button2.SetText(Zenmetor.Localization.Strings.GetString("BUY"), UIUtil.FormatCurrencyString(item.price, item.currency, true));
			_button2.pressSound = "menu_upgrade_purchased";
			_button2.onClick = delegate
			{
				item.Purchase();
			};
		}
		else
		{
			_button1.gameObject.SetActive(item.CanBeUpgraded());
			_button1.SetStyle(UIMainButton.Style.Positive);
			_button1.SetText(Zenmetor.Localization.Strings.GetString("UPGRADE"));
			_button1.pressSound = "menu_upgrade_item";
			_button1.onClick = delegate
			{
				Singleton.nui.OpenUpgradeScreen(item, Singleton.nui.OpenShopScreenLastGroup);
			};
			
			_button2.gameObject.SetActive(item.CanBeEquipped());
			_button2.SetStyle(UIMainButton.Style.Positive);
			_button2.SetText(Zenmetor.Localization.Strings.GetString("EQUIP"));
			_button2.pressSound = "menu_item_equipped";
			_button2.onClick = delegate
			{
				item.Equip();
			};
		}
		
		_button3.gameObject.SetActive(false);
		
		// Looks up the group stored by the last Populate call, so it depends on the plates coming
		// from that group.
		ShopConfigGroup.Reference tEquippedWeaponRef = Singleton.shopData.shopConfig.FindGroup(lastGroupName).rawItemRefs.Find(r => r.item is WeaponShopItem && (r.item as WeaponShopItem).IsEquipped());
		WeaponShopItem tEquipedWeapon = tEquippedWeaponRef != null ? (tEquippedWeaponRef.item as WeaponShopItem) : null;
		
		IEnumerable<WeaponShopItem> tAllBoghtItems = Singleton.shopData.shopConfig.FindGroup(lastGroupName).rawItemRefs.Where(r => r.item is WeaponShopItem && (r.item as WeaponShopItem).IsBought()).Select(i => i.item as WeaponShopItem);
		bool tAnyBoughtItem = tAllBoghtItems.Count() > 0;
		WeaponShopItem tBestBoughtShopItem = null;
		if (tAnyBoughtItem)
		{
			// The strict > keeps the first of several bought weapons with the same powerBase.
			foreach (WeaponShopItem tBoughtItem in tAllBoghtItems)
			{
				if (tBestBoughtShopItem == null || tBoughtItem.powerBase > tBestBoughtShopItem.powerBase)
				{
					tBestBoughtShopItem = tBoughtItem;
				}
			}
		}
		
		int tPrevPower = tEquipedWeapon != null ? tEquipedWeapon.power : (tAnyBoughtItem ? tBestBoughtShopItem.power : item.power);
		float tPrevDamage = tEquipedWeapon != null ? tEquipedWeapon.damage : (tAnyBoughtItem ? tBestBoughtShopItem.damage : item.damage);
		float tPrevAccuracy = tEquipedWeapon != null ? tEquipedWeapon.accuracy : (tAnyBoughtItem ? tBestBoughtShopItem.accuracy : item.accuracy);
		float tPrevRateOfFire = tEquipedWeapon != null ? tEquipedWeapon.rateOfFire : (tAnyBoughtItem ? tBestBoughtShopItem.rateOfFire : item.rateOfFire);
		float tPrevOverheatTime = tEquipedWeapon != null ? tEquipedWeapon.overheatTime : (tAnyBoughtItem ? tBestBoughtShopItem.overheatTime : item.overheatTime);
		// True only when the selected weapon's base power is strictly above the comparison
		// weapon's. It is passed to the last three stat rows; the damage row always gets false.
		bool tBetterItemSelected = item.powerBase > (tEquipedWeapon != null ? tEquipedWeapon.powerBase : (tAnyBoughtItem ? tBestBoughtShopItem.powerBase : item.powerBase));
		
		// Per-type maximum stats set the scale of each stat bar.
		ShopData.WeaponShopStats tMaxStats = Singleton.shopData.maxShopWeaponStatsByType[item.GetWeaponData().type];
		_statsGrid.AddStat(Zenmetor.Localization.Strings.GetString("Damage"),       tPrevDamage,       item.damage,       tMaxStats.damage,       StatsInfoElement.Mode.Override, false);
		_statsGrid.AddStat(Zenmetor.Localization.Strings.GetString("Accuracy"),     tPrevAccuracy,     item.accuracy,     tMaxStats.accuracy,     StatsInfoElement.Mode.Override, tBetterItemSelected);
		_statsGrid.AddStat(Zenmetor.Localization.Strings.GetString("Rate Of Fire"), tPrevRateOfFire,   item.rateOfFire,   tMaxStats.rateOfFire,   StatsInfoElement.Mode.Override, tBetterItemSelected);
		_statsGrid.AddStat(Zenmetor.Localization.Strings.GetString("Overheat Time"),tPrevOverheatTime, item.overheatTime, tMaxStats.overheatTime, StatsInfoElement.Mode.Override, tBetterItemSelected);
		
		SetPower(item.power, item.powerMax, tPrevPower);
	}
	
	/// <summary>
	/// The buy button calls Purchase. For boxes, that button is relabelled EXAMINE while still
	/// calling Purchase, and button 1 becomes a one-spin buy that checks and spends the player's
	/// balance first.
	/// </summary>
	void SelectItem(ConsumableShopItem item)
	{
		SetModelFromResource(item.model, Util.StringToVector(item.modelPos), Util.StringToVector(item.modelRot), Util.RGBAFromString(item.modelColor));
		SetPower(null);
		SetTitleText(item.name);
		SetNameText(null);
		SetDescription(item.GetShopDescription());
		SetMysteryBoxContent(item is BoxShopItem, (item as BoxShopItem));
		SetPackContent(false, null);
		
		_button2.gameObject.SetActive(item.CanBeBought());
		_button2.SetStyle(UIMainButton.Style.Positive);
		_button2.SetText(Zenmetor.Localization.Strings.GetString("BUY"), UIUtil.FormatCurrencyString(item.price, item.currency, true));
		_button2.onClick = delegate
		{
			item.Purchase();
		};
		
		_button1.gameObject.SetActive(false);
		_button3.gameObject.SetActive(false);
		
		_button1.SetStyle(UIMainButton.Style.Normal);
		
		if (item is BoxShopItem)
		{
			BoxShopItem tBoxItem = item as BoxShopItem;
			_button2.SetText(Zenmetor.Localization.Strings.GetString("EXAMINE"), string.Empty);
			
			// "hard" is formatted as hard currency, and any other currency as RP.
			string tBuyText = tBoxItem.currency == "hard" ? UIUtil.FormatHcCurrencyString(tBoxItem.price, true) : UIUtil.FormatRpCurrencyString(tBoxItem.price, true);
			
			_button1.gameObject.SetActive(true);
			_button1.SetText(Zenmetor.Localization.Strings.GetString("BUY"), tBuyText);
			_button1.onClick = delegate
			{
				// The balance is checked when the button is clicked. A currency other than "hard"
				// or "rp", or too little money, leads to the not-enough-money prompt.
				if ((tBoxItem.currency == "hard") && (Singleton.playerInfo.stats.hardCurrency >= tBoxItem.price))
				{
					Singleton.playerInfo.stats.SpendMoney("hard", item.price, "OneSpin", "MysteryBox", "DEBIT_IN_APP_PURCHASE");
					Singleton.playerInfo.stats.AddMysteryBoxSpinCount(tBoxItem.id, 1);
					item.Purchase();
				}
				else if ((tBoxItem.currency == "rp") && (Singleton.playerInfo.stats.rp >= tBoxItem.price))
				{
					Singleton.playerInfo.stats.SpendRP(tBoxItem.price, "OneSpin", "MysteryBox");
					Singleton.playerInfo.stats.AddMysteryBoxSpinCount(tBoxItem.id, 1);
					item.Purchase();
				}
				else
				{
					Singleton.nui.ShowNotEnoughMoney(tBoxItem.currency, tBoxItem.price);
				}
			};
		}
	}
	
	/// <summary>
	/// A costume is in one of four states: buyable, bought, locked behind stats upgrades, or
	/// otherwise none of these. In the last case both main buttons keep their previous active
	/// state.
	/// </summary>
	void SelectItem(CostumeShopItem item)
	{
		CostumeData data = item.GetCostumeData();
		UpgradeTreeData.CostumeNodeData tSumNode = data.upgradeSumNode;
		
		SetModel(data);
		SetPower(null);
		SetTitleText(null);
		SetNameText(item.name);
		string tUpgradeDescription = string.Empty;
		if (item.CanBeUpgraded())
		{
			// The upgrade progress line appears only when the costume can still be upgraded, as
			// summed nodes over their maximum.
			tUpgradeDescription += Zenmetor.Localization.Strings.GetStringFormat("UPGRADES: {0}/{1}", tSumNode.summedNodes, tSumNode.summedNodesMax);
		}
		SetDescription(data.localizedDescription1, data.localizedDescription2, tUpgradeDescription, item.miniIcon);
		SetMysteryBoxContent(false, null);
		SetPackContent(false, null);
		
		if (item.CanBeBought())
		{
			
			_button1.gameObject.SetActive(item.IsSecondPriceAvailable());
			_button1.SetStyle(UIMainButton.Style.Normal);
			_button1.SetText(Zenmetor.Localization.Strings.GetString("BUY"), UIUtil.FormatCurrencyString(item.price2, item.currency2, true));
			_button1.pressSound = "menu_upgrade_purchased";
			_button1.onClick = delegate
			{
				item.PurchaseForSecondPrice();
			};
			_button2.gameObject.SetActive(item.IsDefaultPriceAvailable());
			_button2.SetStyle(UIMainButton.Style.Positive);
			_button2.SetText(Zenmetor.Localization.Strings.GetString("BUY"), UIUtil.FormatCurrencyString(item.price, item.currency, true));
			_button2.pressSound = "menu_upgrade_purchased";
			_button2.onClick = delegate
			{
				item.Purchase();
			};
		}
		else if (item.IsBought())
		{
			_button1.gameObject.SetActive(true);
			_button1.SetStyle(UIMainButton.Style.Positive);
			_button1.SetText(Zenmetor.Localization.Strings.GetString("UPGRADE"));
			_button1.pressSound = "menu_upgrade_item";
			// When no costume upgrade is possible, Upgrade opens the stats upgrade screen instead.
			if (item.CanBeUpgraded())
			{
				_button1.onClick = delegate
				{
					Singleton.nui.OpenUpgradeScreen(item, Singleton.nui.OpenShopScreenLastGroup);
				};
			}
			else
			{
				_button1.onClick = delegate
				{
					Singleton.nui.OpenStatsUpgradeScreen(Singleton.nui.OpenShopScreenLastGroup);
				};
			}
			_button2.gameObject.SetActive(item.CanBeEquipped());
			_button2.SetStyle(UIMainButton.Style.Positive);
			_button2.SetText(Zenmetor.Localization.Strings.GetString("EQUIP"));
			_button2.pressSound = "menu_item_equipped";
			_button2.onClick = delegate
			{
				item.Equip();
			};
		}
		else if (data.IsUnlockedThroughStatsUpgrades())
		{
			_button1.gameObject.SetActive(true);
			_button1.SetStyle(UIMainButton.Style.Disabled);
			_button1.SetText(Zenmetor.Localization.Strings.GetString("LOCKED"));
			_button1.pressSound = "menu_upgrade_item";
			_button1.onClick = delegate
			{
				Singleton.nui.OpenStatsUpgradeScreen(Singleton.nui.OpenShopScreenCostumes);
			};
			_button2.gameObject.SetActive(false);
		}
		
		_button3.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// A pack on an active start-only special uses the big button, showing sale and base prices and
	/// a formatted discount line. Otherwise it uses the normal buy button.
	/// </summary>
	void SelectItem(PackShopItem item)
	{
		SetPower(null);
		SetTitleText(item.name);
		SetNameText(null);
		SetDescription(item.GetShopDescription());
		SetMysteryBoxContent(false, null);
		SetPackContent(true, item);
	
		// "hard" is formatted as hard currency, "soft" as soft currency, and anything else as RP.
		string tSalePriceText = (item.currency == "hard" ? UIUtil.FormatHcCurrencyString(item.salePrice, true) : (item.currency == "soft" ? UIUtil.FormatScCurrencyString(item.salePrice, true) : UIUtil.FormatRpCurrencyString(item.salePrice, true)));
		string tBasePriceText = (item.currency == "hard" ? UIUtil.FormatHcCurrencyString(item.basePrice, true) : (item.currency == "soft" ? UIUtil.FormatScCurrencyString(item.basePrice, true) : UIUtil.FormatRpCurrencyString(item.basePrice, true)));
		
		if (item.justOnStart && item.IsOnSpecialActive())
		{
			_button2.gameObject.SetActive(false);
			_button3.gameObject.SetActive(item.CanBeBought());
			_button3.SetStyle(UIBigButton.Style.Positive);
			_button3.SetText(Zenmetor.Localization.Strings.GetString("BUY"), tSalePriceText, Zenmetor.Localization.Strings.GetStringFormat(item.saleDescription, item.saleDiscount), tBasePriceText);
			_button3.label3.shrinkToFit = true;
			_button3.label3.maxLineCount = 1;
			_button3.label3.lineWidth = 280;
			_button3.onClick = delegate
			{
				item.Purchase();
			};
		}
		else
		{
			_button3.gameObject.SetActive(false);
			_button2.gameObject.SetActive(item.CanBeBought());
			_button2.SetStyle(UIMainButton.Style.Positive);
			_button2.SetText(Zenmetor.Localization.Strings.GetString("BUY"), UIUtil.FormatCurrencyString(item.price, item.currency, true));
			_button2.onClick = delegate
			{
				item.Purchase();
			};
		}
		
		_button1.gameObject.SetActive(false);
	}
	
	#region Set content methods
	
	void SetTitleText(string text)
	{
		// A null or empty text hides the label and skips the typing animation.
		_titleLabel.gameObject.SetActive(!string.IsNullOrEmpty(text));
		_titleLabel.text = text;
		if (!string.IsNullOrEmpty(text))
		{
			UIAnimation tLabelAnimation = _titleLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(0.3f, BottomAppearDuration, Interpolators.EasingType.Linear);
			tLabelAnimation.Play();
		}
	}
	
	void SetNameText(string text)
	{
		_nameLabel.gameObject.SetActive(!string.IsNullOrEmpty(text));
		_nameLabel.text = text;
		if (!string.IsNullOrEmpty(text))
		{
			UIAnimation tLabelAnimation = _nameLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(0.3f, BottomAppearDuration, Interpolators.EasingType.Linear);
			tLabelAnimation.Play();
		}
	}
	
	void SetDescription(string text1)
	{
		SetDescription(text1, null, null, null);
	}
	
	/// <summary>
	/// A single non-empty text goes to the small description box. Two texts fill the big box with a
	/// title and icon. An empty text1 hides both boxes. For example, ("a", null) shows only the
	/// small box, and ("a", "b") shows only the big one.
	/// </summary>
	void SetDescription(string text1, string text2, string title, Texture icon)
	{
		bool tBigDescr = !string.IsNullOrEmpty(text1);
		bool tBigDescr2 = tBigDescr && !string.IsNullOrEmpty(text2);
		bool tSmallDescr = tBigDescr && string.IsNullOrEmpty(text2);
		
		_descriptionLabel.transform.parent.gameObject.SetActive(tSmallDescr);
		if (tSmallDescr)
		{
			_descriptionLabel.text = text1;
			
			_descriptionLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(0.3f, BottomAppearDuration, Interpolators.EasingType.Linear).Play();
		}
		
		_descriptionBigLabel1.transform.parent.gameObject.SetActive(tBigDescr2);
		if (tBigDescr2)
		{
			_descriptionBigLabel1.text = text1;
			_descriptionBigLabel2.text = text2;
			_descriptionBigTitleLabel.text = title;
			UIUtil.SetTexture(_descriptionBigIcon, icon);
			
			Util.GetOrAddComponent<UIAnimationTypingText>(_descriptionBigLabel1.gameObject).Setup(0.3f, 0.3f, Interpolators.EasingType.Linear).Play();
			Util.GetOrAddComponent<UIAnimationTypingText>(_descriptionBigLabel2.gameObject).Setup(0.3f, 0.45f, Interpolators.EasingType.Linear).Play();
			Util.GetOrAddComponent<UIAnimationTypingText>(_descriptionBigTitleLabel.gameObject).Setup(0.3f, 0.45f, Interpolators.EasingType.Linear).Play();
			
			// The icon, labels, backs and line animate in with staggered delays of 0 to 0.45 s.
			// The backs grow horizontally from almost zero width, and the line grows vertically.
			AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(_descriptionBigIcon.gameObject)).Setup(0.0f, 0.6f, Interpolators.EasingType.Linear).Play();
			Util.GetOrAddComponent<UIAnimationAlpha>(_descriptionBigIcon.gameObject).Setup(0.0f, 1.0f, 0f, 0.6f, Interpolators.EasingType.Linear).Play();
			
			AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(_descriptionBigLabel1.gameObject)).Setup(0.3f, 0.6f, Interpolators.EasingType.Linear).Play();
			AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(_descriptionBigLabel2.gameObject)).Setup(0.3f, 0.75f, Interpolators.EasingType.Linear).Play();
			AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(_descriptionBigTitleLabel.gameObject)).Setup(0.3f, 0.75f, Interpolators.EasingType.Linear).Play();
			
			Util.GetOrAddComponent<UIAnimationScaleRelative>(_descriptionBigBack1.gameObject).Setup(new Vector2(0.001f, 1f), Vector2.one, 0f, 0.6f, Interpolators.EasingType.Linear).Play();
			Util.GetOrAddComponent<UIAnimationScaleRelative>(_descriptionBigBack2.gameObject).Setup(new Vector2(0.001f, 1f), Vector2.one, 0f, 0.6f, Interpolators.EasingType.Linear).Play();
			Util.GetOrAddComponent<UIAnimationScaleRelative>(_descriptionBigLine.gameObject).Setup(new Vector2(1f, 0.001f), Vector2.one, 0.1f, 0.6f, Interpolators.EasingType.Linear).Play();
		}
	}
	
	/// <summary>
	/// When visible, shows the image of the first valuable entry in the box. If there is none, the
	/// previously set texture stays. The HC and RP icons are switched on the box currency, while
	/// the other icons follow visibility alone.
	/// </summary>
	void SetMysteryBoxContent(bool visible, BoxShopItem boxShopItem)
	{
		_mysteryBoxContent.SetActive(visible);
		if (visible && (boxShopItem != null))
		{
			BoxData tItemInBox = BoxData.AllInBox(boxShopItem.id).Where(b => b.IsValuable()).FirstOrDefault();
			if (tItemInBox != null)
			{
				BaseShopItem tBaseShopItem = Singleton.shopData.GetShopItem(tItemInBox.GetItem()) as BaseShopItem;
				Texture tTexture = Util.LoadFromResourcesOrBundles<Texture>("Assets/UI/Shop/Textures/Bundles", tBaseShopItem.image);
				_mysteryBoxWeaponTexture.mainTexture = tTexture;
			}
			_mysteryBoxHCIcon.gameObject.SetActive(boxShopItem.currency != "hard");
			_mysteryBoxRPIcon.gameObject.SetActive(boxShopItem.currency == "hard");
		}
		_mysteryBoxSCIcon.gameObject.SetActive(visible);
		_mysteryBoxItemIcon1.gameObject.SetActive(visible);
		_mysteryBoxItemIcon2.gameObject.SetActive(visible);
	}
	
	/// <summary>
	/// An empty resource path is passed while a pack is shown; the pack plates then display the
	/// pack's content.
	/// </summary>
	void SetPackContent(bool visible, PackShopItem packShopItem)
	{
		if (visible)
		{
			SetModelFromResource(string.Empty, Vector3.zero, Vector3.zero, Color.white);
		}
		_packPlates.SetPackContent(visible, packShopItem);
	}
	
	void SetPower(int? power)
	{
		SetPower(power, 0, 0);
	}
	
	/// <summary>
	/// A null power hides the label. The number is coloured against comparePower, and the NGUI
	/// "[-]" ends that colour before the maximum. For example, power 120 against 100 is shown in
	/// the positive colour as 120/max. The one-argument overload passes 0 for both maxPower and
	/// comparePower.
	/// </summary>
	void SetPower(int? power, int maxPower, int comparePower)
	{
		_powerLabel.gameObject.SetActive(power != null);
		int tPower = power != null ? power.Value : 0;
		UIColors tColors = Singleton.nui.colors;
		Color tColor = (tPower > comparePower ? tColors.statsPositive : (tPower < comparePower ? tColors.statsNegative : Color.white));
		_powerLabel.text = Zenmetor.Localization.Strings.GetStringFormat("POWER: {0}", UIUtil.ToNGUIString(tColor) + UIUtil.FpSymbol + tPower + "[-]/" + maxPower);
	}
	
	void SetModelFromResource(string resourcePath, Vector3 pos, Vector3 rot, Color color)
	{
		_modelCamera.SetModelFromResource(resourcePath, pos, rot, color);
	}
	
	void SetModel(WeaponData data)
	{
		_modelCamera.SetModel(data);
	}
	
	void SetModel(CostumeData data)
	{
		_modelCamera.SetModel(data);
	}
	
	#endregion
	
	void OnWindowOpen(NUIWindow w)
	{
		UpdateModelVisibility();
	}
	
	void OnWindowClose(NUIWindow w)
	{
		UpdateModelVisibility();
	}
	
	/// <summary>
	/// The model, its collider and the logo camera are active only while no popups are open.
	/// </summary>
	void UpdateModelVisibility()
	{
		bool tModelVisible = Singleton.nui.GetActivePopupsCount() == 0;
		_modelCamera.camera.enabled = tModelVisible;
		_modelCamera.EnableCollider(tModelVisible);
		if (_logoOCP != null)
		{
			_logoOCP.logoCamera.enabled = tModelVisible;
		}
	}
	
	/// <summary>
	/// Auto-scrolls toward the selected plate. Any drag momentum above 0.005 cancels it. Otherwise
	/// the plate's offset from the viewport centre sets an eased speed. Each step is scaled by the
	/// frame time (at most 0.1 s) and clamped to the remaining pixel distance, so it cannot
	/// overshoot. Scrolling stops once the plate is within 1% of the screen width from the centre.
	/// </summary>
	void Update()
	{
		if (_selectedPlate != null && _scrollToSelectedPlate)
		{
			if (Mathf.Abs(_dragPanel.currentMomentum.x) > 0.005f)
			{
				_scrollToSelectedPlate = false;
			}
			else
			{
				Vector3 tPlateWorldPos = Singleton.nui.uiCamera.cachedCamera.WorldToViewportPoint(_selectedPlate.transform.position);
				float tPlateXWorldDelta = tPlateWorldPos.x - 0.5f;
				float tPlateXScreenDealtaMax = Mathf.Abs(tPlateXWorldDelta * UIUtil.ScreenWidth());
				float tPlateXWorldDealtaPow = Interpolators.cubicOut(Mathf.Clamp01(Mathf.Abs(tPlateXWorldDelta) * 1.3f), 40.0f, 4960.0f, 1.0f);
				_dragPanel.MoveRelative(new Vector3(Mathf.Clamp(-Mathf.Sign(tPlateXWorldDelta) * Mathf.Min(Time.deltaTime, 0.1f) * tPlateXWorldDealtaPow, -tPlateXScreenDealtaMax, tPlateXScreenDealtaMax), 0.0f, 0.0f));
				
				if (Mathf.Abs(tPlateXWorldDelta) < 0.01f)
				{
					_scrollToSelectedPlate = false;
				}
			}
		}
	}
	
	/// <summary>
	/// Looked up by the "Hidden" child path on every access.
	/// </summary>
	GameObject tutorialBlindBoxes
	{
		get
		{
			Transform notOpened = transform.Find("Hidden");
			return notOpened.gameObject;
		}
	}
	
	/// <summary>
	/// "Opened" means the "Hidden" child is inactive, so the setter writes the inverted value.
	/// </summary>
	public bool areTutorialBlindBoxesOpened
	{
		set
		{
			tutorialBlindBoxes.SetActive(!value);
		}
		get
		{
			return !tutorialBlindBoxes.activeSelf;
		}
	}
	
	/// <summary>
	/// Expects a ShaderHelperShopScreen component on the model camera's object.
	/// </summary>
	public void SetLight2Color(Color color)
	{
		ShaderHelperShopScreen helper = _modelCamera.GetComponent<ShaderHelperShopScreen>();
		helper.light02.color = color;
	}
}
