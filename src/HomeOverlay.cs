/*
 * Runs the always-present top bar of the home screen, which is non-blocking and holds the back
 * button, the energy and XP bars, and the level and currency labels. Awake finds the child widgets
 * by path and wires the back and plus buttons, and OnLayout places everything from the screen
 * width. OnActivate subscribes to stat-change events that refresh the labels through
 * UpdatePlayerInfo, and OnDeactivate removes those subscriptions, while Update eases the shown
 * energy toward the real value each frame. The back button runs a stack of actions, popping and
 * running the top one on each press. It is visible only while that stack has entries, and
 * HomeScreen's sign-in control is toggled the opposite way.
 */
using UnityEngine;
using Zenmetor.Localization;
using static AJavaTools;
using Zenmetor.Plugins.AAds;
using Zenmetor.Plugins.ASocial;

public class HomeOverlay : NUIWindow
{
    /// <summary>
    /// Layout sizes used only by OnLayout; sideMargin is taken off both sides of the screen width
    /// to get the bar area.
    /// </summary>
    private const float sideMargin = 128;
    private const float xpBarRightMargin = 49.2f;
    private const float xpBarLeftMargin = 131.7f;
    private const float levelLabelMargin = 65;
    private const float energyBlockLeftMargin = 130;
    private const float energyBlockRightMargin = 832;
    private const float energyBlockMarginLeft = 36;
    private const float energyBlockMarginRight = 56;
    private const float energyLabelSpace = 228;
    private const float hcLabelOffset = 300;
    private const float scLabelOffset = 550;
    private const float rpLabelOffset = 830;
    private const float plusButtonOffset = 78;
    private const float energyButtonOffset = 58;

    public Material distortionMaterial;

    private UISimpleButton _backButton;
    private Transform _energyBlock;
    private DiscreteProgressBar _energyBar;
    private UILabel _energyLabel;
    private UISprite _energyLine;
    private UISimpleButton _plusButton;
    private XPProgressBar _xpBar;
    private UISprite _xpLine;

    private UISprite _topMenuBackLeft;
    private UISprite _topMenuBackRight;

    private UILabel _levelLabel;
    private UILabel _rpLabel;
    private UILabel _scLabel;
    private UILabel _hcLabel;

    private GameObject _leaderboardSprite;
    private GameObject _acheivementSprite;

    public UIAnimation energySpendAnim;
    private Transform _topMenu;
    private Vector3 _topMenuPosition;
    private bool _topMenuOnPlace;

    /// <summary>
    /// The top of the stack runs first; the capacity of 4 only presizes the stack and does not
    /// limit it.
    /// </summary>
    private System.Collections.Generic.Stack<System.Action> _onBackButtonStack = new System.Collections.Generic.Stack<System.Action>(4);

    /// <summary>
    /// Starting at -1 makes the first Update see a difference from any non-negative energy, so the
    /// energy label and bar get written and ease up from there.
    /// </summary>
    private float _cachedEnergy = -1;

    public static HomeOverlay Open()
    {
        return Open<HomeOverlay>();
    }

    public override bool IsBlockingInput()
    {
        return false;
    }

    /// <summary>
    /// Set by the back button handler to the popped action just before it runs, so code can read
    /// which action the last press ran.
    /// </summary>
    public System.Action lastBackButtonAction { get; private set; }

    /// <summary>
    /// Unity's bool conversion on _backButton also treats a destroyed button as absent and returns
    /// null.
    /// </summary>
    public UnityEngine.Transform backButtonTransform { get { return _backButton ? _backButton.transform : null; } }

    public UILabel hcLabel {
        get { return _hcLabel; }
    }

    public void ShowBlackSuitInfo(bool show)
    {
    }

    /// <summary>
    /// Replaces the whole stack with at most one action; passing null empties it, which hides the
    /// back button and re-enables sign-in.
    /// </summary>
    public void SetBackButtonAction(System.Action action)
    {
        _onBackButtonStack.Clear();
        if (action != null) _onBackButtonStack.Push(action);
        RefreshBackButton();
    }

    /// <summary>
    /// The new action sits on top, so the next press runs it before any earlier entries.
    /// </summary>
    public void AddBackButtonAction(System.Action action)
    {
        _onBackButtonStack.Push(action);
        RefreshBackButton();
    }

