/*
 * Base plate for one node of an upgrade tree, bound to a node data object and an entity id. Awake
 * must run before Init, because Init uses the selection animations that Awake creates. Init stores
 * the node and its type setting, clears the selection, and derives a State from the player's saved
 * upgrade record and the node's lock and completion checks. The subclass's OnStateChanged is
 * called whenever that state differs from the previous one, and always during Init. Buy routes a
 * purchase by state, and selection drives fade, scale and breathing animations on the selection
 * sprite and the outline.
 */
using UnityEngine;
using StatsSaveController = StatsSave.Controller;

public abstract class UpgradeTreeNodePlate : NUIElement
{
	/// <summary>
	/// Subclasses set justCompleted and justFailed when their finish animations end, and selecting
	/// the plate clears all three flags.
	/// </summary>
	public bool justCompleted;
	public bool justFailed;
	public bool justSuccess;
	
	protected UISprite _back;
	protected UISprite _selection;
	protected UISprite _outline;

	private UIBaseButton _button;
	/// <summary>
	/// This is captured in Awake, and every selection scale animation and UpdateVisual work
	/// relative to it.
	/// </summary>
	protected Vector3 _selectionOriginalScale;
	
	/// <summary>
	/// This starts as true so that the first "selected = false" in Init passes the equality check
	/// and actually runs the setter.
	/// </summary>
	private bool _selected = true;
	
	private UIAnimationScaleAbsolute _selectionScaleAnim;
	private UIAnimationAlpha _selectionAlphaAnim;
	private UIAnimation _selectionBreathAnim;

	//runtime change
	protected UpgradesSave.Upgrade _upgrade;
	
	public System.Action<UpgradeTreeNodePlate> onClick;
	
	public UpgradeTreeData.NodeData node
	{ get; private set; }
	
	public string entityId
	{  get; private set;  }
	
	/// <summary>
	/// Awake sets this to false, and subclasses set it to true when state-change visuals finish;
	/// the setter is public so that readers can reset it.
	/// </summary>
	public bool stateChanged
	{ get; set; }
	
	protected UpgradeNodesSettings _settings;
	protected UpgradeNodesSettings.UpgradeTypeSetting _setting;
	
	public float scale
	{ get {return _setting.scale;} }
	
	/// <summary>
	/// The back sprite width is multiplied by the type setting's scale, so a 200-wide sprite with
	/// scale 0.8 gives 160.
	/// </summary>
	public float width
	{ get {return UIUtil.GetWidth(_back) * scale;} }
	
	public State state
	{ get; private set; }
	
	public enum State
	{
		Locked		= 0,
		Available	= 1,
		Upgrading	= 2,
		Upgraded	= 3
	}
	
	public UpgradesSave.Upgrade GetUpgrade()
	{
		return _upgrade;
	}
	
	/// <summary>
	/// This is true only when a saved record exists and its completion animation has not yet been
	/// marked as played; subclasses set completePlayed when they play it.
	/// </summary>
	public bool ShouldPlayComplete()
	{
		return _upgrade != null && !_upgrade.completePlayed;
	}
	
	/// <summary>
	/// Child sprites are looked up by name. The scale and alpha animations are added once and kept
	/// after they finish so they can be reused; the breathing animation is optional, which is why
	/// it gets null checks.
	/// </summary>
	protected virtual void Awake()
	{
		GetComponent<UISprite>(ref _back, "Back");
		GetComponent<UISprite>(ref _selection, "Selection");
		GetComponent<UISprite>(ref _outline, "Outline");
		stateChanged = false;

		_selectionOriginalScale = _selection.cachedTransform.localScale;
		_selectionBreathAnim	= _selection.gameObject.GetComponent<UIAnimationAlpha>();
		_selectionScaleAnim		= _selection.gameObject.AddComponent<UIAnimationScaleAbsolute>();
		_selectionAlphaAnim		= _selection.gameObject.AddComponent<UIAnimationAlpha>();
		_selectionScaleAnim.destroyOnFinish = false;
		_selectionAlphaAnim.destroyOnFinish = false;
		
		_button = GetComponent<UIBaseButton>();
        // Button clicks are forwarded to onClick with this plate as the argument, and only when a
        // handler is attached.
        _button.onClick += () =>
		{
			if(onClick != null)
			{
				onClick(this);
			}
		};
	}
	
	public virtual void Init(
		UpgradeTreeData.NodeData node_, 
		string entity,
		UpgradeNodesSettings settings)
	{
		node = node_;
		entityId = entity;
		_settings = settings;
		// The visual setting is chosen from the node's upgrade type; scale and width read from it.
		_setting = _settings.GetSetting(node.GetUpgradeType());
		selected = false;
		// This stops the fade that the setter on the line above has just started.
		_selectionAlphaAnim.Stop();
		// Passing true forces OnStateChanged to run even when the computed state equals the
		// default Locked.
		UpdateState(true);
		UpdateVisual();
	}

