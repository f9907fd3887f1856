/*
 * Loads every game table into public dictionaries and builds lookups from them: missions sorted
 * and grouped by class, custom modifiers keyed by modifier then weapon, daily discounts grouped
 * per item, and upgrade trees assembled from three node sheets. Init hooks upgrade completion and
 * runs Reload; PostInit then recomputes upgrade state for weapons, costumes and player stats,
 * which needs Singleton.playerInfo ready. TryReload repeats both when reloadRecommended is set.
 * Stat upgrade counts and health bonuses are properties recomputed by RefreshStatsUpgrades.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

public class Data : MonoBehaviourExt
{
    /// <summary>
    /// Key of the upgrade tree holding player stat nodes; RefreshStatsUpgrades requires this tree
    /// to exist.
    /// </summary>
    public const string StatsTreeId = "stats";
    /// <summary>
    /// Entity id that RefreshUpgrades treats as the player's stats.
    /// </summary>
    public const string StatsEntityId = "player";

    /// <summary>
    /// -1 means not yet computed: _maxXP is filled on the first read of maxXP, _storyMissionsCount
    /// by ReloadMissions.
    /// </summary>
    private int _maxXP = -1;
    private int _storyMissionsCount = -1;

    public Dictionary<string, ConsumableData> consumables;
    /// <summary>
    /// Outer key is the modifier name, inner key the weapon name.
    /// </summary>
    public Dictionary<string, Dictionary<string, CustomModifierData>> customModifiers;
    public Dictionary<string, WeaponData> weapons;
    public Dictionary<string, CostumeData> costumes;
    public Dictionary<string, ColorData> colors;
    public Dictionary<string, IntensityData> intensity;

    public Dictionary<string, EnemyData> enemies;
    public Dictionary<string, EnemyOption> enemiesOptions;
    public Dictionary<string, MissionData> missions;
    public Dictionary<string, MissionOption> missionOptions;
    public Dictionary<string, WaveData> waves;
    public Dictionary<string, BoxData> boxes;
    public Dictionary<string, BossData> bosses;
    public Dictionary<string, BossDialogData> bossDialogs;

    public Dictionary<string, ShopPackData> ftbPacks;
    public Dictionary<string, AchievementData> achievements;
    public Dictionary<string, LoadingTipData> loadingTips;
    public Dictionary<string, CoverTierData> covers;
    public Dictionary<string, DLCPackData> dlcPacks;
    public Dictionary<string, BreakthroughChancesText> breakthroughText;

    public Dictionary<string, DailyMissionsDiscountData> dailyDiscounts;
    public CommonData common;
    public MGMCodes mgmCodes;


    //special checker in case data wasn't loaded and leads to UI fail on startup
    [HideInInspector]
    public bool reloadRecommended = false;

    protected Dictionary<string, LevelData> levels;

    private List<MissionData> missionsOrdered;
    private Dictionary<string, List<MissionData>> missionsByClass;

    public Dictionary<string, UpgradeTreeData> upgradeTrees;

    private void ReloadConsumables()
    {
        List<Type> allEffectTypes = new List<Type>();
        XmlAttributes attrs = new XmlAttributes();
        // Each ConsumableData subclass in its assembly is registered as an array item, so an XML
        // element named after a subclass is read as that subclass.
        foreach (var item in Assembly.GetAssembly(typeof(ConsumableData)).GetTypes())
        {
            if (item.IsSubclassOf(typeof(ConsumableData)))
            {
                attrs.XmlArrayItems.Add(
                    new XmlArrayItemAttribute(item));
            }
        }
        var overrides = new XmlAttributeOverrides();
        overrides.Add(typeof(ConsumablesData), "consumables", attrs);
        var dat = new ConsumablesData();

        ConfigsToData.LoadFromXml(ref dat, "Consumables.xml", overrides);

        // ToDictionary throws if two consumables share an id.
        consumables = dat.consumables.ToDictionary(c => c.id, c => c);
    }

    private void ReloadCustomModifiers()
    {
        customModifiers = new Dictionary<string, Dictionary<string, CustomModifierData>>();
        Dictionary<string, CustomModifierData> temp = new Dictionary<string, CustomModifierData>();
        ConfigsToData.Load(ref temp, "CustomModifiers_Sheet1", typeof(CustomModifierData));
        foreach (var d in temp)
        {
            // Add throws if one modifier lists the same weaponName twice; the sheet's own row ids
            // are not kept as keys.
            if (!customModifiers.ContainsKey(d.Value.modifierName))
            {
                customModifiers[d.Value.modifierName] = new Dictionary<string, CustomModifierData>();
            }

            customModifiers[d.Value.modifierName].Add(d.Value.weaponName, d.Value);
        }
    }

    void Awake()
    {
        LogTo("Data.Data");
    }

    public void Init(Events events)
    {
        // A completed upgrade refreshes only entity e; each Init call adds another handler.
        events.onUpgradeCompleted += (e, u) => RefreshUpgrades(e);
        Reload();
    }

    public void Reload_Android()
    {
        //Android doesn't catch Localization match, possibly - because it's loaded lately 
        //(try solve by adding post-init and patching member objects of GlobalizedUI + replace plural and `selected` forms in it);
        //while UI initializes everything immediately
        Reload();
    }

    void Reload()
    {
        // Firearms and launchers share one dictionary: a launcher with a firearm's id replaces it,
        // and firearm rows get Process run again by the appending load.
        ConfigsToData.Load(ref weapons, "Weapons_Firearms", typeof(FirearmData));
        ConfigsToData.Load(ref weapons, "Weapons_Launchers", true, typeof(LauncherData));
        ConfigsToData.Load(ref costumes, "Costumes");
        ConfigsToData.Load(ref colors, "Colors");
        ConfigsToData.Load(ref intensity, "Intensity");
        ConfigsToData.Load(ref enemiesOptions, "Enemies_Options");
        ConfigsToData.Load(ref enemies, "Enemies_Main");
        ConfigsToData.Load(ref missionOptions, "Missions_Options");
        ConfigsToData.Load(ref missions, "Missions_All");
        ConfigsToData.Load(ref waves, "Waves_Story");
        ConfigsToData.Load(ref waves, "Waves_Special", true);
        ConfigsToData.Load(ref boxes, "Boxes");
        ConfigsToData.Load(ref levels, "Levels");
        ConfigsToData.Load(ref bosses, "Bosses_Bosses");
        ConfigsToData.Load(ref bossDialogs, "Bosses_Dialogs");
        ConfigsToData.Load(ref ftbPacks, "FTBPacks");
        ConfigsToData.Load(ref achievements, "Achievements");
        ConfigsToData.Load(ref loadingTips, "LoadingTips");
        ConfigsToData.Load(ref covers, "CustomModifiers_CoverTier", typeof(CoverTierData));
        ConfigsToData.Load(ref dlcPacks, "DLCPacks");
        ConfigsToData.Load(ref breakthroughText, "Upgrades_BreakthroughNodeChancesTexts", typeof(BreakthroughChancesText));

        LoadDailyDiscounts();

        ConfigsToData.LoadFromXml(ref common, "Common.xml");
        ConfigsToData.LoadFromXml(ref mgmCodes, "MGMCodes.xml");

        // ReloadMissions must follow the sheet loads because it reads missions.
        ReloadMissions();
        ReloadCustomModifiers();
        ReloadUpgradeTrees();
        ReloadConsumables();
    }
    private void LoadDailyDiscounts()
    {
        dailyDiscounts = new Dictionary<string, DailyMissionsDiscountData>();

        Dictionary<string, DailyMissionsDiscountData.DiscountData> dailyDiscountsTemp = new Dictionary<string, DailyMissionsDiscountData.DiscountData>();
        ConfigsToData.Load(ref dailyDiscountsTemp, "Weapons_DailyDiscounts");
        foreach (var kvp in dailyDiscountsTemp)
        {
            DailyMissionsDiscountData.DiscountData disc = kvp.Value;
            DailyMissionsDiscountData discData = null;
            // One DailyMissionsDiscountData is created per itemId on first sight, and each row is
            // added to it.
            if (!dailyDiscounts.TryGetValue(disc.itemId, out discData))
            {
                discData = new DailyMissionsDiscountData(disc.itemId);
                dailyDiscounts.Add(disc.itemId, discData);
            }
            discData.AddDiscount(disc);
        }
    }

    public void PostInit()
    {
        // Null refreshes everything; RefreshStatsUpgrades reads Singleton.playerInfo.upgrades, so
        // player info must be loaded first.
        RefreshUpgrades(null); //not hard, players don't have upgrades yet (on init)
    }

    public void TryReload()
    {
        // Tables are reloaded, upgrade state recomputed against them, the save checked, and only
        // then is the flag cleared.
        if (reloadRecommended)
        {
            Reload();
            PostInit();
            Singleton.playerInfo.CheckSavePersistence();
            reloadRecommended = false;
        }
    }

    public void RefreshUpgrades(string entityId)
    {
        // An empty string also means refresh everything.
        bool refreshAll = String.IsNullOrEmpty(entityId);

        foreach (var item in weapons)
        {
            // Weapons are matched on their name field but costumes on their id.
            if (refreshAll || item.Value.name == entityId)
                item.Value.RefreshUpgrades();
        }

        foreach (var item in costumes)
        {
            if (refreshAll || item.Value.id == entityId)
                item.Value.RefreshUpgrades();
        }

        if (refreshAll || entityId == StatsEntityId)
            RefreshStatsUpgrades();
    }

    /// <summary>
    /// GetLevelData keys levels by the number's string, so ids "0" to "10" mean 11 rows and
    /// maxLevel 10.
    /// </summary>
    public int maxLevel { get { return levels.Count - 1; } }

    public int maxXP
    {
        get
        {
            // Summed once over every level's nextLevelXP and cached, e.g. 100, 200 and 0 give 300.
            if (_maxXP == -1)
            {
                int _res = 0;

                foreach (var item in levels)
                {
                    _res += item.Value.nextLevelXP;
                }

                _maxXP = _res;
            }
            return _maxXP;
        }
    }

    public LevelData GetLevelData(int level)
    {
        // Throws KeyNotFoundException for a level with no row.
        return levels[level.ToString()];
    }

    public LevelData GetCurrentLevelData()
    {
        return GetLevelData(Singleton.playerInfo.stats.level);
    }

    private void ReloadMissions()
    {
        // Missions must be handled in specific order. Even if they're not sorted in CSV.
        //Dictionary doesn't guarantee any specific order (well, actually, it does - but it's unmanageable and not meaningful one)
        missionsOrdered = missions.Values.OrderBy(m => m.id, new Util.NaturalComparer()).ToList();
        // GroupBy keeps source order within each group, so each class list stays in sorted id
        // order. The data needs at least one story mission, or the story count lookup throws.
        missionsByClass = missionsOrdered.GroupBy(m => m.@class).ToDictionary(g => g.Key, g => g.ToList());

        //number of story missions
        _storyMissionsCount = missionsByClass["story"].Count;
    }

    public static MissionData Mission(string id)
    {
        // Static shortcut through Singleton.data; throws for an unknown id.
        return Singleton.data.missions[id];
    }

    public IEnumerable<MissionData> MissionsOfClass(string @class)
    {
        return MissionsOfClassTier(@class, -1);
    }

    public IEnumerable<MissionData> MissionsOfClassTier(string @class, int tier)
    {
        // A tier of -1 means any tier, and an unknown class gives an empty list; the filter runs
        // lazily when enumerated.
        if (missionsByClass.ContainsKey(@class))
            return missionsByClass[@class].Where(m => tier == -1 || m.tier == tier);
        else return new List<MissionData>();
    }

    public int tierMin
    {
        // Special missions are left out; Min and Max throw if no non-special mission exists.
        get { return missions.Values.Where(m => !m.IsSpecial()).Select(m => m.tier).Min(); }
    }

    public int tierMax
    {
        get { return missions.Values.Where(m => !m.IsSpecial()).Select(m => m.tier).Max(); }
    }

    public int storyMissionsCount
    {
        get { return _storyMissionsCount; }
    }

    #region Upgrade Tree stuff
    public int healthUpgradesCompleted { get; private set; }
    public int scanUpgradesCompleted { get; private set; }
    public int pointShootingUpgradesCompleted { get; private set; }
    public int healthUpgradesTotal { get; private set; }
    public int scanUpgradesTotal { get; private set; }
    public int pointShootingUpgradesTotal { get; private set; }

    public float healthTotalBonus
    {
        get
        {
            // For example a stat bonus of 30 plus 2 weapon and 1 suit breakthrough nodes, with
            // BreakThroughHPBonus 10, gives 30 + 3 × 10 = 60.
            return healthUpgradesTotalBonus + (weaponsBTNodesCount + suitBTNodesCount) * UpgradeTreeData.BreakThroughHPBonus;
        }
    }

    private float healthUpgradesTotalBonus { get; set; }

    /// <summary>
    /// This class recounts only suitBTNodesCount, in RefreshStatsUpgrades.
    /// </summary>
    public int weaponsBTNodesCount { get; set; }
    public int suitBTNodesCount { get; set; }

    public UpgradeTreeData.StatNodeData statsUpgradeSumNode { get; private set; }

    private void ReloadUpgradeTrees()
    {
        upgradeTrees = new Dictionary<string, UpgradeTreeData>();

        Dictionary<string, UpgradeTreeData.NodeData> dataTemp = new Dictionary<string, UpgradeTreeData.NodeData>();
        // All three sheets fill one dictionary, so a later sheet overwrites a node with the same
        // id; each sheet's rows are created as its own node subclass.
        ConfigsToData.Load(ref dataTemp, "Upgrades_Weapons", typeof(UpgradeTreeData.WeaponNodeData));
        ConfigsToData.Load(ref dataTemp, "Upgrades_Stats", true, typeof(UpgradeTreeData.StatNodeData));
        ConfigsToData.Load(ref dataTemp, "Upgrades_Costumes", true, typeof(UpgradeTreeData.CostumeNodeData));

        foreach (var kvp in dataTemp)
        {
            UpgradeTreeData.NodeData nodeData = kvp.Value;
            UpgradeTreeData treeData = null;
            // One UpgradeTreeData is created per treeId on first sight.
            if (!upgradeTrees.TryGetValue(nodeData.treeId, out treeData))
            {
                treeData = new UpgradeTreeData(nodeData.treeId);
                upgradeTrees.Add(treeData.id, treeData);
            }
            treeData.AddNode(nodeData);
        }

        //Start construction of all trees
        foreach (var kvp in upgradeTrees)
        {
            // Build runs after every node from all three sheets is added, since one tree can draw
            // nodes from several sheets.
            kvp.Value.Build();
        }
    }

    private void RefreshStatsUpgrades()
    {
        int oldSuitLevel = -1;
        // oldSuitLevel stays -1 on the first call, so nothing is auto-equipped then; later it
        // holds the level from the previous refresh, including across TryReload.
        if (statsUpgradeSumNode != null) //not a first load
        {
            oldSuitLevel = statsUpgradeSumNode.suitUnlock;
        }

        statsUpgradeSumNode = Singleton.playerInfo.upgrades.GetSummaryStatsUpgrade();

        UpgradeTreeData playerStatsTreeData = upgradeTrees[StatsTreeId];
        // Totals count each node type in the stats tree; completed counts are for the player
        // entity.
        healthUpgradesTotal = playerStatsTreeData.GetNodesCountOfType(UpgradeTreeData.UpgradeType.StatsHealth);
        scanUpgradesTotal = playerStatsTreeData.GetNodesCountOfType(UpgradeTreeData.UpgradeType.StatsScan);
        pointShootingUpgradesTotal = playerStatsTreeData.GetNodesCountOfType(UpgradeTreeData.UpgradeType.StatsTapToFire);

        healthUpgradesCompleted = playerStatsTreeData.GetCompletedNodesCountOfType(UpgradeTreeData.UpgradeType.StatsHealth, StatsEntityId);
        scanUpgradesCompleted = playerStatsTreeData.GetCompletedNodesCountOfType(UpgradeTreeData.UpgradeType.StatsScan, StatsEntityId);
        pointShootingUpgradesCompleted = playerStatsTreeData.GetCompletedNodesCountOfType(UpgradeTreeData.UpgradeType.StatsTapToFire, StatsEntityId);

        // Both are reset, then summed over the nodes GetAllNodes returns: breakthrough nodes add
        // to suitBTNodesCount, stat nodes add their playerHealth.
        healthUpgradesTotalBonus = 0;
        suitBTNodesCount = 0;
        foreach (UpgradeTreeData.NodeData node in playerStatsTreeData.GetAllNodes())
        {
            if (node.GetUpgradeType() == UpgradeTreeData.UpgradeType.BreakThrough)
                ++suitBTNodesCount;
            UpgradeTreeData.StatNodeData statsNode = node as UpgradeTreeData.StatNodeData;
            if (statsNode != null)
                healthUpgradesTotalBonus += statsNode.playerHealth;
        }

        //time to hot-equip every changed suit
        if (oldSuitLevel >= 0 && statsUpgradeSumNode.suitUnlock > oldSuitLevel)
        {
            // Only a rise in suitUnlock equips anything, e.g. going from 2 to 3 equips the costume
            // tied to level 3 if the shop has one.
            CostumeShopItem equip = Singleton.shopData.GetCostumeShopItemBySuitUnlockLevel(statsUpgradeSumNode.suitUnlock);

            if (equip != null) equip.Equip();
        }
    }
    #endregion
}
