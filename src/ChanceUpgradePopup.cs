/*
 * Popup for an upgrade-tree node attempt, where the player can spend optional RP to raise the
 * success chance. The slider's progress, from 0 to 1, maps linearly to the RP price (0 up to the
 * node's optionalPrice) and to the chance (successChanceMin up to successChanceMax). SetProgress
 * refreshes the price, description and formula labels from that progress. Init must run first,
 * because the price and step properties read the plate. OnAttempt checks both costs, rolls the
 * chance, spends, records the attempt, then plays success or failure on the plate and closes.
 */
using static Events;
using Zenmetor.Localization;
using static StatsSave;
using UnityEngine;

public class ChanceUpgradePopup : NUIPopup
{
	UIPopupTitle _title;
	UISimpleButton _minusButton;
	UISimpleButton _plusButton;
	UILabel _rpLabel;
	UILabel _leftBarLabel;
	UILabel _descrLabel;
	UIAnimationTypingText _animDescrLabel;
	UILabel _formulaLabel;
	UIMainButton _attemptButton;
	UIBaseButton _closeButton;
	UpgradeTreeNodePlate _plate;

	UISimpleSlider _slider;

	float _progress;

	/// <summary>
	/// Signed acceleration built up while + or - is held; see Update.
	/// </summary>
	float _changeSpeed;
	
	/// <summary>
	/// Bounds of the chance band whose text is shown. Starting at -1 forces the first
	/// SetProgressTextDescription call to look up text.
	/// </summary>
	float _minValue = -1f;
	float _maxValue = -1f;
	
	public static ChanceUpgradePopup Open()
	{
		return NUIWindow.Open<ChanceUpgradePopup>();
	}
	
	void Awake()
	{
		GetComponent<UIPopupTitle>(ref _title, "PopupTitle");
		GetComponent<UISimpleButton>(ref _minusButton, "CenterBlock/MinusButton");
		GetComponent<UISimpleButton>(ref _plusButton, "CenterBlock/PlusButton");
		GetComponent<UILabel>(ref _rpLabel, "CenterBlock/RpLabel");
		GetComponent<UILabel>(ref _descrLabel, "CenterBlock/DescLabel");
		GetComponent<UISimpleSlider>(ref _slider, "BarBlock/Slider");
		GetComponent<UILabel>(ref _leftBarLabel, "BarBlock/LeftLabel");
		GetComponent<UILabel>(ref _formulaLabel, "CostBlock/FormulaLabel");
		GetComponent<UIMainButton>(ref _attemptButton, "AttemptButton");
		GetComponent<UIBaseButton>(ref _closeButton, "CloseButton");

		_plusButton.SetText("+");
		_minusButton.SetText("-");

		_attemptButton.onClick += OnAttempt;
		_closeButton.onClick += Close;

		_descrLabel.text = Strings.GetString("Chance of success");
		_animDescrLabel = _descrLabel.gameObject.GetOrAddComponent <UIAnimationTypingText>();
		_animDescrLabel.destroyOnFinish = false;
		_animDescrLabel.Setup(0, 0.4f, Interpolators.EasingType.Linear);
	}

	void Start()
	{

		_title.SetText(
			Strings.GetStringFormat("SPEND {0} TO INCREASE CHANCE OF SUCCESS",
			                        UIUtil.ToNGUIString(UIUtil.RpColor) + UIUtil.RpSymbol + UIUtil.ToNGUIString(Color.white)), 35);
		_minusButton.background.color = Singleton.nui.colors.mainButtonNegative;
		_plusButton.background.color = Singleton.nui.colors.mainButtonPositive;
		_attemptButton.SetWidth (440f);
		_attemptButton.SetStyle (UIMainButton.Style.Positive);
		_attemptButton.SetText (Strings.GetString("ATTEMPT"));

		_slider.onValueChanged += (v) => { SetProgress(v); };

		// Each tap moves progress by one RP step.
		_plusButton.onClick += () => { _slider.progressValue = this._progress + this.progressStep; };
		_minusButton.onClick += () => { _slider.progressValue = this._progress - this.progressStep; };
	}
	

	void Update()
	{
		if (_plusButton.isPressed)
		{
			// Holding a button grows the speed by 0.1 per second. It only moves the slider once
			// past 0.03, after about 0.3 s of holding, and releasing resets it.
			_changeSpeed += Time.deltaTime * 0.1f;
		}
		else if (_minusButton.isPressed)
		{
			_changeSpeed -= Time.deltaTime * 0.1f;
		}
		else
		{
			_changeSpeed = 0;
		}

		if (Mathf.Abs(_changeSpeed) > 0.03f) _slider.progressValue = this._progress + _changeSpeed * Time.deltaTime;
	}


	public void Init(UpgradeTreeNodePlate plate)
	{
		this._plate = plate;
		SetProgressForce(0);
		isRPAffectSuccessChance = true;
		Singleton.events.onGameFeatureAppeared(GameFeature.BreakthroughPopup);

		string textState = "LOW";
		// 200 is a sentinel above any threshold. The loop keeps the entry with the smallest chance
		// strictly above the node's minimum: thresholds 30, 60, 90 with minimum 40 pick 60. If
		// none is above, "LOW" stays.
		float chanceValue = 200f;
		
		foreach (var pair in Singleton.data.breakthroughText)
		{
			var info = pair.Value;
			
			if(this._plate.node.successChanceMin < info.chance && chanceValue > info.chance)
			{
				textState = info.stateTextId;
				chanceValue = info.chance;
			}
		}


		_leftBarLabel.text = Strings.GetString(textState);
	}



