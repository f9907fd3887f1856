/*
 * Runs a mystery-box popup with a horizontal strip of item cards built from the box's data. Buying
 * spins with hard currency or RP only raises a stored spin count. Update starts the Spin coroutine
 * whenever that count is positive and the popup is idle. The coroutine picks the drop first, then
 * scrolls the cards while moving the front card to the right end, and slows so the dropped card
 * stops mid-strip. Claiming the reward uses up one spin and returns to idle, so queued spins play
 * one after another. Init must follow Awake.
 */
using System.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Zenmetor.Localization;

public class MysteryBoxPopup : NUIPopup
{
	/// <summary>
	/// Optional prefab spawned at the effect anchor when the reward is claimed; each instance is
	/// destroyed after two seconds.
	/// </summary>
	public GameObject RewardEffect;
	public float RewardEffectDelay;
	/// <summary>
	/// Optional prefab spawned when the strip stops; it is removed a quarter second after the
	/// claim.
	/// </summary>
	public GameObject ClaimEffect;
	
	/// <summary>
	/// Idle lets Update start a spin, and Spinning keeps the strip accelerating. Stopped lets the
	/// strip slow down; closing while Stopped grants the winning reward in OnDeactivate.
	/// </summary>
	private enum State
	{
		Idle,
		Spinning,
		Stopped
	};
	
	private string _boxName = "box_hc";
	private UILabel _title;
	private UILabel _label;
	private UISimpleButton _closeButton;
	private UIMainButton _spinOnceButton;
	private UIMainButton _spinFiveTimesButton;
	private UIMainButton _stopButton;
	
	/// <summary>
	/// Card count of the box, refreshed by FillItems. It gives the length of one lap and the middle
	/// slot.
	/// </summary>
	private int _numMysteryBoxItems;
	/// <summary>
	/// Spacing in local units between neighbouring cards.
	/// </summary>
	private const float MysteryBoxItemOffset = 600.0F;
	private int _spinOncePriceRP;
	private int _spinFiveTimesPriceRP;
	/// <summary>
	/// Defaults of 10 and 30 until Init replaces them. A positive HC price makes the buy buttons
	/// try hard currency first.
	/// </summary>
	private int _spinOncePriceHC = 10;
	private int _spinFiveTimesPriceHC = 30;
	
	private List<MysteryBoxItem> _mysteryBoxItems = new List<MysteryBoxItem>();
	
	private UISprite _lowerArrow;
	private UISprite _upperArrow;
	private UISprite _leftArrow;
	private UISprite _rightArrow;
	
	private UIDraggablePanel _dragPanel;
	private BoxCollider _dragInput;

	private Transform _treeContainer;
	
	private GameObject _effect;
	
	private State _state;
	
	/// <summary>
	/// Id chosen by DropItem for the current spin, compared as a string against each card's data.
	/// </summary>
	private Zenmetor.RuntimeDataProtection.Encrypted<string> droppedItem;
	
	public static MysteryBoxPopup Open()
	{
		return NUIWindow.Open<MysteryBoxPopup>();
	}
	
