/*
 * Shows an upgrade tree for a weapon, a costume or the player's stats as a scrollable set of node
 * plates joined by branches, with a side panel for the selected node. OpenTree clears the previous
 * tree, builds plates and branches recursively from the root node, lays out the branches and picks
 * a default plate. Selecting a plate fills the title, description, buttons, timer and stats grid
 * from the plate's state and from whichever of the weapon item or costume item the public OpenTree
 * overload set. Each frame, Update polls plates for state changes and one-shot result flags, plays
 * result animations, refreshes the panel once no animation is playing, ticks the timer and eases
 * the panel toward the selected plate.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using DateTime = System.DateTime;

public sealed class UpgradeScreen : BaseHomeScreen
{
    private UIDraggablePanel _dragPanel;
    private UIPanelOffscreenDisabler _panelOffscreenDisabler;
    /// <summary>
    /// Holds the result text animations started by PlayTextAnimation. While any of them is playing,
    /// SelectPlate ignores taps and Update postpones the state refresh.
    /// </summary>
    private UIAnimationList _currentAnimations = new UIAnimationList(16);
    private string _entityId;
    /// <summary>
    /// Maps each tree node to the plate built for it, so a node reached from several parents gets
    /// one plate. It is emptied by Clear and refilled by every OpenTree.
    /// </summary>
    private Dictionary<UpgradeTreeData.NodeData, UpgradeTreeNodePlate> _nodePlates = new Dictionary<UpgradeTreeData.NodeData, UpgradeTreeNodePlate>(32);
    /// <summary>
    /// Holds one branch per parent-child link, including links that lead to an already built plate.
    /// </summary>
    private List<UpgradeTreeBranch> _branches = new List<UpgradeTreeBranch>(64);
    private Transform _treeContainer;
    public UpgradeNodesSettings settings;

    /// <summary>
    /// Grid spacing in local units: a plate sits at posCol * colSpacing horizontally and (posRow -
    /// 1) * rowSpacing vertically.
    /// </summary>
    public float colSpacing = 300f;
    public float rowSpacing = 300f;
    /// <summary>
    /// Width that RepositionButtons gives each buy button.
    /// </summary>
    public float buttonsWidth = 400f;

    private UILabel _infoLabel;
    private UILabel _stateLabel;
    private UILabel _titleLabel;
    private UILabel _powerLabel;
    private UIAnimationTypingText _infoLabelAnim;
    private StatsGrid _statsGrid;

    private UIMainButton _button1;
    private UIMainButton _button2;
    private UILabel _orLabel;

    private UISprite _tierIcon;
    private UITexture _miniIcon;
    private UILabel _timerTitle;
    private UILabel _timerTime;

    public static UpgradeScreen Open()
    {
        return NUIWindow.Open<UpgradeScreen>();
    }

    public UIDraggablePanel dragPanel {
        get { return _dragPanel; }
    }

    private UpgradeTreeNodePlate _selectedPlate;
    private string _tapToFireIconSpriteName;
    private string _healthIconSpriteName;

    /// <summary>
    /// The setter deselects the previous plate only when it differs, so assigning the same plate
    /// keeps it selected. It also cancels any pending auto-scroll, so callers that want a scroll
    /// must set the flag after assigning.
    /// </summary>
    public UpgradeTreeNodePlate selectedPlate {
        get { return _selectedPlate; }
        set {
            if (_selectedPlate != null && _selectedPlate != value) {
                _selectedPlate.selected = false;
            }
            _selectedPlate = value;
            if (_selectedPlate != null) {
                _selectedPlate.selected = true;
            }
            _scrollToSelectedPlate = false;
        }
    }

    private void Awake()
    {
        // Child components are looked up by fixed hierarchy paths; the stats grid is prepared with
        // 4 rows.
        _dragPanel = transform.Find("Items/List").GetComponent<UIDraggablePanel>();
        _treeContainer = transform.Find("Items/List/Tree");
        this.GetComponent(ref _statsGrid, "Left/StatsGrid");
        _statsGrid.Init(4);
        this.GetComponent(ref _button1, "Right/Buttons/Button1");
        this.GetComponent(ref _button2, "Right/Buttons/Button2");
        this.GetComponent(ref _orLabel, "Right/Buttons/Or");
        this.GetComponent(ref _infoLabel, "Right/Description/Label");
        this.GetComponent(ref _stateLabel, "Right/StateLabel");
        this.GetComponent(ref _titleLabel, "TitleLabel");
        this.GetComponent(ref _powerLabel, "PowerLabel");
        this.GetComponent(ref _tierIcon, "TierIcon");
        this.GetComponent(ref _miniIcon, "MiniIcon");
        this.GetComponent(ref _timerTitle, "Right/Timer/TitleLabel");
        this.GetComponent(ref _timerTime, "Right/Timer/TimeLabel");

        UIPanel panel = _dragPanel.GetComponent<UIPanel>();
        // Widens the scroll panel's clip rectangle to the full screen width while keeping its
        // height.
        panel.clipRange = new Vector4(0f, 0f, UIUtil.ScreenWidth(), panel.clipRange.w);

        _timerTitle.text = Zenmetor.Localization.Strings.GetString("UPGRADE\nPROGRESS:");

        // The offscreen disabler is added at runtime; OpenTree re-initialises it after the plates
        // exist and Clear empties it.
        _panelOffscreenDisabler = _dragPanel.gameObject.AddComponent<UIPanelOffscreenDisabler>();
        _infoLabelAnim = _infoLabel.GetComponent<UIAnimationTypingText>();

        // Icon names for the health and tap-to-fire rows are read once here, so settings must
        // already be assigned when Awake runs.
        _tapToFireIconSpriteName = settings.GetSetting(UpgradeTreeData.UpgradeType.StatsTapToFire).iconName;
        _healthIconSpriteName = settings.GetSetting(UpgradeTreeData.UpgradeType.StatsHealth).iconName;
    }

    private void Start()
    {
		_button1.SetStyle(UIMainButton.Style.Normal);
        _button2.SetStyle(UIMainButton.Style.Positive);
    }

    protected override void OnActivate()
    {
		// Switches the home view to back-only and turns off robocopView's camera before the base
		// activation.
		Home.instance.SwitchView(Home.Views.OnlyBack);
        Home.instance.robocopView.robocopCamera.Toggle(false);
        base.OnActivate();
    }

    protected override void OnDeactivate()
    {
        // Plates and branches are destroyed on every deactivation, so the screen shows nothing
        // until OpenTree is called again.
        Clear();
        base.OnDeactivate();
    }

    private WeaponShopItem _weaponItem;
    private CostumeShopItem _costumeItem;

    /// <summary>
    /// Each public overload records which item owns the tree and nulls the other; SelectPlate
    /// branches on these two fields to pick the title and stats rows.
    /// </summary>
    public void OpenTree(WeaponShopItem weaponItem)
    {
        _weaponItem = weaponItem;
        _costumeItem = null;

        OpenTree(weaponItem.GetUpgradeTreeId(), weaponItem.GetUpgradeTreeEntity());
    }

    public void OpenTree(CostumeShopItem costumeItem)
    {
        _weaponItem = null;
        _costumeItem = costumeItem;

        OpenTree(costumeItem.GetUpgradeTreeId(), costumeItem.GetUpgradeTreeEntity());
    }

    public void OpenStatsTree()
    {
        _weaponItem = null;
        _costumeItem = null;

        // With both items null, SelectPlate treats the tree as the suit stats tree for the player
        // entity.
        OpenTree("stats", "player");
    }

    /// <summary>
    /// Order matters here: the entity id is stored before plates are initialised with it, the old
    /// tree is removed before building, branches are repositioned only after every plate has its
    /// position, and the default selection comes after the panel is refreshed and reset.
    /// </summary>
    private void OpenTree(string treeId, string entityId)
    {
        _entityId = entityId;

        Clear();

        UpgradeTreeData data;
        Singleton.data.upgradeTrees.TryGetValue(treeId, out data);

        // Building starts at the root with no parent plate and walks the whole node graph depth
        // first.
        AddNodeTraverse(data.rootNode, null);

        // Soft clipping is used only when the quality flag is set; otherwise the panel draws
        // without clipping.
        _dragPanel.panel.clipping = Singleton.quality.tempFlag1 ? UIDrawCall.Clipping.SoftClip : UIDrawCall.Clipping.None;
        _panelOffscreenDisabler.Init();

        Reposition();
        _dragPanel.panel.Refresh();
        _dragPanel.ResetPosition();
        SelectDefaultUpgrade();
        
        _statsGrid.PlayAppearAnimation();
    }

    /// <summary>
    /// Creates a plate for node, places it on the grid, registers it, then for each child reuses
    /// the registered plate or recurses to build one, and adds a branch from this plate to that
    /// child. Returns the plate so the caller can link a branch to it.
    /// </summary>
    private UpgradeTreeNodePlate AddNodeTraverse(UpgradeTreeData.NodeData node, UpgradeTreeNodePlate parent)
    {
        UpgradeTreeNodePlate nodePlate;
        // Breakthrough nodes get their own plate type; every other upgrade type uses the common
        // plate.
        if (node.GetUpgradeType() == UpgradeTreeData.UpgradeType.BreakThrough)
        {
            nodePlate = UpgradeTreeNodePlateBreakthrough.Create();
        } else {
            nodePlate = UpgradeTreeNodePlateCommon.Create();
        }
        
        Util.SetParent(nodePlate.cachedTransform, _treeContainer);
        Util.Reset(nodePlate.cachedTransform);
        nodePlate.Init(node, _entityId, settings);
        nodePlate.onClick = SelectPlate;

        // Example: posCol 2 and posRow 1 with the default 300 spacing give a local position of
        // (600, 0, -15); row 1 is the baseline.
        Util.SetLocal(nodePlate.cachedTransform, nodePlate.node.posCol * colSpacing, (nodePlate.node.posRow - 1) * rowSpacing, -15f);
        // The plate is registered before its children are visited, so a child linking back to this
        // node finds it instead of recursing again. Dictionary.Add throws if the same node would
        // be registered twice.
        _nodePlates.Add(node, nodePlate);

        foreach (var child in node.childs)
        {
            UpgradeTreeNodePlate childPlate;
            // A node shared by several parents is built once; each later parent only adds a branch
            // to the existing plate.
            _nodePlates.TryGetValue(child, out childPlate);
            if (childPlate == null)
            {
                childPlate = AddNodeTraverse(child, nodePlate);
            }

            var branch = NUIElement.Create<UpgradeTreeBranch>("UpgradeTreeBranch");
            Util.SetParent(branch.transform, _treeContainer);
            Util.Reset(branch.transform);
            // The branch reads both plates' states here, but its geometry waits for Reposition.
            branch.Init(nodePlate, childPlate);

            _branches.Add(branch);
        }

        return nodePlate;
    }

    /// <summary>
    /// Must run after all plates are placed, because each branch measures the distance between its
    /// two plates.
    /// </summary>
    private void Reposition()
    {
        foreach (var branch in _branches)
        {
            branch.Reposition();
        }
    }

    /// <summary>
    /// Removes every plate and branch from the scene, then empties both collections and the
    /// offscreen disabler. With no tree built, only the empty collections and the disabler are
    /// cleared.
    /// </summary>
    private void Clear()
    {
        foreach (var plate in _nodePlates)
        {
            plate.Value.Remove();
        }

        foreach (var branch in _branches)
        {
            branch.Remove();
        }

        _nodePlates.Clear();
        _branches.Clear();
        _panelOffscreenDisabler.Clear();
    }

    /// <summary>
    /// Arms the auto-scroll only when the plate's viewport x is past 0.5, the screen centre; plates
    /// on the left half stay put. Update performs the movement.
    /// </summary>
    private void FocusOnPlate(UpgradeTreeNodePlate plate)
    {
        var moveToCenter = Singleton.nui.uiCamera.cachedCamera.WorldToViewportPoint(plate.cachedTransform.position).x > 0.5f;
        if (moveToCenter)
        {
            _scrollToSelectedPlate = true;
        }
    }

    private bool IsAnyAnimationPlaying()
    {
        return _currentAnimations.IsPlaying();
    }

    /// <summary>
    /// Re-runs selection for the current plate so the side panel reflects changed plate states.
    /// </summary>
    private void Refresh()
    {
        SelectPlate(_selectedPlate);
    }

    /// <summary>
    /// Selects the plate built for node and does nothing if there is none. needScroll is OR-ed in
    /// after the selection because the selectedPlate setter resets the scroll flag.
    /// </summary>
    public void SelectPlate(UpgradeTreeData.NodeData node, bool needScroll)
    {
        UpgradeTreeNodePlate nodePlate = null;
        if (_nodePlates != null && _nodePlates.TryGetValue(node, out nodePlate))
        {
            SelectPlate(nodePlate);
            _scrollToSelectedPlate |= needScroll;
        }
    }

    /// <summary>
    /// A plate that is upgrading, or has just finished and still has to play its completion, wins
    /// and sets bestCol to -1, which blocks the column rule after it. Otherwise the upgraded plate in
    /// the highest column is chosen. With no match, the first selectable plate is used.
    /// </summary>
    private void SelectDefaultUpgrade()
    {
        UpgradeTreeNodePlate nodePlate = null;

        var bestCol = 0;
        foreach (var pair in _nodePlates)
        {
            var p = pair.Value;
            if (p.CanBeSelected())
            {
                // Because the comparison is strict and bestCol starts at 0, an upgraded plate in
                // column 0 cannot win this rule, and on equal columns the first plate enumerated
                // is kept.
                if (p.state == UpgradeTreeNodePlate.State.Upgraded && p.node.posCol > bestCol && bestCol >= 0)
                {
                    nodePlate = p;
                    bestCol = p.node.posCol;
                }

                // && binds tighter than ||, so this matches an upgraded plate that should play its
                // completion, or any upgrading plate; a later match replaces an earlier one.
                if (p.state == UpgradeTreeNodePlate.State.Upgraded && p.ShouldPlayComplete() || p.state == UpgradeTreeNodePlate.State.Upgrading)
                {
                    nodePlate = p;
                    bestCol = -1;
                }
            }
        }

        if (nodePlate == null)
        {
            // First throws if no plate in the tree can be selected.
            nodePlate = _nodePlates.First(pair => pair.Value.CanBeSelected()).Value;
        }

        // FocusOnPlate has to come after SelectPlate, because the selectedPlate setter inside
        // SelectPlate clears the scroll flag that FocusOnPlate may set.
        SelectPlate(nodePlate);
        FocusOnPlate(nodePlate);
    }

    /// <summary>
    /// Set by FocusOnPlate and by SelectPlate(node, true). Cleared by the selectedPlate setter, by
    /// drag momentum, or in Update once the plate is centred.
    /// </summary>
    private bool _scrollToSelectedPlate;

    /// <summary>
    /// Rebuilds the whole side panel for plate. Taps arriving while a result animation plays, or on
    /// a plate that cannot be selected, are dropped.
    /// </summary>
    private void SelectPlate(UpgradeTreeNodePlate plate)
    {
        if (IsAnyAnimationPlaying() || !plate.CanBeSelected())
        {
            return;
        }

        _currentAnimations.Clear();

        selectedPlate = plate;

        // Stats, power and state text are blanked first; only the cases below that apply to this
        // node fill them again.
        _statsGrid.ClearStats();
        _powerLabel.text = string.Empty;
        _stateLabel.text = string.Empty;

        // The title depends on the tree owner: the weapon name with its tier icon, the costume
        // name with its summed node count and mini icon, or the suit upgrade count for the stats
        // tree.
        if (_weaponItem != null) {
            _titleLabel.text = Zenmetor.Localization.Strings.GetString(_weaponItem.name);
            SetTierNearTitle(_weaponItem.tier);
            SetMiniIcon(null);
        } else if (_costumeItem != null) {
            CostumeData cd = _costumeItem.GetCostumeData();
            UpgradeTreeData.CostumeNodeData costumeSum = cd.upgradeSumNode;
            // Example: a costume with 3 of 10 nodes summed shows its name followed by 3/10.
            _titleLabel.text = string.Format("{0} {1}/{2}", _costumeItem.name, costumeSum.summedNodes, costumeSum.summedNodesMax);
            SetTierNearTitle(-1);
            SetMiniIcon(_costumeItem.miniIcon);
        } else {
            UpgradeTreeData.StatNodeData statsSum = Singleton.data.statsUpgradeSumNode;
            _titleLabel.text = Zenmetor.Localization.Strings.GetStringFormat("SUIT UPGRADES {0}/{1}", UIUtil.SuitSymbol + statsSum.summedNodes, statsSum.summedNodesMax);
            SetTierNearTitle(-1);
            SetMiniIcon(null);
        }

        if (plate == null)
        {
            _button1.gameObject.SetActive(false);
            _button2.gameObject.SetActive(false);
            _timerTitle.cachedTransform.parent.gameObject.SetActive(false);
            _infoLabel.text = string.Empty;
        }
        else
        {
            UpgradeTreeNodePlate.State state = plate.state;
            UpgradeTreeData.NodeData node = plate.node;
            bool isUpgrading = state == UpgradeTreeNodePlate.State.Upgrading;
            // Button1 shows for an available node with a positive first price. Button2 shows for
            // an available node with a positive second price outside the tutorial, or for any
            // upgrading node, where it becomes the complete-now button.
            _button1.gameObject.SetActive(state == UpgradeTreeNodePlate.State.Available && node.price1 > 0);
            _button2.gameObject.SetActive(state == UpgradeTreeNodePlate.State.Available && node.price2 > 0 && !Tutorial.IsRunning() || isUpgrading);
            // Both click handlers are rebound to the current plate on every selection, even when
            // the button stays hidden.
            _button1.onClick = () => plate.Buy1();
            _button2.onClick = () => plate.Buy2();
            // Font sizes are reset to 40 on each selection because the upgrading case below
            // shrinks button2's label to 29.
            UIUtil.SetFontSize(_button2.label1, 40);
            UIUtil.SetFontSize(_button1.label1, 40);
            _timerTitle.cachedTransform.parent.gameObject.SetActive(isUpgrading);

            // The typing animation is stopped, the description is swapped in, and then the
            // animation is started again.
            _infoLabelAnim.Stop();
            _infoLabel.text = plate.GetDescription();
            _infoLabelAnim.Play();

            if (state == UpgradeTreeNodePlate.State.Available)
            {
                // Breakthrough nodes label the first button as an attempt instead of a purchase.
                _button1.SetText(plate.IsBreakthroughNode() 
                    ? Zenmetor.Localization.Strings.GetString("ATTEMPT") 
                    : Zenmetor.Localization.Strings.GetString("BUY"),
                    UIUtil.FormatCurrencyString(node.price1, node.currency1, true));

                _button2.SetText(Zenmetor.Localization.Strings.GetString("BUY"),
                    UIUtil.FormatCurrencyString(node.price2, node.currency2, true));
            }
            else if (isUpgrading)
            {
                // While the node is upgrading, button2 shows the instant completion price in hard
                // currency, with its caption tinted in the HC color.
                _button2.SetText(UIUtil.ToNGUIString(UIUtil.HcColor) + Zenmetor.Localization.Strings.GetString("COMPLETE\nNOW!"),
                    UIUtil.FormatCurrencyString(node.instantHC, "hard", true));
                UIUtil.SetFontSize(_button2.label1, 29);
            }
            else if (state == UpgradeTreeNodePlate.State.Locked)
            {
                _stateLabel.text = Zenmetor.Localization.Strings.GetString("LOCKED");
            }
            else if (state == UpgradeTreeNodePlate.State.Upgraded)
            {
                _stateLabel.text = Zenmetor.Localization.Strings.GetString("COMPLETED");
            }
            // Weapon stats appear only for a weapon tree whose node is weapon node data. Each row
            // shows the current value, the value with this node's upgrade unless the node is
            // already completed, and the shop maximum for the weapon type.
            if (_weaponItem != null && node as UpgradeTreeData.WeaponNodeData != null)
            {
                _statsGrid.height = 328f;
                Util.SetLocal(_statsGrid.transform, 40f, -330f, 0f);

                var shopData = Singleton.shopData;
                var weaponNode = node as UpgradeTreeData.WeaponNodeData;
                bool isCompleted = node.IsCompleted(_weaponItem.weapon);
                var mode = StatsInfoElement.Mode.Override;
                var wType = _weaponItem.GetWeaponData().type;
                // The indexer throws if no maximum is registered for this weapon type.
                var weaponMax = shopData.maxShopWeaponStatsByType[wType];

                _statsGrid.AddStat(Zenmetor.Localization.Strings.GetString("Damage"), _weaponItem.damage,
                        isCompleted ? _weaponItem.damage : _weaponItem.GetDamageWithUpgrade(weaponNode), weaponMax.damage, mode);
                
                _statsGrid.AddStat(Zenmetor.Localization.Strings.GetString("Accuracy"), _weaponItem.accuracy,
                    isCompleted ? _weaponItem.accuracy : _weaponItem.GetAccuracyWithUpgrade(weaponNode), weaponMax.accuracy, mode);

                _statsGrid.AddStat(Zenmetor.Localization.Strings.GetString("Rate Of Fire"), _weaponItem.rateOfFire,
                    isCompleted ? _weaponItem.rateOfFire : _weaponItem.GetRateOfFireWithUpgrade(weaponNode), weaponMax.rateOfFire, mode);
                
                _statsGrid.AddStat(Zenmetor.Localization.Strings.GetString("Overheat Time"), _weaponItem.overheatTime,
                    isCompleted ? _weaponItem.overheatTime : _weaponItem.GetOverheatTimeWithUpgrade(weaponNode), weaponMax.overheatTime, mode);
                
                //power
                string powerUpgradeText = isCompleted ? string.Empty :
                    UIUtil.ToNGUIString(Singleton.nui.colors.statsPositive) + "(+" +
                    (_weaponItem.GetPowerWithUpgrade(weaponNode) - _weaponItem.power).ToString() + ")";
                // For an incomplete node the gain is appended in the positive stats color.
                // Example: power 120 and 135 with the upgrade shows Power: 120 (+15).
                _powerLabel.text = Zenmetor.Localization.Strings.GetString("Power:") + " " + _weaponItem.power + " " + powerUpgradeText;
            }
            else if (_weaponItem == null && node as UpgradeTreeData.StatNodeData != null)
            {
                _statsGrid.height = 191;
                Util.SetLocal(_statsGrid.transform, 145f, -430f, 0f);

                var nodeStats = node as UpgradeTreeData.StatNodeData;

                var statsSum = Singleton.data.statsUpgradeSumNode;
                bool isCompleted = node.IsCompleted("player");
                var mode = StatsInfoElement.Mode.Override;

                // Current health is the summed node health plus the health from breakthrough
                // nodes. Unless the node is completed, the upgraded value adds the node's
                // playerHealth and rounds. Example: sum 250 and node 40 give 290.
                float sum = statsSum.playerHealth + Singleton.playerInfo.stats.hpFromBTNodes;
                var currentHealthBonus = Singleton.data.healthTotalBonus;

                var healthInc = isCompleted ? sum : Mathf.Round(sum + nodeStats.playerHealth);

                // Bar ranges default to 1000 and 1000 plus the total bonus. When enemy data for
                // player0 exists, its health replaces the 1000, so health 800 with bonus 500 gives
                // 800 and 1300.
                float currentMaxShow = 1000, maxMaxShow = 1000 + currentHealthBonus;
                EnemyData playerEnemiData = null;
                if (Singleton.data.enemies.TryGetValue("player0", out playerEnemiData)) {
                    currentMaxShow = playerEnemiData.health;
                    maxMaxShow = currentHealthBonus + playerEnemiData.health;
                }

                _statsGrid.AddStatWithSubstitutions(Zenmetor.Localization.Strings.GetString("Health"), sum,
                    healthInc, currentHealthBonus, currentMaxShow, maxMaxShow, mode,
                    _healthIconSpriteName, settings.iconHealthColor, blueMinus: false);

                // Tap to fire is the rounded percentage of completed point-shooting upgrades,
                // drawn against a maximum of 100.
                _statsGrid.AddStat(Zenmetor.Localization.Strings.GetString("Tap to fire"), GetPointShooting(),
                    isCompleted ? GetPointShooting() : GetPointShootingWithUpgrade(nodeStats), 100f, mode, _tapToFireIconSpriteName, settings.iconTap2FireColor,
                    blueMinus: false);
            }

            RefreshPanel();
        }

        // Runs after both buttons' visibility is settled, so the or label matches what is shown.
        RepositionButtons();

        // The two buttons animate in 0.2 seconds apart.
        _button1.PlayAppearAnimation(0f);
        _button2.PlayAppearAnimation(0.2f);
    }

    /// <summary>
    /// Counts the active buttons; the or label is shown only when both are active.
    /// </summary>
    private void RepositionButtons()
    {
        int buttonsVisibleCount = 0;
        buttonsVisibleCount += _button1.gameObject.activeSelf ? 1 : 0;
        buttonsVisibleCount += _button2.gameObject.activeSelf ? 1 : 0;
        _button1.SetSize(buttonsVisibleCount == 2 ? buttonsWidth : buttonsWidth, _button1.height);
        _button2.SetSize(buttonsWidth, _button2.height);
        _orLabel.gameObject.SetActive(buttonsVisibleCount == 2);
    }

    /// <summary>
    /// A negative tier hides the icon. Either way the icon is placed left of the title's position
    /// by half the title's text width plus 10, so a 300-wide title puts it 160 units to the left.
    /// </summary>
    private void SetTierNearTitle(int tier)
    {
        _tierIcon.gameObject.SetActive(tier >= 0);
        if (_tierIcon.gameObject.activeSelf)
        {
            UIUtil.SetupTierIcon(_tierIcon, tier);
        }
        _tierIcon.cachedTransform.localPosition = _titleLabel.cachedTransform.localPosition - 
            new Vector3(UIUtil.GetTextSize(_titleLabel).x / 2f + 10, 0, 0);
    }

    /// <summary>
    /// Mirrors the tier icon on the right side at half the text width plus 90, so a 300-wide title
    /// puts it 240 units to the right. A null texture hides it.
    /// </summary>
    private void SetMiniIcon(Texture icon)
    {
        UIUtil.SetTexture(_miniIcon, icon);
        _miniIcon.gameObject.SetActive(icon != null);
        _miniIcon.cachedTransform.localPosition = _titleLabel.cachedTransform.localPosition +
            new Vector3(UIUtil.GetTextSize(_titleLabel).x / 2f + 90, 0, 0);
    }

    private void Update()
    {
        bool hasStateChanges = false;
        foreach (var plate in _nodePlates.Values)
        {
            // A change flagged by any plate marks the frame. The flags are consumed below only
            // when no animation is playing, so changes made during an animation are deferred, not
            // lost.
            hasStateChanges = hasStateChanges || plate.stateChanged;
        }
        if (_selectedPlate != null)
        {
            // At most one of the selected plate's one-shot flags is handled per frame, checked in
            // the order completed, failed, success. Each flag is cleared as its animation starts.
            if (_selectedPlate.justCompleted)
            {
                PlayTextAnimation(Zenmetor.Localization.Strings.GetString("COMPLETED"), "complete");
                _selectedPlate.justCompleted = false;
            } else if (_selectedPlate.justFailed)
            {
                PlayTextAnimation(Zenmetor.Localization.Strings.GetString("FAILURE"), "fail");
                _selectedPlate.justFailed = false;
            } else if (_selectedPlate.justSuccess)
            {
                PlayTextAnimation(Zenmetor.Localization.Strings.GetString("SUCCESS"), "success");
                _selectedPlate.justSuccess = false;
            }
        }
        // Clears each plate's flag and recomputes plate states before branch states, since a
        // branch's fill depends on its plates. The side panel is then rebuilt.
        if (hasStateChanges && !IsAnyAnimationPlaying())
        {
            foreach (var plate in _nodePlates.Values)
            {
                plate.stateChanged = false;
                plate.UpdateState();
            }
            foreach (var branch in _branches)
            {
                branch.UpdateState();
            }

            Refresh();
        }
        // Runs only while the timer label is visible. The remaining ticks are turned into a
        // DateTime and printed as hours, minutes and seconds; a negative remainder shows 00:00:00.
        if (selectedPlate != null && _timerTime.gameObject.activeInHierarchy)
        {
            if (selectedPlate.GetUpgrade() != null) {
                var ticks = selectedPlate.GetUpgrade().GetUpgradeTimeLeft().Ticks;
                _timerTime.text = new DateTime(ticks > 0 ? ticks: 0).ToString("HH:mm:ss");
            }
        }

        if (_selectedPlate != null && _scrollToSelectedPlate)
        {
            // Any horizontal drag momentum from the user cancels the auto-scroll.
            if (Mathf.Abs(_dragPanel.currentMomentum.x) > 0.005f)
            {
                _scrollToSelectedPlate = false;
            }
            else
            {
                // Each frame the panel moves toward centring the plate. The speed comes from a
                // cubic-out curve over the plate's distance from centre, scaled by 1.3 and clamped
                // to 0..1, multiplied by the frame time capped at 0.1 s. The step is clamped to
                // the remaining pixel distance so it cannot overshoot. Example: a plate at
                // viewport x 0.7 feeds 0.26 into the curve and moves left.
                var platePos = Singleton.nui.uiCamera.cachedCamera.WorldToViewportPoint(_selectedPlate.transform.position);
                var viewportOffset = platePos.x - 0.5f;
                var offset = Mathf.Abs(viewportOffset * UIUtil.ScreenWidth());
                var movingCurve = Interpolators.cubicOut(Mathf.Clamp01(Mathf.Abs(viewportOffset) * 1.3f), 40, 4960, 1f);
                _dragPanel.MoveRelative(new Vector3(Mathf.Clamp(-Mathf.Sign(viewportOffset) * Mathf.Min(Time.deltaTime, 0.1f) * movingCurve, -offset, offset), 0));
                // Scrolling stops once the plate is within 1% of the screen width of centre.
                if (Mathf.Abs(viewportOffset) < 0.01f)
                {
                    _scrollToSelectedPlate = false;
                }
            }
        }
    }

    /// <summary>
    /// Shows a result text while hiding the timer, both buttons and the or label, and remembers
    /// their visibility. When the longest state label animation with animId finishes, the text is
    /// cleared and the buttons and or label are restored; the timer stays hidden until the next
    /// SelectPlate. While these animations play, selection and the Update refresh are held off.
    /// </summary>
    private void PlayTextAnimation(string text, string animId)
    {
        // Earlier result animations are stopped and dropped first.
        _currentAnimations.StopAndClear();

        _stateLabel.text = text;

        _timerTitle.cachedTransform.parent.gameObject.SetActive(false);
        bool b1Visible = _button1.gameObject.activeSelf;
        bool b2Visible = _button2.gameObject.activeSelf;
        bool orVisible = _orLabel.gameObject.activeSelf;
        _button1.gameObject.SetActive(false);
        _button2.gameObject.SetActive(false);
        _orLabel.gameObject.SetActive(false);

        UIAnimationUtil.GetAllUIAnimationsById(_stateLabel, animId, (UIAnimation a) => _currentAnimations.Add(a.Play()));

        // The restore handler is attached to the longest of the animations just started, so it
        // fires when the last one ends.
        _currentAnimations.GetLongest().onFinish = () =>
		{
			_stateLabel.text = string.Empty;
			_button1.gameObject.SetActive(b1Visible);
			_button2.gameObject.SetActive(b2Visible);
			_orLabel.gameObject.SetActive(orVisible);
		};
    }

    public UIMainButton button1
    {
        get { return _button1; }
    }

    public UIMainButton button2
    {
        get { return _button2; }
    }

    //STAT HELPERS
    private int GetHealth()
    {
        // The helpers give upgrade progress as a rounded percentage of completed over total
        // upgrades. Example: 3 of 7 gives 43.
        return Mathf.RoundToInt(100f * Singleton.data.healthUpgradesCompleted / Singleton.data.healthUpgradesTotal);
    }

    private int GetHealthWithoutUpgrade(UpgradeTreeData.StatNodeData node)
    {
        // The count is lowered by one only for a health node, giving the value without this node.
        // Example: 3 of 7 becomes 2 of 7, which gives 29.
        return Mathf.RoundToInt(100f * (Singleton.data.healthUpgradesCompleted + (node.GetUpgradeType()
            == UpgradeTreeData.UpgradeType.StatsHealth ? -1 : 0)) / Singleton.data.healthUpgradesTotal);
    }

    private int GetHealthWithUpgrade(UpgradeTreeData.StatNodeData node)
    {
        // The count is raised by one only for a health node. Example: 3 of 7 becomes 4 of 7, which
        // gives 57; other node types keep 43.
        return Mathf.RoundToInt(100f * (Singleton.data.healthUpgradesCompleted + (node.GetUpgradeType() 
            == UpgradeTreeData.UpgradeType.StatsHealth ? 1 : 0)) / Singleton.data.healthUpgradesTotal);
    }

    private int GetScan()
    {
        // Scan helpers follow the same scheme as the health helpers, adjusting only for scan
        // nodes.
        return Mathf.RoundToInt(100f * Singleton.data.scanUpgradesCompleted / Singleton.data.scanUpgradesTotal);
    }

    private int GetScanWithoutUpgrade(UpgradeTreeData.StatNodeData node)
    {
        return Mathf.RoundToInt(100f * (Singleton.data.scanUpgradesCompleted + (node.GetUpgradeType() 
            == UpgradeTreeData.UpgradeType.StatsScan ? -1 : 0)) / Singleton.data.scanUpgradesTotal);
    }

    private int GetScanWithUpgrade(UpgradeTreeData.StatNodeData node)
    {
        return Mathf.RoundToInt(100f * (Singleton.data.scanUpgradesCompleted + (node.GetUpgradeType() 
            == UpgradeTreeData.UpgradeType.StatsScan ? 1 : 0)) / Singleton.data.scanUpgradesTotal);
    }

    private int GetPointShooting()
    {
        // Point-shooting helpers follow the same scheme, adjusting only for tap-to-fire nodes;
        // these feed the tap-to-fire row.
        return Mathf.RoundToInt(100f * Singleton.data.pointShootingUpgradesCompleted / Singleton.data.pointShootingUpgradesTotal);
    }

    private int GetPointShootingWithoutUpgrade(UpgradeTreeData.StatNodeData node)
    {
        return Mathf.RoundToInt(100f * (Singleton.data.pointShootingUpgradesCompleted + (node.GetUpgradeType()
            == UpgradeTreeData.UpgradeType.StatsTapToFire ? -1 : 0)) / Singleton.data.pointShootingUpgradesTotal);
    }

    private int GetPointShootingWithUpgrade(UpgradeTreeData.StatNodeData node)
    {
        return Mathf.RoundToInt(100f * (Singleton.data.pointShootingUpgradesCompleted + (node.GetUpgradeType() 
            == UpgradeTreeData.UpgradeType.StatsTapToFire ? 1 : 0)) / Singleton.data.pointShootingUpgradesTotal);
    }
}
