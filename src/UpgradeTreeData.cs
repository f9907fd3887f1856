/*
 * Holds one upgrade tree (weapon, player stats or costume) as a dictionary of nodes keyed by
 * nodeId, where each node names up to three parents by id. After all nodes are added through
 * AddNode, Build links every parent and child in both directions, records the single root and
 * assigns display columns from the root down. Each node subclass works out its UpgradeType from
 * the first non-zero field in a fixed order, and GetMaxUpgrade uses the subclass Sum overrides to
 * add up the fields of every non-breakthrough node. Completion state is not stored on nodes but
 * read from Singleton.playerInfo.upgrades for a given entity id. That state drives locking,
 * per-type counts, the random pick of an affordable node and the HP bonus granted when a
 * breakthrough node is completed.
 */
using Zenmetor.Localization;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Representation of an upgrade tree for a weapon, player stats or costume.
/// </summary>
public class UpgradeTreeData
{
	/// <summary>
	/// The id is only stored; nodes are added later through AddNode, and Build must run before
	/// rootNode, parents or childs are used.
	/// </summary>
	public UpgradeTreeData(string id_)
	{
        id = id_;
	}

    public string id { get; private set; }
    /// <summary>
    /// Stays null until Build runs; Build sets it to the one node whose parents list is empty.
    /// </summary>
    public NodeData rootNode { get; private set; }
    /// <summary>
    /// Added to playerInfo.stats.hpFromBTNodes by NodeData.CompleteUpgrade when a BreakThrough node
    /// is completed for the first time or for hard currency.
    /// </summary>
    public const float BreakThroughHPBonus = 2;

    // the nodes that belong to this tree
    private Dictionary<string, NodeData> _nodes = new Dictionary<string, NodeData>(32);

    /// <summary>
    /// Enumerates the dictionary's values directly, so adding nodes while iterating the result
    /// throws.
    /// </summary>
    public IEnumerable<NodeData> GetAllNodes()
    {
        return _nodes.Values;
    }

    public bool HasNode(string nodeId)
    {
        return _nodes.ContainsKey(nodeId);
    }

    /// <summary>
    /// The dictionary indexer throws KeyNotFoundException for an unknown id; check with HasNode
    /// first when the id may be absent.
    /// </summary>
    public NodeData GetNode(string nodeId)
    {
        return _nodes[nodeId];
    }

    /// <summary>
    /// Counts by each node's computed GetUpgradeType, not by a stored field, so a node's category
    /// follows whichever of its values are non-zero.
    /// </summary>
    public int GetNodesCountOfType(UpgradeType type)
    {
        int result = 0;
        foreach (KeyValuePair<string, UpgradeTreeData.NodeData> pair in _nodes)
        {
            if (pair.Value.GetUpgradeType() == type)
                result++;
        }

        return result;
    }

    /// <summary>
    /// Same count as GetNodesCountOfType, limited to nodes that IsCompleted reports as done for
    /// entityId. WeaponIcon nodes and the first suit node always count as completed.
    /// </summary>
    public int GetCompletedNodesCountOfType(UpgradeType type, string entityId)
    {
        int result = 0;
        foreach (KeyValuePair<string, UpgradeTreeData.NodeData> pair in _nodes)
        {
            if (pair.Value.GetUpgradeType() == type && pair.Value.IsCompleted(entityId))
                result++;
        }
        return result;
    }

    public void AddNode(NodeData node)
    {
        // Dictionary.Add throws ArgumentException when a node with the same nodeId is already
        // present, so each id may be added only once.
        _nodes.Add(node.nodeId, node);
    }

    /// <summary>
    /// Returns a node the player can purchase.
    /// This method is used for random upgrade purchases in "Shadowfield Academy".
    /// </summary>
    public NodeData GetAvailableForBuyUpgradeNode(string itemId)
    {
        // While any upgrade for this item is still in progress, nothing is offered.
        if(Singleton.playerInfo.upgrades.GetUpgradesInProcessCount(itemId) > 0)
            return null;
        
        // Holds the highest soft price found so far; availableNodes only ever holds nodes at
        // exactly this price.
        int currentSoftPrice = 0;
        List<NodeData> availableNodes = new List<NodeData>();
        // find which nodes are available for purchase
        foreach (KeyValuePair<string, UpgradeTreeData.NodeData> pair in _nodes)
        {
            NodeData node = pair.Value;
            // Only nodes that are open to buy are considered: not yet completed and touching at
            // least one completed neighbour (see IsLocked).
            if(node.IsCompleted(itemId) || node.IsLocked(itemId))
                continue;

            // The soft price is taken from the first price slot whose currency is "soft", then the
            // second; a node with no soft price gets 0 and is skipped by the next test.
            int softPrice = node.currency1 == "soft" ? node.price1 : (node.currency2 == "soft" ? node.price2 : 0);
            // The price must also be strictly below the player's soft balance. For example, with
            // 500 soft and open nodes priced 100, 300, 300 and 600, the 600 node is skipped, 100
            // is kept until a 300 node arrives and clears the list, and both 300 nodes remain.
            if(softPrice > 0 && softPrice >= currentSoftPrice
                             && softPrice < Singleton.playerInfo.stats.softCurrency)
            {
                // A higher affordable price discards the cheaper candidates collected so far,
                // while an equal price adds another candidate next to them.
                if (softPrice > currentSoftPrice)
                    availableNodes.Clear();
                currentSoftPrice = softPrice;
                availableNodes.Add(node);
            }
        }

        // return random node
        if(availableNodes.Count > 0)
            return Util.RandomFrom(availableNodes);

        // Reached when no open node has an affordable soft price above zero.
        return null;
    }