	/// <summary>
	/// Looks up child widgets by path and wires the buttons; Init later sets the real box and
	/// prices.
	/// </summary>
	private void Awake()
	{
		transform.position += Vector3.forward * -0.5f;
		
		GetComponent(ref _title, "Top/PopupTitle/Label");
		_title.text = Strings.GetString("MYSTERY BOX");
		
		GetComponent(ref _label, "Center/Label");
		
		GetComponent(ref _closeButton, "Top/CloseButton");
		_closeButton.onClick = () => { Close(); };
		
		GetComponent(ref _spinOnceButton, "Bottom/SpinOnceButton");
		// Hard currency is tried first when it has a price, then RP, else the not-enough-money
		// popup opens. Paying only adds to the spin count, which Update turns into a spin.
		_spinOnceButton.onClick = () => {
			if(_spinOncePriceHC > 0 &&
				Singleton.playerInfo.stats.hardCurrency >= _spinOncePriceHC)
			{
				Singleton.playerInfo.stats.SpendMoney("hard", _spinOncePriceHC, "OneSpin", "MysteryBox", "DEBIT_IN_APP_PURCHASE");
				Singleton.playerInfo.stats.AddMysteryBoxSpinCount(_boxName, 1);
			}
			else if(_spinOncePriceRP > 0 && Singleton.playerInfo.stats.rp >= _spinOncePriceRP)
			{
				Singleton.playerInfo.stats.SpendRP(_spinOncePriceRP, "OneSpin", "MysteryBox");
				Singleton.playerInfo.stats.AddMysteryBoxSpinCount(_boxName, 1);
			}			
			else
				Singleton.nui.ShowNotEnoughMoney(_spinOncePriceHC  > 0 ? "hard" : "rp", _spinOncePriceHC);
		};
		
		GetComponent(ref _spinFiveTimesButton, "Bottom/SpinFiveTimesButton");
		// Charges the five-spin price and adds five spins, which Spin plays one at a time.
		_spinFiveTimesButton.onClick = () => {
			if(_spinFiveTimesPriceHC > 0 &&
				Singleton.playerInfo.stats.hardCurrency >= _spinFiveTimesPriceHC)
			{
				Singleton.playerInfo.stats.SpendMoney("hard", _spinFiveTimesPriceHC, "FiveSpins", "MysteryBox", "DEBIT_IN_APP_PURCHASE");
				Singleton.playerInfo.stats.AddMysteryBoxSpinCount(_boxName, 5);
			}
			else if(_spinFiveTimesPriceRP > 0 && Singleton.playerInfo.stats.rp >= _spinFiveTimesPriceRP)
			{
				Singleton.playerInfo.stats.SpendRP(_spinFiveTimesPriceRP, "FiveSpins", "MysteryBox");
				Singleton.playerInfo.stats.AddMysteryBoxSpinCount(_boxName, 5);
			}
			else
				Singleton.nui.ShowNotEnoughMoney(_spinOncePriceHC  > 0 ? "hard" : "rp", _spinOncePriceHC);
		};
		
		GetComponent(ref _stopButton, "Bottom/StopButton");
		// Spin replaces this handler with its own, so it only applies before the first spin.
		_stopButton.onClick = () => { _state = State.Stopped; };
		
		_lowerArrow = transform.Find("Center/LowerArrow").GetComponent<UISprite>();
		_upperArrow = transform.Find("Center/UpperArrow").GetComponent<UISprite>();
		_leftArrow = transform.Find("Center/LeftArrow").GetComponent<UISprite>();
		_rightArrow = transform.Find("Center/RightArrow").GetComponent<UISprite>();
		_dragPanel = transform.Find("Items/List").GetComponent<UIDraggablePanel>();
		_dragInput = transform.Find("Items/List/Input").GetComponent<BoxCollider>();
        _treeContainer = transform.Find("Items/List/Tree");
		_effect = transform.Find("Effect").gameObject;
	}
	
	private void Start()
	{
	}
	
	/// <summary>
	/// The result is drawn before the strip moves, so the animation is steered toward an item
	/// already chosen.
	/// </summary>
	private void DropItem()
	{
        droppedItem = BoxData.GetFromBox(_boxName).id;
        Debug.Log("Dropped item: " +
            BoxData.GetById(_boxName, droppedItem).valuable + "/ " +
            BoxData.GetById(_boxName, droppedItem).item + "/ " +
            BoxData.GetById(_boxName, droppedItem).amount);
	}
	
	/// <summary>
	/// Returns the first card whose data id matches the drop, or -1 when none does.
	/// </summary>
	private int GetDroppedItemIndex()
	{
		return _mysteryBoxItems.FindIndex(
			delegate(MysteryBoxItem obj) 
			{ 
				return obj.itemData.id == (string)droppedItem;
			});
	}
	
	private MysteryBoxItem GetWinningMysteryBoxItem()
	{
		return _mysteryBoxItems[GetDroppedItemIndex()];
	}
	