	public virtual bool CanBeSelected()
	{
		return true;
	}
	
	public bool selected
	{
		get { return _selected; }
		set
		{
			// Assigning the same value again returns here, so repeated assignments do not restart
			// any animation.
			if (_selected == value)
				return;
			
			if(_selectionBreathAnim != null)
			{
				_selectionBreathAnim.Stop();
			}	
			
			_selected = value;
			// Selecting fades the sprite from 0 to 1, and deselecting fades it from 1 to 0, both
			// over 0.4 s.
			_selectionAlphaAnim.
				Setup(_selected ? 0 : 1, _selected ? 1 : 0, 0f, 0.4f, Interpolators.EasingType.Linear).
				Play();
			
			if (_selected)
			{
				justCompleted	= false;
				justFailed		= false;
				justSuccess 	= false;

				// Inside this branch _selected is always true, so the sprite shrinks from 2.1
				// times its original scale to 1 times over 0.4 s.
				_selectionScaleAnim.
					Setup(_selectionOriginalScale * (_selected ? 2.1f : 1f),
					      _selectionOriginalScale * (_selected ? 1f : 2.1f),
						0f, 0.4f, Interpolators.EasingType.ExponentialOut).
						Play();
				
				if(_selectionBreathAnim != null)
				{
					// A 0.5 s delay lets the breathing animation start after the 0.4 s entrance
					// has ended.
					_selectionBreathAnim.delayBeforeStart = 0.5f;
					_selectionBreathAnim.Play();
				}
			}
			// The outline animation plays while selected and stops, with visuals reset, when
			// deselected.
			PlaySelecteed(!_selected);
		}
	}
	
	public void Buy1()
	{
		Buy(true);	
	}
	
	public void Buy2()
	{
		Buy(false);	
	}
	
	/// <summary>
	/// If any upgrade for this entity is already in progress, starting a new one is refused. A
	/// breakthrough node paid with the first price only checks funds here and hands the plate to
	/// ChanceUpgradePopup, with no money spent at this point. An upgrading node is finished for
	/// hard currency, and Locked or Upgraded nodes only refresh their state.
	/// </summary>
	public virtual void Buy(bool firstPrice)
	{				
		if(state == State.Available)
		{
			if(Singleton.playerInfo.upgrades.GetUpgradesInProcessCount(entityId) > 0)
			{
				Singleton.nui.ShowInfoPopup(Zenmetor.Localization.Strings.GetString("You must finish researching other node."));
			}
			else if (IsBreakthroughNode() && firstPrice)
			{
				if (CheckEnoughRunUpgradeMoney(firstPrice))
				{
					ChanceUpgradePopup.Open().Init(this);
				}
			}
			else
			{
				TryRunUpgrade(firstPrice);
			}
		}
		else if(state == State.Upgrading)
		{
			InstantUpgrade();
		}

		UpdateState();
	}

	/// <summary>
	/// The currency and price pair is picked by firstPrice, and a not-enough-money popup is shown
	/// when the check fails.
	/// </summary>
	bool CheckEnoughRunUpgradeMoney(bool firstPrice)
	{
		StatsSaveController stats = Singleton.playerInfo.stats;
		string currency = firstPrice ? node.currency1 : node.currency2;
		int amount = firstPrice ? node.price1 : node.price2;
		var isEnoughMoney = stats.IsEnoughMoney(currency, amount);
		if( !isEnoughMoney)
		{
			Singleton.nui.ShowNotEnoughMoney(currency, amount);
		}
		return isEnoughMoney;
	}

	bool CheckEnoughInstantUpgradeMoney()
	{
		StatsSaveController stats = Singleton.playerInfo.stats;
		var isEnoughMoney = stats.IsEnoughMoney("hard", node.instantHC);
		if( !isEnoughMoney)
		{	
			Singleton.nui.ShowNotEnoughMoney("hard", node.instantHC);
		}
		return isEnoughMoney;
	}

	/// <summary>
	/// The Yes button reads, for example, "Yes (50 HC)" when instantHC is 50, and it calls
	/// InstantUpgrade.
	/// </summary>
	void ShowInstantUpgradePopup()
	{
		InfoPopup popup = InfoPopup.Open();
		popup.Init(Zenmetor.Localization.Strings.GetString("Info"), Zenmetor.Localization.Strings.GetString("Would like to instant upgrade?"));
		popup.AddButton(string.Format("{0} ({1} {2})", 
			Zenmetor.Localization.Strings.GetString("Yes"),
			node.instantHC,
			Zenmetor.Localization.Strings.GetString("HC")), 
		                UIMainButton.Style.Positive,
		                InstantUpgrade);
		popup.AddButton("No");
	}