    /// <summary>
    /// Determines if a weapon can have anything unlocked and what.
    /// This method is used for random upgrade purchases in "Shadowfield Academy".
    /// </summary>
    public bool HasUnlockedNode(string itemId)
    {
        // Returns true at the first node that is neither completed nor locked, so the result does
        // not depend on prices or on upgrades in progress.
        foreach (KeyValuePair<string, UpgradeTreeData.NodeData> pair in _nodes)
        {
            NodeData node = pair.Value;
            if(node.IsCompleted(itemId) || node.IsLocked(itemId))
                continue;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Sums up the maximum of data from all nodes
    /// eg. max damage from all the nodes.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public T GetMaxUpgrade<T>() where T : NodeData, new() 
    {
        // A fresh T whose fields start at their defaults and accumulate every counted node. T must
        // be the subclass used by this tree, because each Sum override casts its argument to its
        // own type.
        T result = new T();
        foreach (KeyValuePair<string, UpgradeTreeData.NodeData> pair in _nodes)
        {
            NodeData node = pair.Value;
            // Breakthrough nodes add nothing to the totals and are not counted.
            if (node.GetUpgradeType() == UpgradeType.BreakThrough)
                continue;

            // Counts the nodes that belong to the maximum, skipping nodes whose
            // ShouldCountThisNode is false, such as costume WeaponIcon nodes and suit nodes above
            // level 1.
            if (node.ShouldCountThisNode())
                result.summedNodesMax++;
            
            // Sum also increments summedNodes using the same ShouldCountThisNode test, so on the
            // returned object summedNodes equals summedNodesMax.
            result.Sum(node);
        }

        return result;
    }
    
    /// <summary>
    /// Builds the tree, a call this must be called before tree is used
    /// finds out the root node, the relation of nodes on both directions
    /// </summary>
    public void Build()
    {
        // Cleared so that the assert below only fires when this pass itself finds a second root.
        rootNode = null;
        // setup the parent child relations
        foreach (KeyValuePair<string, UpgradeTreeData.NodeData> pair in _nodes)
        {
            NodeData node = pair.Value;
            // Every parent id links in both directions. AddChild skips duplicates, so repeating an
            // id across the three parent slots, or calling Build twice, adds no second link.
            ConnectNode(node.parentNode1, node);
            ConnectNode(node.parentNode2, node);
            ConnectNode(node.parentNode3, node);

            // This check comes after the node's own parent links were made just above, so IsRoot
            // is already correct for it no matter where its parents sit in the iteration order.
            if(node.IsRoot())
            {
                AssertLogger.Assert(rootNode == null, "There is more than one root node in this tree!");
                rootNode = node;
            }
        }

        // Column layout starts at the root only after all links exist, because CalcPos walks the
        // childs lists built by the loop.
        rootNode.CalcPos();
    }

    /// <summary>
    /// Interconnects all nodes parent and child nodes.
    /// </summary>
    /// <param name="parentId"></param>
    /// <param name="node"></param>
    private void ConnectNode(string parentId, NodeData node)
    {
        // Null or empty parent slots are skipped; any other id must be in this tree or the indexer
        // throws KeyNotFoundException.
        if (!string.IsNullOrEmpty(parentId))
        {
            NodeData parentNode = _nodes[parentId];
            parentNode.AddChild(node);
        }
    }

    /// <summary>
    /// The data for a player stats upgrade node
    /// </summary>
    public class StatNodeData : UpgradeTreeData.NodeData
    {
        public float pointShootingCooldown;
        public float pointShootingDamageModifier;
        public int pointShootingTaps;
        public float pointShootingDuration;
        public float scanAccuracyModifier;
        public float scanTimeSpeed;
        public float scanCooldown;
        public float scanDamageModifier;
        public float scanWeakSpotDamageModifier;
        public float scanDuration;
        public float scanModifierDuration;

        public float playerHealth;
        /// <summary>
        /// Suit level: 1 marks the first suit node, which counts as always completed, and higher
        /// values are suit nodes left out of the node count.
        /// </summary>
        public int suitUnlock;

        /// <summary>
        /// Adds every stat field of the given node to this one. The argument must be a StatNodeData
        /// because the cast result is used without a check.
        /// </summary>
        public override void Sum(UpgradeTreeData.NodeData node_)
        {
            UpgradeTreeData.StatNodeData node = node_ as UpgradeTreeData.StatNodeData;
            this.pointShootingCooldown += node.pointShootingCooldown;
            this.pointShootingDamageModifier += node.pointShootingDamageModifier;
            this.pointShootingTaps += node.pointShootingTaps;
            this.pointShootingDuration += node.pointShootingDuration;
            this.scanAccuracyModifier += node.scanAccuracyModifier;
            this.scanTimeSpeed += node.scanTimeSpeed;
            this.scanCooldown += node.scanCooldown;
            this.scanDamageModifier += node.scanDamageModifier;
            this.scanWeakSpotDamageModifier += node.scanWeakSpotDamageModifier;
            this.scanDuration += node.scanDuration;
            this.scanModifierDuration += node.scanModifierDuration;
            this.playerHealth += node.playerHealth;
            // The suit level keeps the largest value seen rather than a sum, so the total reports
            // the highest suit reachable.
            this.suitUnlock = Mathf.Max(node.suitUnlock, this.suitUnlock);
            base.Sum(node_);
        }

        public override bool ShouldCountThisNode()
        {
            // Only suit nodes above level 1 are left out, so the always-completed level 1 node
            // still counts.
            bool isSuitNode = GetUpgradeType() == UpgradeType.StatsSuit && suitUnlock > 1;
            return isSuitNode == false && base.ShouldCountThisNode();
        }

		/// <summary>
		/// Fields are checked in a fixed order and the first non-zero group wins: health, then
		/// focus-mode (point shooting), then scan, then suit. A node with none of them falls back
		/// to BreakThrough from NodeData.
		/// </summary>
		public override UpgradeType GetUpgradeType()
        {
            // Only a positive health value is treated as a health node, while the other groups
            // test the absolute value, so negative modifiers are also recognised.
            if (playerHealth > 0)
                return UpgradeType.StatsHealth;
            if (Mathf.Abs(pointShootingCooldown) > 0 || Mathf.Abs(pointShootingDamageModifier) > 0
                || Mathf.Abs(pointShootingTaps) > 0 || Mathf.Abs(pointShootingDuration) > 0)
                return UpgradeType.StatsTapToFire;
            if (Mathf.Abs(scanAccuracyModifier) > 0 || Mathf.Abs(scanTimeSpeed) > 0 || Mathf.Abs(scanCooldown) > 0 
                || Mathf.Abs(scanDamageModifier) > 0 || Mathf.Abs(scanWeakSpotDamageModifier) > 0
                || Mathf.Abs(scanDuration) > 0 || Mathf.Abs(scanModifierDuration) > 0)
                return UpgradeType.StatsScan;
            if(suitUnlock > 0)
                return UpgradeType.StatsSuit;
            return base.GetUpgradeType();
        }

        /// <summary>
        /// Because that first node is always defined with unlock 'suitUnlock',
        /// the first tree node should be always unlocked. 
        /// </summary>
        /// <param name="entityId"></param>
        /// <returns></returns>
        public override bool IsCompleted(string entityId)
        {
            // The first suit node reports as completed for every entity without consulting the
            // saved upgrades.
            if(GetUpgradeType() == UpgradeType.StatsSuit && suitUnlock == 1)
                return true; 

            return base.IsCompleted(entityId);
        }
    }

    /// <summary>
    /// The data for a weapon upgrade node
    /// </summary>
    public class WeaponNodeData : UpgradeTreeData.NodeData
    {
        /// <summary>
        /// Holds the name of a WeaponData.AmmoType member, matched ignoring case in GetAmmoType;
        /// empty means the node changes no ammunition.
        /// </summary>
        public string ammunitionModifier;
        public float reloadingTimeAdd;
        public float criticalMultiplierAdd;
        public float accuracyAdd;
        public int numPelletsAdd;
        public float muzzleVelocityAdd;
        public float damageToHumansAdd;
        public float damageToCoversAdd;
        public float damageToRobotsAdd;
        public float shockChanceAdd;
        public float shockDPSAdd;
        public float shockDurationAdd;
        public float rateOfFireAdd;
        public int burstNumShotsAdd;
        public float burstRateOfFireAdd;
        public int maxAmmoAdd;
        public int ammoClipAdd;
        public float heatReduceSpeedAdd;
        public float heatPerShotAdd;
        public int powerAdd;
        public float stunChance;
        public float stunTime;
        public float painChance;

        private string _cachedAmmutinionModifier;
        private WeaponData.AmmoType? _cachedAmmo;

        /// <summary>
        /// Adds every numeric weapon field of the given node to this one; the argument must be a
        /// WeaponNodeData because the cast result is used without a check.
        /// </summary>
        public override void Sum(UpgradeTreeData.NodeData node_)
        {
            UpgradeTreeData.WeaponNodeData node = node_ as UpgradeTreeData.WeaponNodeData;
            // The ammunition name is overwritten rather than combined, so the total ends up with
            // the value of whichever node is summed last, including an empty one.
            this.ammunitionModifier = node.ammunitionModifier;
            this.reloadingTimeAdd += node.reloadingTimeAdd;
            this.criticalMultiplierAdd += node.criticalMultiplierAdd;
            this.accuracyAdd += node.accuracyAdd;
            this.numPelletsAdd += node.numPelletsAdd;
            this.muzzleVelocityAdd += node.muzzleVelocityAdd;
            this.damageToHumansAdd += node.damageToHumansAdd;
            this.damageToCoversAdd += node.damageToCoversAdd;
            this.damageToRobotsAdd += node.damageToRobotsAdd;
            this.shockChanceAdd += node.shockChanceAdd;
            this.shockDPSAdd += node.shockDPSAdd;
            this.shockDurationAdd += node.shockDurationAdd;
            this.rateOfFireAdd += node.rateOfFireAdd;
            this.burstNumShotsAdd += node.burstNumShotsAdd;
            this.burstRateOfFireAdd += node.burstRateOfFireAdd;
            this.maxAmmoAdd += node.maxAmmoAdd;
            this.ammoClipAdd += node.ammoClipAdd;
            this.heatReduceSpeedAdd += node.heatReduceSpeedAdd;
            this.heatPerShotAdd += node.heatPerShotAdd;
            this.powerAdd += node.powerAdd;
            this.stunChance += node.stunChance;
            this.stunTime += node.stunTime;
            this.painChance += node.painChance;

            base.Sum(node_);
        }

        /// <summary>
        /// Returns null when the node has no ammunition name; otherwise returns the parsed enum
        /// value, kept in the two cache fields above between calls.
        /// </summary>
        public WeaponData.AmmoType? GetAmmoType()
        {
            if(string.IsNullOrEmpty(ammunitionModifier))
                return null;

            // speedup: cache ammutinion type for weapon node, saves parsing upon every use
            if(_cachedAmmo != null && !string.IsNullOrEmpty(_cachedAmmutinionModifier)
               && ammunitionModifier.Length == _cachedAmmutinionModifier.Length
               && ammunitionModifier[0] == _cachedAmmutinionModifier[0])
            {
                // cached ammutinion type can be used
            } else {
                // Enum.Parse ignores case and throws ArgumentException when the name matches no
                // AmmoType member.
                _cachedAmmo = (WeaponData.AmmoType)Enum.Parse(typeof(WeaponData.AmmoType), ammunitionModifier, ignoreCase: true);
                _cachedAmmutinionModifier = ammunitionModifier;
            }
            return _cachedAmmo;
        }

        /// <summary>
        /// The first matching rule wins: accuracy, rate of fire, overheat cooldown, heat per shot,
        /// ammunition, damage, damage against covers, then breakthrough. A node matching none of
        /// them is a WeaponIcon node.
        /// </summary>
        public override UpgradeType GetUpgradeType()
        {
            if (Mathf.Abs(accuracyAdd) > 0)
                return UpgradeType.WeaponAccuracy;
            if (Mathf.Abs(rateOfFireAdd) > 0)
                return UpgradeType.WeaponRateOfFire;
            if (Mathf.Abs(heatReduceSpeedAdd) > 0)
                return UpgradeType.WeaponOverheatCooldown;
            if (Mathf.Abs(heatPerShotAdd) > 0)
                return UpgradeType.WeaponOverheatReduce;
            // An ammunition name whose AmmoType is not one of the four listed cases falls through
            // to WeaponAmmoIncendiary.
            if (!string.IsNullOrEmpty(ammunitionModifier))
            {
                WeaponData.AmmoType? ammoType = GetAmmoType();
                if (ammoType != null)
                    switch (ammoType.Value)
                    {
                        case WeaponData.AmmoType.ArmorPiercing:
                            return UpgradeType.WeaponAmmoAP;
                        case WeaponData.AmmoType.Cryo:
                            return UpgradeType.WeaponAmmoCryo;
                        case WeaponData.AmmoType.Electric:
                            return UpgradeType.WeaponAmmoElectro;
                        case WeaponData.AmmoType.Explosive:
                            return UpgradeType.WeaponAmmoExplosive;
                        default:
                            break;
                    }
                return UpgradeType.WeaponAmmoIncendiary;
            }
            // Damage tests require a positive value, unlike the absolute-value tests above.
            if (damageToHumansAdd > 0 || damageToRobotsAdd > 0)
                return UpgradeType.WeaponDamage;
            if (damageToCoversAdd > 0)
                return UpgradeType.WeaponDamageVsCovers;
            // A success chance below the default 100 marks a breakthrough node, but only after
            // every stat field has been found to be zero.
            if (successChanceMin < 100)
                return UpgradeType.BreakThrough;
            // Nodes that change nothing and always succeed; IsCompleted treats them as done from
            // the start.
            return UpgradeType.WeaponIcon;
        }

        public override bool IsCompleted(string entityId)
        {
            if (GetUpgradeType() == UpgradeType.WeaponIcon)
                return true;
            return base.IsCompleted(entityId);
        }
    }

    public class CostumeNodeData : UpgradeTreeData.NodeData
    {
        public int param1;
        public int autoscan;
        public int autoscanWeakPoints;
        public int autoscanSurrenderPoints;
        public int autoscanDestructPoints;
        public int hostileResponse;
        public float hostileResponseDuration;
        public float hostileResponseCooldown; // in seconds
        public float hostileResponseDamageVsEnemies;
        public float hostileResponseDamageVsCovers;
        public int defenseField;
        public float defenseFieldDuration;
        public float defenseFieldHP;
        public float defenseFieldCooldown; // in seconds
        public int defenseFieldCapacity;
        public int chargeShot;
        public int chargeShotChainDamage;
        public float chargeShotProbability; // in percents
        public float chargeShotDamage;
        public float chargeShotRadius; // in meters

        /// <summary>
        /// Adds every costume field of the given node to this one; the argument must be a
        /// CostumeNodeData because the cast result is used without a check.
        /// </summary>
        public override void Sum(UpgradeTreeData.NodeData node_)
        {
            UpgradeTreeData.CostumeNodeData node = node_ as UpgradeTreeData.CostumeNodeData;
            this.param1 += node.param1;
            this.autoscan += node.autoscan;
            this.autoscanWeakPoints += node.autoscanWeakPoints;
            this.autoscanSurrenderPoints += node.autoscanSurrenderPoints;
            this.autoscanDestructPoints += node.autoscanDestructPoints;
            this.hostileResponse += node.hostileResponse;
            this.hostileResponseDuration += node.hostileResponseDuration;
            this.hostileResponseCooldown += node.hostileResponseCooldown;
            this.hostileResponseDamageVsEnemies += node.hostileResponseDamageVsEnemies;
            this.hostileResponseDamageVsCovers += node.hostileResponseDamageVsCovers;
            this.defenseField += node.defenseField;
            this.defenseFieldDuration += node.defenseFieldDuration;
            this.defenseFieldHP += node.defenseFieldHP;
            this.defenseFieldCooldown += node.defenseFieldCooldown;
            this.defenseFieldCapacity += node.defenseFieldCapacity;
            this.chargeShot += node.chargeShot;
            this.chargeShotChainDamage += node.chargeShotChainDamage;
            this.chargeShotProbability += node.chargeShotProbability;
            this.chargeShotDamage += node.chargeShotDamage;
            this.chargeShotRadius += node.chargeShotRadius;
            base.Sum(node_);
        }

        /// <summary>
        /// Costume WeaponIcon nodes are left out of the node counts, unlike weapon WeaponIcon
        /// nodes, which are counted.
        /// </summary>
        public override bool ShouldCountThisNode()
        {
            return GetUpgradeType() != UpgradeType.WeaponIcon && base.ShouldCountThisNode();
        }

        public override bool IsCompleted(string entityId)
        {
            if (GetUpgradeType() == UpgradeType.WeaponIcon)
                return true;
            return base.IsCompleted(entityId);
        }

        /// <summary>
        /// The first non-zero field wins, in this order: autoscan, defense field, hostile response,
        /// charge shot, then breakthrough, then WeaponIcon. param1 plays no part in the type.
        /// </summary>
        public override UpgradeType GetUpgradeType()
        {
            if (autoscan != 0)
                return UpgradeType.CostumeAutoscan;
            if (autoscanWeakPoints != 0)
                return UpgradeType.CostumeAutoscanWeakPoints;
            if (autoscanSurrenderPoints != 0)
                return UpgradeType.CostumeAutoscanSurrenderPoints;
            if (autoscanDestructPoints != 0)
                return UpgradeType.CostumeAutoscanDestructPoints;
            if (defenseField != 0)
                return UpgradeType.CostumeDefenseFieldUnlock;
            if (defenseFieldDuration != 0)
                return UpgradeType.CostumeDefenseFieldDuration;
            if (defenseFieldHP != 0)
                return UpgradeType.CostumeDefenseFieldHP;
            if (defenseFieldCooldown != 0)
                return UpgradeType.CostumeDefenseFieldCooldown;
            if (defenseFieldCapacity != 0)
                return UpgradeType.CostumeDefenseFieldCapacity;
            if (hostileResponse != 0)
                return UpgradeType.CostumeHostileResponseUnlock;
            if (hostileResponseDuration != 0)
                return UpgradeType.CostumeHostileResponseDuration;
            if (hostileResponseCooldown != 0)
                return UpgradeType.CostumeHostileResponseCooldown;
            if (hostileResponseDamageVsEnemies != 0)
                return UpgradeType.CostumeHostileResponseDamage;
            // Damage against enemies and against covers share one type, so both produce the same
            // description text.
            if (hostileResponseDamageVsCovers != 0)
                return UpgradeType.CostumeHostileResponseDamage;
            if (chargeShot != 0)
                return UpgradeType.CostumeChargeShot;
            if (chargeShotChainDamage != 0)
                return UpgradeType.CostumeChargeShotChainDamage;
            if (chargeShotProbability != 0)
                return UpgradeType.CostumeChargeShotProbability;
            if (chargeShotDamage != 0)
                return UpgradeType.CostumeChargeShotDamage;
            if (chargeShotRadius != 0)
                return UpgradeType.CostumeChargeShotRadius;
            // As with weapons, a success chance below 100 marks a breakthrough only after all
            // costume fields have been found to be zero.
            if (successChanceMin < 100)
                return UpgradeType.BreakThrough;
            return UpgradeType.WeaponIcon;
        }
    }

    /// <summary>
    /// Represents data for one node
    /// </summary>
    public abstract class NodeData : BaseData
    {
        /// <summary>
        /// The two counters start at zero, so a new instance made by GetMaxUpgrade starts with
        /// empty totals.
        /// </summary>
        public NodeData()
        {
            this.summedNodes = 0;
            this.summedNodesMax = 0;
        }
        public string nodeId;
        public string treeId;
        public string name;
        public string label;
        /// <summary>
        /// Parent ids are resolved against the owning tree in Build; an empty or null slot means no
        /// parent in that slot.
        /// </summary>
        public string parentNode1;
        public string parentNode2;
        public string parentNode3;
        /// <summary>
        /// A negative value means no column has been assigned yet; CalcPos only fills columns that
        /// are still negative.
        /// </summary>
        public int posCol = -1;
        public int posRow;
        public int price1;
        public string currency1;
        public int price2;
        public string currency2;
        public int upgradeTime;
        public int instantHC = 1;
        /// <summary>
        /// Values below 100 make weapon and costume nodes report BreakThrough when no other field
        /// is set.
        /// </summary>
        public int successChanceMin = 100;
        public int successChanceMax = 100;
        public int optionalPrice = 50;
        public bool visited; // used internal while recursivelly walking the tree

        /// <summary>
        /// Both lists are filled only by Build through AddChild, so they stay empty until the tree
        /// is built.
        /// </summary>
        public List<NodeData> parents { get { return _parents; } }

        public List<NodeData> childs { get { return _childs; } }

        // the list of parent nodes
        private List<NodeData> _parents = new List<NodeData>(4);
        // the list of child nodes
        private List<NodeData> _childs = new List<NodeData>(4);


        /// <summary>
        /// Only valid after Build, since the parents list is empty before links are made.
        /// </summary>
        public bool IsRoot()
        {
            return _parents.Count == 0;
        }

        /// <summary>
        /// Default category for subclasses whose own rules match nothing, and for node types that
        /// do not override this.
        /// </summary>
        public virtual UpgradeType GetUpgradeType()
        {
            return UpgradeType.BreakThrough;
        }

        /// <summary>
        /// Set by GetMaxUpgrade to the number of nodes it counted; it stays zero on nodes read from
        /// data.
        /// </summary>
        public int summedNodesMax { get; set; }

        /// <summary>
        /// Changed only by Sum, which adds one for each counted node summed into this instance.
        /// </summary>
        public int summedNodes { get; private set; }

        /// <summary>
        /// Subclass overrides add their fields first and then call this, so every summed node is
        /// counted once by this method.
        /// </summary>
        public virtual void Sum(UpgradeTreeData.NodeData node)
        {
            if(node.ShouldCountThisNode())
                this.summedNodes += 1;
        }

        public virtual bool ShouldCountThisNode()
        {
            return true;
        }

        /// <summary>
        /// Used to create parent-child relations between the nodes.
        /// </summary>
        /// <param name="node"></param>
        public void AddChild(NodeData node)
        {
            // The child list rejects duplicates, which keeps repeated Build calls or repeated
            // parent ids from adding a second link.
            if (!_childs.Contains(node))
                _childs.Add(node);

            // The back link is always made, so parent and child lists stay in step whichever side
            // adds the link.
            node.AddParent(this);
        }

        /// <summary>
        /// Used to create parent-child relations between the nodes.
        /// </summary>
        /// <param name="node"></param>
        private void AddParent(NodeData node)
        {
            if (!_parents.Contains(node))
                _parents.Add(node);
        }

        /// <summary>
        /// Recursively walks the nodes and distributes the visual position.
        /// </summary>
        public void CalcPos()
        {
            // Starts from depth 0. The node this is called on keeps its own column (Build calls it
            // on the root, whose default column is -1), and each child column is derived from it.
            CalcPos(0);
        }

        /// <summary>
        /// Internal recursion method for 'CalPos'.
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        private bool CalcPos(int d)
        {
            // determine all childs' row and col
            foreach (NodeData child in _childs)
            {
                // only set the column if not done yet
                if (child.posCol < 0)
                    child.posCol = this.posCol + (this.posRow == child.posRow ? 2 : 1);
                // Recursion has no visited check, so a node with several parents is walked again
                // from each of them, but its column is set only by the first visit.
                child.CalcPos(d + 1);
            }
            return true;
        }

        /// <summary>
        /// Tests if the upgrade is already completed.
        /// </summary>
        /// <param name="entityId"></param>
        /// <returns></returns>
        public virtual bool IsCompleted(string entityId)
        {
            // Completion is looked up in the player's saved upgrades for the given entity id; no
            // state is kept on the node.
            return Singleton.playerInfo.upgrades.IsUpgraded(entityId, this);
        }

        /// <summary>
        /// A node is open when any parent or any child is completed for the given entity. A node
        /// with no parents (the root) is never locked, and any other node is locked until a
        /// neighbour is completed.
        /// </summary>
        public bool IsLocked(string weapon)
        {
            foreach(NodeData node in parents)
                if(node.IsCompleted(weapon))
                    return false;

            // Children count too, so a completed node further down opens its parents as well.
            foreach(NodeData node in childs)
                if(node.IsCompleted(weapon))
                    return false;

            return parents.Count > 0;
        }

		/// <summary>
		/// Starts upgrade for this node.
		/// </summary>
        /// <returns></returns>
		public UpgradesSave.Upgrade RunUpgrade(string weapon)
		{
			// Hands the start of the upgrade to playerInfo.upgrades and returns the record it
			// creates for this entity and node.
			return Singleton.playerInfo.upgrades.RunUpgrade(weapon, this);
		}

		/// <summary>
		/// Completes the upgrade for this node.
        /// If the Upgrade was not started yet, then it's started first.
		/// </summary>
        public void CompleteUpgrade(string weapon, bool forHC)
		{
			// Reuses an upgrade record already started for this entity and node; only when there
			// is none is a new one started.
			UpgradesSave.Upgrade upgrade = Singleton.playerInfo.upgrades.GetUpgrade(weapon, this);
            if(upgrade == null)
            {
                upgrade = RunUpgrade(weapon);
            }

            // HP bonus is given only for the first time the BT node is completed.
            if (GetUpgradeType() == UpgradeType.BreakThrough && (upgrade.numAttempts == 1 || forHC))
			{
				Singleton.playerInfo.stats.hpFromBTNodes += BreakThroughHPBonus;
				upgrade.hasAwardedHP = true;
			}

			// The completion state and the bonus flag are set on the same record before the save
			// is updated below.
			upgrade.Complete();

			// Passes true to Update on the player's upgrade save after every completion.
			Singleton.playerInfo.upgrades.Update(true);
		}

        public override string ToString()
        {
            return "NodeData: " + nodeId + " tree: " + treeId;
        }

		public string GetNodeDescription()
		{
			// Commas in label are replaced with the localized number separator, and the result is
			// stored back into the label field.
			label = label.Replace(",", Strings.GetStringFormat("NUMBER_SEPERATION_SYMBOL"));
			switch (GetUpgradeType())
			{
				case UpgradeType.StatsHealth:
					return Zenmetor.Localization.Strings.GetStringFormat("Health Upgrade ({0})", label);
				case UpgradeType.StatsScan:
					return Zenmetor.Localization.Strings.GetStringFormat("Scan Upgrade ({0})", label);
				case UpgradeType.StatsTapToFire:
					// The checks below run in a different order from GetUpgradeType; when all four
					// fields are zero the switch breaks and an empty string is returned.
					StatNodeData n = this as StatNodeData;
					if (n.pointShootingCooldown != 0)
					{
						return Zenmetor.Localization.Strings.GetStringFormat("Focus Mode Cooldown ({0})", label);
					}
					else if (n.pointShootingDamageModifier != 0)
					{
						return Zenmetor.Localization.Strings.GetStringFormat("Focus Mode Damage ({0})", label);
					}
					else if (n.pointShootingDuration != 0)
					{
						return Zenmetor.Localization.Strings.GetStringFormat("Focus Mode Duration ({0})", label);
					}
					else if (n.pointShootingTaps != 0)
					{
						return Zenmetor.Localization.Strings.GetStringFormat("Focus Mode Taps ({0})", label);
					}
					break;
				case UpgradeType.StatsSuit:
					// Suit level 1 shows as the white suit and any other level as the black suit.
					return (this as StatNodeData).suitUnlock == 1 ? Zenmetor.Localization.Strings.GetString("White Suit") : Zenmetor.Localization.Strings.GetString("Black Suit");
				case UpgradeType.WeaponAccuracy:
					return Zenmetor.Localization.Strings.GetStringFormat("Accuracy ({0})", label);
				case UpgradeType.WeaponAmmoAP:
				case UpgradeType.WeaponAmmoCryo:
				case UpgradeType.WeaponAmmoElectro:
				case UpgradeType.WeaponAmmoExplosive:
				case UpgradeType.WeaponAmmoIncendiary:
					WeaponNodeData n2 = this as WeaponNodeData;
					WeaponData.AmmoType? a = n2.GetAmmoType();
					// Ammunition nodes show the localized ammo type name instead of label, or an
					// empty name when the node has no ammunition type.
					return Zenmetor.Localization.Strings.GetStringFormat("Ammuntion ({0})", a != null ? TypeExtension.ToLocalizedName(a.Value) : string.Empty);
				case UpgradeType.WeaponDamage:
					return Zenmetor.Localization.Strings.GetStringFormat("Damage ({0})", label);
				case UpgradeType.WeaponDamageVsCovers:
					return Zenmetor.Localization.Strings.GetStringFormat("Damage Vs Covers ({0})", label);
				case UpgradeType.WeaponOverheatCooldown:
					return Zenmetor.Localization.Strings.GetStringFormat("Overheat Cooldown ({0})", label);
				case UpgradeType.WeaponOverheatReduce:
					return Zenmetor.Localization.Strings.GetStringFormat("Heat Reduction ({0})", label);
				case UpgradeType.WeaponRateOfFire:
					return Zenmetor.Localization.Strings.GetStringFormat("Rate of fire ({0})", label);
				// Breakthrough and unlock nodes show fixed text without the label.
				case UpgradeType.BreakThrough:
					return Zenmetor.Localization.Strings.GetString("Breakthrough Node");
				case UpgradeType.CostumeAutoscan:
					return Zenmetor.Localization.Strings.GetString("Unlock Autoscan");
				case UpgradeType.CostumeAutoscanWeakPoints:
					return Zenmetor.Localization.Strings.GetString("Autoscan Weak Points");
				case UpgradeType.CostumeAutoscanSurrenderPoints:
					return Zenmetor.Localization.Strings.GetString("Autoscan Surrender Points");
				case UpgradeType.CostumeAutoscanDestructPoints:
					return Zenmetor.Localization.Strings.GetString("Autoscan Destruct Points");
				case UpgradeType.CostumeDefenseFieldUnlock:
					return Zenmetor.Localization.Strings.GetString("Unlock Defense Field");
				case UpgradeType.CostumeDefenseFieldDuration:
					return Zenmetor.Localization.Strings.GetStringFormat("Defense Field Duration ({0})", label);
				case UpgradeType.CostumeDefenseFieldHP:
					return Zenmetor.Localization.Strings.GetStringFormat("Defense Field HP ({0})", label);
				case UpgradeType.CostumeDefenseFieldCooldown:
					return Zenmetor.Localization.Strings.GetStringFormat("Defense Field Cooldown ({0})", label);
				case UpgradeType.CostumeDefenseFieldCapacity:
					return Zenmetor.Localization.Strings.GetStringFormat("Defense Field Capacity ({0})", label);
				case UpgradeType.CostumeHostileResponseUnlock:
					return Zenmetor.Localization.Strings.GetString("Unlock Hostile Response");
				case UpgradeType.CostumeHostileResponseDuration:
					return Zenmetor.Localization.Strings.GetStringFormat("Hostile Response Duration ({0})", label);
				case UpgradeType.CostumeHostileResponseCooldown:
					return Zenmetor.Localization.Strings.GetStringFormat("Hostile Response Cooldown ({0})", label);
				case UpgradeType.CostumeHostileResponseDamage:
					return Zenmetor.Localization.Strings.GetStringFormat("Hostile Response Damage ({0})", label);
				case UpgradeType.CostumeChargeShot:
					return Zenmetor.Localization.Strings.GetStringFormat("Unlock Charge Shot");
				case UpgradeType.CostumeChargeShotChainDamage:
					return Zenmetor.Localization.Strings.GetStringFormat("Charge Shot Chain Damage");
				case UpgradeType.CostumeChargeShotProbability:
					return Zenmetor.Localization.Strings.GetStringFormat("Charge Shot Chance ({0})", label);
				case UpgradeType.CostumeChargeShotDamage:
					return Zenmetor.Localization.Strings.GetStringFormat("Charge Shot Damage ({0})", label);
				case UpgradeType.CostumeChargeShotRadius:
					return Zenmetor.Localization.Strings.GetStringFormat("Charge Shot Radius ({0})", label);
			}
            // Reached for WeaponIcon nodes, which have no case, and for focus-mode nodes whose
            // four fields are all zero.
            return string.Empty;
		}
    }

    /// <summary>
    /// The possible types of upgrade the nodes can make
    /// </summary>
    public enum UpgradeType
    {
        WeaponDamage,
        WeaponAccuracy,
        WeaponRateOfFire,
        WeaponOverheatCooldown,
        WeaponDamageVsCovers,
        StatsScan,
        StatsTapToFire,
        StatsHealth,
        BreakThrough,
        StatsSuit,
        WeaponIcon,
        WeaponAmmoAP,
        WeaponAmmoCryo,
        WeaponAmmoElectro,
        WeaponAmmoExplosive,
        WeaponAmmoIncendiary,
        WeaponOverheatReduce,
        CostumeDefenseFieldUnlock,
        CostumeDefenseFieldDuration,
        CostumeDefenseFieldHP,
        CostumeDefenseFieldCooldown,
        CostumeDefenseFieldCapacity,
        CostumeHostileResponseUnlock,
        CostumeHostileResponseDuration,
        CostumeHostileResponseCooldown,
        CostumeHostileResponseDamage,
        CostumeAutoscan,
        CostumeAutoscanWeakPoints,
        CostumeAutoscanSurrenderPoints,
        CostumeAutoscanDestructPoints,
        CostumeChargeShot,
        CostumeChargeShotChainDamage,
        CostumeChargeShotProbability,
        CostumeChargeShotDamage,
        CostumeChargeShotRadius
    }
}