	/// <summary>
	/// In the initial fill, cards alternate around the first one at x 0. For 4 cards: 0, then -600
	/// in front, then 600 at the end, then -1200 in front, so the list runs left to right.
	/// Otherwise the card goes after the last one.
	/// </summary>
	private MysteryBoxItem AddMysteryBoxItem(BoxData boxData, bool initialFill)
	{
		MysteryBoxItem mysteryBoxItem = NUIElement.Create<MysteryBoxItem>("MysteryBoxItem");
		Util.SetParent(mysteryBoxItem.transform, _treeContainer);

		mysteryBoxItem.transform.Reset();
		
		bool addToFront = false;
		if(initialFill)
		{
			if(_mysteryBoxItems.Count == 0)
			{
				mysteryBoxItem.transform.localPosition = Vector3.zero;
			}
			else if(_mysteryBoxItems.Count % 2 == 0)
			{
				mysteryBoxItem.transform.localPosition = _mysteryBoxItems.Last().transform.localPosition + Vector3.right * MysteryBoxItemOffset;
				addToFront = false;
			}
			else
			{
				mysteryBoxItem.transform.localPosition = _mysteryBoxItems.First().transform.localPosition - Vector3.right * MysteryBoxItemOffset;
				addToFront = true;
			}
		}
		else
		{
			// Reuses the spacing of the first two cards, which needs at least two in the list.
			Vector3 offset = _mysteryBoxItems[1].transform.localPosition - _mysteryBoxItems[0].transform.localPosition;
			mysteryBoxItem.transform.localPosition = _mysteryBoxItems.Last().transform.localPosition + offset;
		}
		
		mysteryBoxItem.Init(boxData);

		if(addToFront)
			_mysteryBoxItems.Insert(0, mysteryBoxItem);
		else
			_mysteryBoxItems.Add(mysteryBoxItem);

		// Recentres the drag collider on the cards after every insert.
		CorrectDragInput();
		
		return mysteryBoxItem;
	}
	
	/// <summary>
	/// Takes out the card at itemIndex and moves the current last card into its slot and position.
	/// The removed card's data then comes back as a new card at the right end, giving the dropped
	/// item more travel.
	/// </summary>
	private MysteryBoxItem ForceItemReappearing(int itemIndex)
	{
		MysteryBoxItem currItem = _mysteryBoxItems[itemIndex];
		_mysteryBoxItems.RemoveAt(itemIndex);
		
		MysteryBoxItem lastItem = _mysteryBoxItems[_mysteryBoxItems.Count-1];
		_mysteryBoxItems.RemoveAt(_mysteryBoxItems.Count-1);
		
		lastItem.transform.position = currItem.transform.position;
		_mysteryBoxItems.Insert(itemIndex, lastItem);
	
		BoxData data = currItem.itemData;
		Destroy(currItem.gameObject);
		
		return AddMysteryBoxItem(data, false);
	}
	
	/// <summary>
	/// Keeps the collider's y and z and sets its world x to the mean world x of all cards.
	/// </summary>
	private void CorrectDragInput()
	{
		Vector3 averageItemsPositon = _dragInput.transform.position;
		averageItemsPositon.x = 0;
		foreach(var singleItem in _mysteryBoxItems)
			averageItemsPositon.x += singleItem.transform.position.x;
		averageItemsPositon.x /= _mysteryBoxItems.Count;
		
		_dragInput.transform.position = averageItemsPositon;
	}
	
	private void CleanupMysteryBoxItems()
	{
		foreach (var mysteryBoxItem in _mysteryBoxItems)
			Destroy(mysteryBoxItem.gameObject);
	
		_mysteryBoxItems.Clear();
	}
	
	/// <summary>
	/// Destroys all cards, then adds one per box entry in initial-fill order and records the count.
	/// </summary>
	private void FillItems()
	{
		CleanupMysteryBoxItems();
		
		var allInBox = BoxData.AllInBox(_boxName);
		_numMysteryBoxItems = allInBox.Count();
		foreach (var boxData in allInBox)
			AddMysteryBoxItem(boxData, true);
	}
	