	public int maxOptionalPrice
	{
		get { return _plate.node.optionalPrice; }
	}

	public float progressStep
	{
		// Slightly over one RP per step so the rounded price advances by one: with optionalPrice
		// 100, one step is 0.0101 and gives 1.
		get { return 1.01f / _plate.node.optionalPrice; }
	}

	public int optionalPrice
	{
		// Example: optionalPrice 50 at progress 0.3 gives 15.
		get { return Mathf.RoundToInt (Mathf.Lerp (0f, _plate.node.optionalPrice, this._progress)); }
	}

	public bool isRPAffectSuccessChance
	{
		get; set;
	}

	void OnAttempt()
	{
		Controller stats = Singleton.playerInfo.stats;

		// RP is checked before the node's main price, so only one shortfall notice is shown.
		if (!stats.IsEnoughRP(optionalPrice)) {
			Singleton.nui.ShowNotEnoughMoney("rp", optionalPrice);
		} else {
            if (!stats.IsEnoughMoney(_plate.node.currency1, _plate.node.price1))
                Singleton.nui.ShowNotEnoughMoney(_plate.node.currency1, _plate.node.price1);
            else
            {
                float realChancePercent = Mathf.Lerp((float)_plate.node.successChanceMin,
                                                     (float)_plate.node.successChanceMax, this._progress);
                Debug.Log("Real chance:" + realChancePercent);
                // When the flag is false, success is certain; Init sets it true.
                bool isSuccess = isRPAffectSuccessChance ? Util.Chance(realChancePercent) : true;

                GameAnalytics.LogBreakthroughNodeOutcome(
                    "BT_" + _plate.entityId + "_" + _plate.node.nodeId, isSuccess);
                stats.SpendRP(optionalPrice, _plate.entityId, "BT_" + _plate.entityId + "_" + _plate.node.nodeId);
                GameAnalytics.LogBreakthroughNodeOutcome("BT_" + _plate.entityId + "_" + _plate.node.nodeId, isSuccess);
                stats.SpendMoney(
                    _plate.node.currency1, _plate.node.price1, _plate.entityId,
                    "BT_" + _plate.entityId + "_" + _plate.node.nodeId, "DEBIT_IN_APP_PURCHASE");
                UpgradesSave.Upgrade upgrade = Singleton.playerInfo.upgrades.GetUpgrade(_plate.entityId, _plate.node);
                // The upgrade record is created if missing, so the attempt is counted whether it
                // succeeds or fails.
                if (upgrade == null)
                {
                    upgrade = Singleton.playerInfo.upgrades.InitUpgrade(_plate.entityId, _plate.node, false);
                }
                if (upgrade != null)
                {
                    upgrade.Attempt();
                }
                if (isSuccess)
                {
                    _plate.FreeInstantUpgrade();
                }
                else
                {
                    _plate.PlayUpgradeFail();
                }

                Close();
            }
		}
	}

	public void SetProgressTextDescription(float chancePercent, float colorProgress)
	{
		// The lookup runs only when the chance leaves the cached band (_minValue, _maxValue].
		if (chancePercent <= _minValue || chancePercent > _maxValue)
		{
			string text = string.Empty;
			
			float minPrevChance = 0.0f;
			
			_minValue = 0.0f;
			_maxValue = 200f;
			
			foreach (var pair in Singleton.data.breakthroughText)
			{
				var info = pair.Value;
				
				// Picks the entry with the smallest chance above the current one; the band's lower
				// bound is the previous entry's chance in enumeration order. Example: 30, 60, 90
				// in that order with chance 45 gives the text for 60 and the band (30, 60].
				if (chancePercent < info.chance && _maxValue > info.chance)
				{
					_maxValue = info.chance;
					_minValue = minPrevChance;
					
					text = info.textId;
				}
				
				minPrevChance = info.chance;
			}
			
			
			// The typing animation restarts so new text types out. An empty text id falls back to
			// the default caption.
			_animDescrLabel.Stop();
			_descrLabel.text = !string.IsNullOrEmpty(text) ? Strings.GetString(text) : Zenmetor.Localization.Strings.GetString("Chance of success");
			_animDescrLabel.Play();
		}

		// Colour blends from red to green with slider progress and is updated on every call.
		_descrLabel.color = Color.Lerp(Color.red, Color.green, colorProgress);
		
		_slider.SetColor(Color.Lerp(Color.red, Color.green, colorProgress));

	}


	public void SetProgressForce(float progress)
	{
		
		_slider.progressValue = progress;
		SetProgress(progress);
	}

	public void SetProgress(float progress)
	{
		// Progress is clamped to 0..1, keeping the price and chance inside their ranges.
		this._progress = Mathf.Clamp01 (progress);
		_rpLabel.text = UIUtil.ToNGUIString(UIUtil.RpColor) + UIUtil.RpSymbol + "\n" + optionalPrice;

		SetProgressTextDescription(Mathf.Lerp(_plate.node.successChanceMin, _plate.node.successChanceMax, _progress), _progress);
		
		_formulaLabel.text = string.Format("{0} + {1}", 
		                                   UIUtil.FormatCurrencyString(_plate.node.price1, _plate.node.currency1, true),
		                                   UIUtil.FormatRpCurrencyString( optionalPrice, true)
		                                   );
	}

}