    /// <summary>
    /// Back button visible exactly when the stack is non-empty; the HomeScreen sign-in control is
    /// active exactly when it is empty.
    /// </summary>
    void RefreshBackButton()
    {
        _backButton.gameObject.SetActive(_onBackButtonStack.Count > 0);
        HomeScreen.SignInSetActive(_onBackButtonStack.Count == 0);
    }

    /// <summary>
    /// Same push as AddBackButtonAction, but HomeScreen's sign-in state is left as it is.
    /// </summary>
    public void AddBackButtonActionNoSignInUpdate(System.Action action)
    {
        _onBackButtonStack.Push(action);
        RefreshBackButtonNoSignInUpdate();
    }

    void RefreshBackButtonNoSignInUpdate()
    {
        _backButton.gameObject.SetActive(_onBackButtonStack.Count > 0);
    }

    /// <summary>
    /// Simulates a press: with queued actions it fires onClick, whose Awake handler pops and runs
    /// one; with an empty stack it shows the exit prompt. Nothing happens while _backButton is
    /// null.
    /// </summary>
    public void ClickBackButton()
    {
        if (_backButton != null)
        {
            if (_onBackButtonStack.Count > 0)
            {
                _backButton.onClick.Invoke();
            } 
            else 
            {
                App.ShowExitPrompt();
            }
        }
    }

    public void BackButtonDisabled(bool OnOff)
    {
        _backButton.isDisabled = OnOff;
    }

    private void QueryRewards()
    {
        SponsorPay.QueryRewards();
    }

	/// <summary>
	/// Each GetComponent call fills the field from the child at that path under this window.
	/// </summary>
	void Awake()
	{
        GetComponent(ref _backButton, "TopMenu/BackButton");
        GetComponent(ref _energyBlock, "TopMenu/Energy");
        GetComponent(ref _energyBar, "TopMenu/Energy/ProgressBar");
		GetComponent(ref _energyLabel, "TopMenu/Energy/Label");
		GetComponent(ref _energyLine, "TopMenu/Energy/Line");
        GetComponent(ref _plusButton, "TopMenu/PlusButton");
        GetComponent(ref _xpBar, "TopMenu/XP/ProgressBar");
		GetComponent(ref _xpLine, "TopMenu/XP/Line");
		GetComponent(ref _levelLabel, "TopMenu/Stats/LevelLabel");
		GetComponent(ref _rpLabel, "TopMenu/Stats/RPLabel");
		GetComponent(ref _scLabel, "TopMenu/Stats/SCLabel");
		GetComponent(ref _hcLabel, "TopMenu/Stats/HCLabel");
		GetComponent(ref _topMenuBackLeft, "TopMenu/BackgroundLeft");
		GetComponent(ref _topMenuBackRight, "TopMenu/BackgroundRight");
        GetComponent(ref _topMenu, "TopMenu");
        // Captured before any slide animation moves the menu, so it is the resting position both
        // appear and close animations use.
        _topMenuPosition = _topMenu.localPosition;
        _energyLabel.color = Singleton.nui.colors.energyColor;

        // One action per click. The refresh comes after the action runs, so any actions it pushed
        // are counted when visibility is decided.
        _backButton.onClick += () =>
        {
			if (_onBackButtonStack.Count > 0)
			{
                lastBackButtonAction = _onBackButtonStack.Pop();
				lastBackButtonAction();
			}
			RefreshBackButton();
        };

        _plusButton.onClick += () =>
        {
            // The bank popup opens only with some network reachability; offline, an info popup
            // appears whose OK callback is empty.
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                GameAnalytics.LogAddCurrencyClicked("home");
                BankPopup.Open(0);
            }
            else
            {
                InfoPopup popup = InfoPopup.Open();
					popup.gameObject.name = "InternetConnection";
                popup.SetTitle(Strings.GetString("Lost internet connection"));
                popup.SetText(Strings.GetString(Strings.GetString("UNABLE TO CONNECT TO STORE. PLEASE CHECK YOUR CONNECTION AND TRY AGAIN.")));
                popup.AddButton(Strings.GetString("OK"), UIMainButton.Style.Negative, () => {});
            }
        };