	void TryRunUpgrade(bool firstPrice)
	{
		StatsSaveController stats = Singleton.playerInfo.stats;
		
		if(CheckEnoughRunUpgradeMoney(firstPrice))
		{
			// Money is spent only after the balance check passes, and only then does the upgrade
			// start.
			stats.SpendMoney(
				firstPrice ? node.currency1 : node.currency2,
				firstPrice ? node.price1 : node.price2,
				node.name + " " + node.label,
				"Upgrade",
				"DEBIT_IN_APP_PURCHASE");
			RunUpgrade(firstPrice);
		}
	}

	void RunUpgrade(bool firstPrice)
	{
		string curr = firstPrice ? node.currency1 : node.currency2;
		// Paying in "hard" completes the node at once, while any other currency starts a timed
		// upgrade.
		if(curr == "hard")
		{
			node.CompleteUpgrade(entityId, true);	
		}
		else
		{
			node.RunUpgrade(entityId);	
		}
		UpdateState();
	}
	
	public virtual void PlayUpgradeFail()
	{
	}

	void InstantUpgrade()
	{
		if(CheckEnoughInstantUpgradeMoney())
		{
			// The instant price is always charged in "hard" currency and is tagged with the entity
			// id and node id.
			Singleton.playerInfo.stats.SpendMoney("hard", node.instantHC, "InstantUpgrade", 
			                                      entityId + "_node" + node.nodeId, "DEBIT_IN_APP_PURCHASE");
			node.CompleteUpgrade(entityId, true);
			UpdateState();
		}
	}

	public void FreeInstantUpgrade()
	{
		// No money is charged here, and false is passed where the paid paths pass true.
		node.CompleteUpgrade(entityId, false);
		UpdateState();
	}
	
	public void UpdateState()
	{
		UpdateState(false);
	}

	/// <summary>
	/// Precedence with a saved record is: completed, then started, then locked, then Available
	/// unless the node reports itself completed. Without a record, only the lock and completion
	/// checks apply. _upgrade is replaced only when a record is found.
	/// </summary>
	void UpdateState(bool fromInit)
	{
		State oldState = state;
		UpgradesSave.Upgrade upgrade = Singleton.playerInfo.upgrades.GetUpgrade(entityId, node);

		// if node could start already
		if (upgrade != null)
		{
			_upgrade = upgrade;
			if (upgrade.completed)
			{
				state = State.Upgraded;
			}
			else if (upgrade.hasBeenStartedContinuous)
			{
				state = State.Upgrading;
			}
			else if (node.IsLocked(entityId))
			{
				state = State.Locked;
			}
			else
			{
				State tmp = State.Available;
				if(node.IsCompleted(entityId))
				{
					tmp = State.Upgraded;
				}
				state = tmp;
			}
		}
		else
		{
			if (node.IsLocked(entityId))
			{
				state = State.Locked;
			}
			else
			{
				State tmp = State.Available;
				if(node.IsCompleted(entityId))
				{
					tmp = State.Upgraded;
				}
				state = tmp;
			}
		}
		
		if (oldState != state || fromInit)
		{
			OnStateChanged(fromInit);
		}
	}
	
	protected abstract void OnStateChanged(bool fromInit);
	
	/// <summary>
	/// This resets the plate to uniform setting scale, the selection sprite to its original scale,
	/// and the click box to 210 by 210.
	/// </summary>
	protected virtual void UpdateVisual()
	{
		cachedTransform.localScale = new Vector3(_setting.scale, _setting.scale, _setting.scale);
		_selection.cachedTransform.localScale = _selectionOriginalScale * 1f;
		_button.boxCollider.size = new Vector3(210, 210, 0) * 1f;
	}
	
	public bool IsUpgraded()
	{
		return state == State.Upgraded;
	}
	
	public bool IsUpgrading()
	{
		// Both the cached state and the saved record must report upgrading for this to return
		// true.
		return state == State.Upgrading && _upgrade.IsUpgrading();
	}
	
	protected virtual void Update()
	{
	}

	public virtual void PlayCompleteAnimation()
	{
	}

	/// <summary>
	/// The outline's "selecteed" animation is fetched on first use and cached; stopping it also
	/// calls UpdateVisual to restore the scales.
	/// </summary>
	UIAnimation _selecteedAnim;
	public void PlaySelecteed(bool stop)
	{
		if(_selecteedAnim == null)
		{
			_selecteedAnim = _outline.GetUIAnimationById("selecteed");
		}
		if(!stop)
		{
			_selecteedAnim.Play();
		}
		else
		{
			_selecteedAnim.Stop();
			UpdateVisual();
		}
	}

	public abstract bool IsBreakthroughNode();
	
	public abstract string GetDescription();
}