	/// <summary>
	/// Each showing rebuilds the strip and resets to the idle layout: buy buttons and side arrows
	/// on, stop button and up/down arrows off.
	/// </summary>
	protected override void OnActivate()
	{
		FillItems();
		
		_spinOnceButton.gameObject.SetActive(true);
		_spinFiveTimesButton.gameObject.SetActive(true);
		_stopButton.gameObject.SetActive(false);
		
		_state = State.Idle;
		
		_leftArrow.gameObject.SetActive(true);
		_rightArrow.gameObject.SetActive(true);
		_upperArrow.gameObject.SetActive(false);
		_lowerArrow.gameObject.SetActive(false);
		base.OnActivate();
	}
	
	/// <summary>
	/// Closing while Stopped calls ReciveReward on the winning card and uses up one spin.
	/// </summary>
	protected override void OnDeactivate()
	{
		if(_state == State.Stopped)
		{
			GetWinningMysteryBoxItem().ReciveReward();
			Singleton.playerInfo.stats.SubMysteryBoxSpinCount(_boxName, 1);
		}
		
		base.OnDeactivate();
	}

	/// <summary>
	/// Disables buying and closing, picks the drop, then moves every card left by currSpeed times
	/// deltaTime each frame.
	/// </summary>
	IEnumerator Spin()
	{
		const float MysterySpeed = 9.0f;
		
		_leftArrow.gameObject.SetActive(false);
		_rightArrow.gameObject.SetActive(false);
		_upperArrow.gameObject.SetActive(true);
		_lowerArrow.gameObject.SetActive(true);
		
		_stopButton.SetText(Strings.GetString("STOP"), string.Empty);
		_state = State.Spinning;
		
		_closeButton.gameObject.SetActive(false);
		_spinOnceButton.gameObject.SetActive(false);
		_spinFiveTimesButton.gameObject.SetActive(false);
		_stopButton.gameObject.SetActive(true);
		_dragInput.enabled = false;
		
		// Stop only reacts at full speed, which is reached after a third of a second (9 at 27 per
		// second).
		float currSpeed = 0.0f;
		_stopButton.onClick = () => 
		{ 
			if(Mathf.Approximately(MysterySpeed, currSpeed))
			{
				_state = State.Stopped;
				_stopButton.SetStyle(UIMainButton.Style.Disabled);
			}
		};
		
		_stopButton.SetStyle(UIMainButton.Style.Disabled);
		_closeButton.onClick = () => {};
		
		var waitForEndOfFrame = new WaitForEndOfFrame();
		
		DropItem();

		Zenmetor.SoundManager.ISoundEffectInstance spinLoopInstance;
		// Only the sound instance outlives this block; it is replayed when a card is recycled and
		// disposed after the loop.
		using(var spinLoopEffect = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("mysterybox_spin_loop"))
		{
			spinLoopInstance = spinLoopEffect.SpawnInstance();
			spinLoopInstance.Play();
		}
		var recentlySpawned = false;
		var goodItemAtRightPos = false;
		var stopEnabled = false;
		var removedItemCount = _numMysteryBoxItems;
		// Ends once the state has left Spinning and the speed is zero, or at the break when the
		// dropped card rests in the middle slot.
		while (_state == State.Spinning || removedItemCount < _numMysteryBoxItems || currSpeed > 0.0f)
		{
			if(_state == State.Spinning || removedItemCount < _numMysteryBoxItems)
			{
				// Speed grows by 27 per second, capped at 9; at 60 frames a second that is 0.45
				// per frame, so full speed comes after 20 frames.
				currSpeed = Mathf.Min(MysterySpeed, currSpeed + 3.0F * MysterySpeed * Time.deltaTime);
				
				if(Mathf.Approximately(MysterySpeed, currSpeed) && !stopEnabled)
				{
					_stopButton.SetStyle(UIMainButton.Style.Normal);
					stopEnabled = true;
				}
			}
			else
			{
				// After stopping, braking waits until the dropped card has been recycled into the
				// last slot, so it approaches from the right.
				if(!goodItemAtRightPos &&
					GetDroppedItemIndex() == _numMysteryBoxItems - 1)
				{				
					goodItemAtRightPos = true;
				}
				
				// A dropped card far left, at index n/2 - 2 or lower (3 of 10 cards), is moved to
				// the end once so it still has a lap to travel.
				if(!recentlySpawned &&
					GetDroppedItemIndex() <= _numMysteryBoxItems / 2 - 2)
				{
					ForceItemReappearing(GetDroppedItemIndex());
					recentlySpawned = true;
				}
					
				if(goodItemAtRightPos)
				{				
					// The offset is negative while the card is right of the upper arrow. The speed
					// cap falls linearly from 9 at 3 units away to 0 at the arrow; 1.5 units away
					// caps it at 4.5.
					float offset = _upperArrow.transform.position.x -
						_mysteryBoxItems[GetDroppedItemIndex()].transform.position.x;
					
					if(offset < 0)
					{
						float linearOffset = Mathf.Abs(offset);					
						float maxMoveSpeed = Mathf.Lerp(0.0f, MysterySpeed, Mathf.Clamp01(linearOffset/3.0f));
						currSpeed = Mathf.Min(currSpeed, maxMoveSpeed);
						
						// Below 0.1 the strip snaps to zero speed. The loop breaks only when the
						// dropped card is at index n/2, slot 5 of 10.
						if(currSpeed <= 0.1f)
						{
							currSpeed = 0.0f;
							if(GetDroppedItemIndex() == _numMysteryBoxItems / 2)
								break;
						}
					}
				}
			}
			
			foreach (var item in _mysteryBoxItems)
				item.transform.position -= Vector3.right * currSpeed*Time.deltaTime;
			
			// The front card is recycled once its local x passes half a lap left, below -3000 with
			// 10 cards. Its data becomes a new card at the right end, so the count stays constant.
			if(_mysteryBoxItems[0].transform.localPosition.x < -1*(_numMysteryBoxItems / 2)*MysteryBoxItemOffset)
			{
				var data = _mysteryBoxItems[0].itemData;
				Destroy(_mysteryBoxItems[0].gameObject);
				_mysteryBoxItems.RemoveAt(0);
				
				AddMysteryBoxItem(data, false);
				
				removedItemCount++;
				if(spinLoopInstance != null)
					spinLoopInstance.Play();;
			}
			CorrectDragInput();
			
			yield return waitForEndOfFrame;
		}
		
		if(spinLoopInstance != null)
			spinLoopInstance.Dispose();;
		
		GameObject claimEffect = null;
		if(ClaimEffect)
		{
			claimEffect = GameObject.Instantiate(ClaimEffect, _effect.transform.position, _effect.transform.localRotation) as GameObject;
			claimEffect.SetParent(_effect.gameObject);
		}
		
		// Read before claiming; a valuable win rebuilds the strip at the end.
		var isValuable = GetWinningMysteryBoxItem().itemData.IsValuable();
		// This spin is subtracted only further down, so a count above 1 means more spins are
		// queued.
		if(Singleton.playerInfo.stats.GetMysteryBoxSpinCount(_boxName) > 1)
			_stopButton.SetText(Strings.GetString("SPIN\nAGAIN"), string.Empty);
		else
			_stopButton.SetText(Strings.GetString("CLAIM\nREWARD"), string.Empty);
		_stopButton.SetStyle(UIMainButton.Style.Normal);
		
		var animationStarted = false;
		// The first press animates the card, grants the reward and shows the close button; later
		// presses do nothing.
		_stopButton.onClick = () => 
		{
			if(!animationStarted)
			{
				animationStarted = true;
				
				GetWinningMysteryBoxItem().Animate();
				GetWinningMysteryBoxItem().ReciveReward();
				
				if(claimEffect)
					Destroy(claimEffect, 0.25f);
				
				if(RewardEffect)
				{
					GameObject rewardEffect = GameObject.Instantiate(RewardEffect, _effect.transform.position, _effect.transform.localRotation) as GameObject;
					rewardEffect.SetParent(_effect.gameObject);
					Destroy(rewardEffect, 2.0f);
				}
				
				_stopButton.SetStyle(UIMainButton.Style.Disabled);
				_closeButton.gameObject.SetActive(true);
			}
		};
		
		// Waits until the card reports its reward received, then one more second before restoring
		// the idle layout.
		while (!GetWinningMysteryBoxItem().IsRewardReceived())
			yield return waitForEndOfFrame;
		
		yield return new WaitForSeconds(1.0f);
		_stopButton.SetStyle(UIMainButton.Style.Normal);
		_stopButton.onClick = () => 
		{
			_state = State.Stopped;
		};
		_dragInput.enabled = true;
		
		_spinOnceButton.gameObject.SetActive(true);
		_spinFiveTimesButton.gameObject.SetActive(true);
		_stopButton.gameObject.SetActive(false);
		
		// Uses up this spin; if any remain, Update starts the next one once the state below is
		// Idle.
		Singleton.playerInfo.stats.SubMysteryBoxSpinCount(_boxName, 1);
		
		_state = State.Idle;
		
		_leftArrow.gameObject.SetActive(true);
		_rightArrow.gameObject.SetActive(true);
		_upperArrow.gameObject.SetActive(false);
		_lowerArrow.gameObject.SetActive(false);
		
		if(isValuable)
			FillItems();
			
		// Closing works again only here, since the spin set an empty close handler.
		_closeButton.onClick = () => { Close(); };
	}
	