        // Plain assignment replaces any handler already set on Tutorial.OnFinsh; when the tutorial
        // finishes, back button and sign-in visibility are recomputed.
        Tutorial.OnFinsh = RefreshBackButton;

    }

	/// <summary>
	/// Fills the labels, then puts the distortion font material on all five labels and
	/// distortionMaterial on both background sprites.
	/// </summary>
	void Start()
	{
		UpdatePlayerInfo();
        UIUtil.SetMaterial(_energyLabel, Singleton.nui.effectsManager.fontDistortion);
		UIUtil.SetMaterial(_levelLabel, Singleton.nui.effectsManager.fontDistortion);
		UIUtil.SetMaterial(_rpLabel, Singleton.nui.effectsManager.fontDistortion);
		UIUtil.SetMaterial(_scLabel, Singleton.nui.effectsManager.fontDistortion);
		UIUtil.SetMaterial(_hcLabel, Singleton.nui.effectsManager.fontDistortion);
        NUIChangeShader.Apply(_topMenuBackLeft, distortionMaterial);
        NUIChangeShader.Apply(_topMenuBackRight, distortionMaterial);
	}

    /// <summary>
    /// _topMenuOnPlace makes repeated calls no-ops. Otherwise a new move component slides the menu
    /// from 500 units above its rest position down to it over 1.2 s with no delay.
    /// </summary>
    public void PlayAppearAnimation()
    {
        if (!_topMenuOnPlace)
        {
            _topMenu.gameObject.AddComponent<UIAnimationMoveAbsolute>().Setup(_topMenuPosition + new Vector3(0, 500, 0), _topMenuPosition, 0f, 1.2f, Interpolators.EasingType.QuinticOut).Play();
            _topMenuOnPlace = true;
        }
    }

    /// <summary>
    /// Mirror of PlayAppearAnimation: it slides from rest to 500 units above and clears the flag,
    /// and does nothing if already hidden.
    /// </summary>
    public void PlayCloseAnimation()
    {
        if (_topMenuOnPlace)
        {
            _topMenu.gameObject.AddComponent<UIAnimationMoveAbsolute>().Setup(_topMenuPosition, _topMenuPosition + new Vector3(0, 500, 0), 0f, 1.2f, Interpolators.EasingType.QuinticOut).Play();
            _topMenuOnPlace = false;
        }
    }

	/// <summary>
	/// Worked example for a 1920-wide screen: barAreaWidth is 1664, the XP bar is 1483.1 wide with
	/// its x at -700.3, energyViewWidth is 702, and the energy bar is min(382, 790) = 382 wide.
	/// </summary>
	protected override void OnLayout()
	{
        float containerWidth = UIUtil.ScreenWidth();
        float barAreaWidth = containerWidth - 2 * sideMargin;
        float buttonViewWidth = barAreaWidth - xpBarRightMargin - xpBarLeftMargin;
        _xpBar.SetWidth(buttonViewWidth);
		_xpBar.transform.SetLocalX(-0.5f * barAreaWidth + xpBarLeftMargin);
        UIUtil.SetWidth(_xpLine, barAreaWidth);
        float energyViewWidth = barAreaWidth - (energyBlockLeftMargin + energyBlockRightMargin);
        UIUtil.SetWidth(_energyLine, energyViewWidth);
        _energyBar.SetWidth(Mathf.Min(energyViewWidth - energyLabelSpace - energyBlockMarginLeft - energyBlockMarginRight, 790));

        // Continuing at 1920: the label's x is -351 + 114 + 36 = -201, the bar's x is -87, and the
        // energy block's x is -832 + 351 + 130 = -351.
        _energyLabel.cachedTransform.SetLocalX(-0.5f * energyViewWidth + energyLabelSpace * 0.5f + energyBlockMarginLeft);
        _energyBar.transform.SetLocalX(-0.5f * energyViewWidth + energyLabelSpace + energyBlockMarginLeft);
        _energyBlock.SetLocalX(-0.5f * barAreaWidth + 0.5f * energyViewWidth + energyBlockLeftMargin);
        _levelLabel.cachedTransform.SetLocalX(-0.5f * barAreaWidth + levelLabelMargin);
		// These offsets are measured in from the right screen edge at containerWidth/2; at 1920
		// the RP label sits at 960 - 830 = 130.
		_rpLabel.cachedTransform.SetLocalX(containerWidth/2 - rpLabelOffset);
		_scLabel.cachedTransform.SetLocalX(containerWidth/2 - scLabelOffset);
		_hcLabel.cachedTransform.SetLocalX(containerWidth/2 - hcLabelOffset);
		_plusButton.cachedTransform.SetLocalX(containerWidth/2 - plusButtonOffset);
        // The back button is measured in from the left screen edge instead.
        _backButton.cachedTransform.SetLocalX(-containerWidth / 2 + energyButtonOffset);
	}

    /// <summary>
    /// Each event binds to whichever OnStatsChange overload, int or float, matches its delegate
    /// signature.
    /// </summary>
    protected override void OnActivate()
    {
        PlayAppearAnimation();
		Singleton.events.onSoftCurrencyChanged += OnStatsChange;
		Singleton.events.onHardCurrencyChanged += OnStatsChange;
		Singleton.events.onRpChanged += OnStatsChange;
        UpdatePlayerInfo();
    }

    protected override void OnDeactivate()
    {
        // Unsubscribes only while Singleton.Exists() is true, so Singleton.events is not touched
        // otherwise.
        if (Singleton.Exists())
        {
			Singleton.events.onSoftCurrencyChanged -= OnStatsChange;
			Singleton.events.onHardCurrencyChanged -= OnStatsChange;
			Singleton.events.onRpChanged -= OnStatsChange;
        }
    }

	private void OnStatsChange(int before, int now)
	{
		UpdatePlayerInfo();
	}

	private void OnStatsChange(float before, float now)
	{
		UpdatePlayerInfo();
	}

    /// <summary>
    /// Writes level, RP, SC and HC labels and XP progress; energy is left to Update and SetEnergy.
    /// </summary>
    private void UpdatePlayerInfo()
    {
		var stats = Singleton.playerInfo.stats;
		var minutesLeft = stats.MinutesLeftTillMaxEnergy();
		var timeString = new System.DateTime(System.TimeSpan.FromMinutes(minutesLeft).Ticks).ToString("H:mm:ss");
		_levelLabel.text = Strings.GetStringFormat("lvl {0}", stats.level);
		_rpLabel.text = UIUtil.FormatRpCurrencyString(stats.rp, true);
		_scLabel.text = UIUtil.FormatScCurrencyString(stats.softCurrency, true);
		_hcLabel.text = UIUtil.FormatHcCurrencyString(stats.hardCurrency, true);
		_xpBar.progressValue = stats.levelProgress;
    }

	private void SetEnergy(float energy, float maxEnergy)
	{
        // UIUtil.EnSymbol comes first, then the floored values; energy 7.8 of 10 shows the symbol
        // followed by "7/10" with the bar at 0.78.
        _energyLabel.text = string.Format("{2}{0:0}/{1}", Mathf.FloorToInt(energy), Mathf.FloorToInt(maxEnergy), UIUtil.EnSymbol);
        _energyBar.progressValue = energy / maxEnergy;
	}

    /// <summary>
    /// Assigning onFinish replaces any callback left from an earlier call.
    /// </summary>
    public void PlayEnergySpend(System.Action onFinish)
    {
        energySpendAnim.onFinish = onFinish;
        energySpendAnim.Play();
    }

    /// <summary>
    /// Each frame _cachedEnergy closes 10 * deltaTime of the gap. For example, from 4 toward 10 at
    /// deltaTime 0.0167 it reaches about 5.0. Lerp clamps t to 1, so frames of 0.1 s or longer jump
    /// straight to the target.
    /// </summary>
    void Update()
	{
		var stats = Singleton.playerInfo.stats;
        if (Mathf.Abs(_cachedEnergy - stats.energy) > float.Epsilon)
        {
            _cachedEnergy = Mathf.Lerp(_cachedEnergy, stats.energy, Time.deltaTime * 10);
            SetEnergy(_cachedEnergy, stats.maxEnergy);
        }
        // This runs every frame, so it overrides what RefreshBackButton set. On Amazon builds the
        // next check runs last and its sign-in state wins.
        if (Tutorial.IsRunning())
        {
            HomeScreen.SignInSetActive(false);
        }
        if (Properties.IsBuildAmazon())
        {
            HomeScreen.SignInSetActive(Amazon.IsSignedIn());
        }
                
	}
}