	/// <summary>
	/// At most one spin runs at a time: Spin sets Spinning before its first yield.
	/// </summary>
	private void Update()
	{
		if(Singleton.playerInfo.stats.GetMysteryBoxSpinCount(_boxName) > 0 && _state == State.Idle)
			StartCoroutine(Spin());
	}

	/// <summary>
	/// Must run after Awake, whose labels and buttons it writes. Five-spin prices are five times
	/// the single price, so priceHC 10 gives 10 and 50. A positive HC price picks both the shown
	/// price and the symbols in the description.
	/// </summary>
	public void Init(string boxName, string popupTitle, int priceRP, int priceHC)
	{
		_boxName = boxName;
		_title.text = popupTitle;
		FillItems();
		
		_spinOncePriceHC = priceHC;
		_spinFiveTimesPriceHC = priceHC * 5;
		
		_spinOncePriceRP = priceRP;
		_spinFiveTimesPriceRP = priceRP * 5;
		
		_spinOnceButton.SetText(Strings.GetString("SPIN ONCE"), _spinOncePriceHC  > 0 ?  UIUtil.FormatHcCurrencyString(_spinOncePriceHC ,true) : UIUtil.FormatRpCurrencyString(_spinOncePriceRP,true));
		_spinFiveTimesButton.SetText(Strings.GetString("SPIN FIVE TIMES"), _spinFiveTimesPriceHC  > 0 ? UIUtil.FormatHcCurrencyString(_spinFiveTimesPriceHC, true) : UIUtil.FormatRpCurrencyString(_spinFiveTimesPriceRP,true));
		_stopButton.SetText(Strings.GetString("STOP"), string.Empty);
		
		// The first valuable item of the box, if any, is named at the end of the description.
		var valuableItem = BoxData.AllInBox(_boxName).
			Where(b => b.IsValuable()).
				FirstOrDefault();
		string format = string.Empty;
		if(priceHC  > 0)
		{
			format = UIUtil.ToNGUIString(UIUtil.RpColor) + UIUtil.RpSymbol + UIUtil.ToNGUIString(Color.white);
		}
		else
		{
			format = UIUtil.ToNGUIString(UIUtil.ScColor) + UIUtil.ScSymbol + UIUtil.ToNGUIString(Color.white);
			format += ", ";
			format += UIUtil.ToNGUIString(UIUtil.HcColor) + UIUtil.HcSymbol + UIUtil.ToNGUIString(Color.white);
		}
		
		
		_label.text = Strings.GetString("A greater chance of discovering") + " " + format + ", ";
		if(valuableItem != null)
			_label.text += Strings.GetStringFormat("and you can get {0}.", valuableItem.GetItemName());

		// Scrolls the panel back so its local x returns to zero.
		if(_dragPanel != null)
			_dragPanel.MoveRelative(new Vector3(-_dragPanel.transform.localPosition.x, 0, 0));
		
	}
}
