/*
 * Loads the shop configuration from Stores.xml, which StoresOverride.xml may override, and offers
 * lookups over its items and groups. After each load it computes each weapon's maximum stats from
 * its upgrade tree and the maxima per weapon type, then refreshes item states. Equipping a weapon
 * or costume refreshes that kind of item. A completed purchase is delivered, finalized, saved and
 * reported to tracking services. Items waiting on DLC downloads are polled in a coroutine until
 * they unlock.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class ShopData : MonoBehaviour
{
	public const float maxWeaponAccuracy = 3.3f;

	public bool reloadRecommended;

	public event System.Action onIAPsValidationUpdated;
	public event System.Action onConfigReload;

	public ShopConfig shopConfig { get; private set; }

	HashSet<CommonShopItem> _itemsWithDLCDownloadInProgress = new HashSet<CommonShopItem>();

	/// <summary>
	/// Reloads only when reloadRecommended is set, then clears it, so repeated calls reload at most
	/// once per request.
	/// </summary>
	public void TryReload()
	{
		if (reloadRecommended)
		{
			ReloadConfig();
			reloadRecommended = false;
		}
	}
	
	private void Awake()
	{
		// Loads first, so shopConfig exists before any equip handler can use it.
		ReloadConfig();

		Singleton.playerInfo.weapons.onWeaponEquipped += OnWeaponEquipped;
		Singleton.playerInfo.costumes.onCostumeEquipped += OnCostumeEquipped;
	}
	
	void Start()
	{
	}
	
	void OnDestroy()
	{
		// Unsubscribes only while Singleton.Exists() reports the singleton is still present.
		if (Singleton.Exists())
		{
			Singleton.playerInfo.weapons.onWeaponEquipped -= OnWeaponEquipped;
			Singleton.playerInfo.costumes.onCostumeEquipped -= OnCostumeEquipped;
		}
	}
	
	#region IAP

	public void ValidateIAPs()
	{
		// Sends the product id of every IAP item in the config for validation.
		Zenmetor.IAP.ValidateProducts(shopConfig.items.OfType<IAPShopItem>().Select(item => item.productId).ToArray());
	}
	
	void OnProductsValidated(bool changed)
	{
		// Refreshes IAP items with the validation result before processing starts and before
		// listeners are told.
		RefreshIAPs();
		Zenmetor.IAP.StartProcessing();
		if (onIAPsValidationUpdated != null) onIAPsValidationUpdated();
	}
	
	void RefreshIAPs()
	{
		foreach (var item in shopConfig.items.OfType<IAPShopItem>())
		{
			item.RefreshState();
		}
	}
	
	void OnTransactionRestored(string productId, string transactionId, string receipt)
	{
	}
	
	void OnTransactionCompleted(string productId, string transactionId, string receipt)
	{
		IAPShopItem item = GetIAPShopItemByProductId(productId);
		// An unknown product id returns here, without delivery or finalization.
		if (item == null) return;
		
		// Delivery, finalization and the player save come before any tracking call. Prices are
		// reported as whole hundredths, so a price of 2.5 is sent as 250.
		item.Deliver();
		Zenmetor.IAP.FinalizeTransaction(productId);
		Singleton.playerInfo.Save();
		
		Zenmetor.MobileAppTracking.MobileAppTracking.TrackSuccessfulPurchase(productId, transactionId, receipt);
		Zenmetor.Nanigans.TrackPurchase(productId, (uint)(item.defaultPrice * 100));
		GameAnalytics.LogIAPPurchaseSucceed(
            productId,
            (int)(item.defaultPrice * 100),
			transactionId,
			productId,
			item.currency);

        Zenmetor.Kontagent.Kontagent.RevenueTracking((int)(item.defaultPrice * 100));

        AStats.Nanigans.TrackRevenue(productId, item.defaultPrice);
	}

	public void RegisterDLCDownloadingStart(CommonShopItem item)
	{
		// Null and already-registered items are ignored, so each item sits in the set at most
		// once.
		if (item == null || _itemsWithDLCDownloadInProgress.Contains(item))
			return;

		_itemsWithDLCDownloadInProgress.Add(item);

		// The polling coroutine starts only when the set goes from empty to one item, so only one
		// runs at a time.
		if (_itemsWithDLCDownloadInProgress.Count == 1)
		{
			StartCoroutine(ItemsDLCDownloadingUpdate());
		}
	}

	System.Collections.IEnumerator ItemsDLCDownloadingUpdate()
	{
		while (_itemsWithDLCDownloadInProgress.Count > 0)
		{
			// Polls every 0.7 seconds. When the set empties the loop ends, and the next
			// registration starts a new coroutine.
			yield return new WaitForSeconds(0.7f);

			// Finished items are collected first and removed in a second pass, because removing
			// from the HashSet during its foreach would throw.
			var completedItems = new List<CommonShopItem>();
			foreach (var item in _itemsWithDLCDownloadInProgress)
			{
				if (item == null || !item.IsLockedByDLC())
					completedItems.Add(item);
			}

			foreach (var item in completedItems)
			{
				if (item != null)
				{
					item.RefreshState();
					_itemsWithDLCDownloadInProgress.Remove(item);
				}
			}
		}
	}

	#endregion

	#region Weapons
	
	public class WeaponShopStats
	{
		public float damage;
		public int accuracy;
		public float rateOfFire;
		public float overheatTime;
		public int power;
	}
	
	/// <summary>
	/// Filled by RecalculateSummaryParameters with the largest value of each stat across weapons of
	/// the same type.
	/// </summary>
	public Dictionary<WeaponData.Type, WeaponShopStats> maxShopWeaponStatsByType = new Dictionary<WeaponData.Type, WeaponShopStats>();
	
	private void OnWeaponEquipped(string weapon)
	{
		RefreshWeapons();
	}
	
	void RefreshWeapons()
	{
		foreach (var item in shopConfig.items.OfType<WeaponShopItem>())
		{
			item.RefreshState();
		}
	}
	
	#endregion

	#region Costumes
	
	private void OnCostumeEquipped(string costume)
	{
		RefreshCostumes();
	}
	
	void RefreshCostumes()
	{
		foreach (var item in shopConfig.items.OfType<CostumeShopItem>())
		{
			item.RefreshState();
		}
	}
	
	void RefreshAll()
	{
		foreach (var item in shopConfig.items)
		{
			if (item is BaseShopItem)
				(item as BaseShopItem).RefreshState();
		}
	}

	void MarkAllItemsObsolete()
	{
		if (shopConfig == null) return;
		foreach (var item in shopConfig.items)
		{
			if (item is BaseShopItem)
				(item as BaseShopItem).MarkObsolete();
		}
	}

	#endregion
	
	public void ReloadConfig()
	{
		// Old items are marked obsolete before shopConfig is replaced.
		MarkAllItemsObsolete();
		byte[] bytes = Util.LoadConfigFile("Stores.xml");
		using (MemoryStream stream = new MemoryStream(bytes))
		{
			shopConfig = ShopConfig.Load(stream);
		}
		byte[] overrideBytes = Util.LoadConfigFile("StoresOverride.xml");
		if (overrideBytes != null)
		{
			using (MemoryStream overrideStream = new MemoryStream(overrideBytes, false))
			{
				ShopOverrideFull overridesFull = ShopOverrideFull.Load(overrideStream);
				// The override is applied only when it has at least one entry; a missing override
				// file leaves the base config as is.
				if (overridesFull.overrides.Count > 0)
					shopConfig = overridesFull.Override(overridesFull, shopConfig);
			}
		}

		CheckData();
		// Maximum stats are computed before RefreshAll, so the new items have them when their
		// state is refreshed.
		RecalculateSummaryParameters();
		RefreshAll();

		if (onConfigReload != null) onConfigReload();
	}

	public bool IsShopGroupEmpty(ShopConfigGroup group)
	{
		// A group with no references, or with none whose item is readyToShow, counts as empty.
		foreach (ShopConfigGroup.Reference it in group.itemRefs)
			if (it.item.readyToShow)
				return false;
		return true;
	}

	public ShopConfigItem GetShopItem(string shopItemId)
	{
		return shopConfig.items.Find(
			(ShopConfigItem shopItem) =>
			{
				if (shopItem.id == shopItemId)
					return true;
				return false;
			});
	}
	
	public string GetShopWeaponWeapon(string id)
	{
		WeaponShopItem shopItem = shopConfig.items.OfType<WeaponShopItem>().FirstOrDefault(i => i.id == id);
		// An unknown id gives an empty string rather than null.
		return shopItem != null ? shopItem.weapon : string.Empty;
	}
	
	public IAPShopItem GetIAPShopItemByProductId(string productId)
	{
		ShopConfigItem foundItem = shopConfig.items.Find(
					(ShopConfigItem shopItem) => 
					{
						return shopItem is IAPShopItem && (shopItem as IAPShopItem).productId == productId;
					});
		return foundItem != null ? (foundItem as IAPShopItem) : null;
	}
	
	public WeaponShopItem GetWeaponShopItemByWeapon(string weapon)
	{
		return shopConfig.items.Find(item => item is WeaponShopItem && (item as WeaponShopItem).weapon == weapon) as WeaponShopItem;
	}
	
	public CostumeShopItem GetCostumeShopItemByCostume(string costume)
	{
		return shopConfig.items.Find(item => item is CostumeShopItem && (item as CostumeShopItem).costume == costume) as CostumeShopItem;
	}
	
	public ConsumableShopItem GetConsumableShopItemByConsumable(string consumable)
	{
		return shopConfig.items.Find(item => item is ConsumableShopItem && (item as ConsumableShopItem).consumable == consumable) as ConsumableShopItem;
	}
	
	public ShopConfigGroup GetShopGroupOfWeaponsWithTheSameType(WeaponData.Type type)
	{
		foreach (var group in shopConfig.groups)
		{
			foreach (ShopConfigGroup.Reference obj in group.itemRefs)
			{
				if (obj.item is WeaponShopItem && (obj.item as WeaponShopItem).GetWeaponData().type == type)
					return group;
			}
		}
		
		return null;
	}
	
	public List<ShopConfigItem> GetItemsUnlockedOnLevel(int level)
	{
		return shopConfig.items.FindAll(
					(ShopConfigItem shopItem) => 
					{
						if (shopItem is CommonShopItem && (shopItem as CommonShopItem).unlockLevel == level)
							return true;
						return false;
					}
				);
	}
	
	public ShopConfigGroup FindGroupWithItem(ShopConfigItem item)
	{
		foreach (ShopConfigGroup group in shopConfig.groups)
			if (group.rawItemRefs.Find(obj => obj.itemId == item.id) != null)
				return group;
		
		return null;
	}
	
	public CostumeShopItem GetCostumeShopItemBySuitUnlockLevel(int level)
	{
		foreach (var item in shopConfig.items)
		{
			if (item is CostumeShopItem)
			{
				CostumeData costumeData = (item as CostumeShopItem).GetCostumeData();
				if (costumeData.IsUnlockedThroughStatsUpgrades() && costumeData.statsSuitLevelToUnlock == level)
					return item as CostumeShopItem;
			}
		}
		
		return null;
	}
	
	public List<CommonShopItem> GetItemsWithSale()
	{
		List<CommonShopItem> items = new List<CommonShopItem>();
		foreach (ShopConfigGroup group in shopConfig.groups)
		{
			foreach (ShopConfigGroup.Reference obj in group.itemRefs)
			{
				CommonShopItem item = obj.item as CommonShopItem;
				// Only items reachable through group references are returned, and only those that
				// are shown, on sale and on a timed sale.
				if (item != null && item.readyToShow && item.IsOnSale() && item.isSaleWithTimer)
				{
					items.Add(item);
				}
			}
		}
		
		return items;
	}
	
	#region Utils
	
	void CheckData()
	{
	}
	
	public WeaponShopItem GetNewAvailableWeaponToNotify()
	{
		int playerStoryTier = Singleton.playerInfo.missions.storyTier;
		int maxPrice = 0;
		List<WeaponShopItem> availableShopItems = new List<WeaponShopItem>();
		
		for (int i = 0; i < shopConfig.groups.Count; ++i)
		{
			// Hidden groups and references are skipped; a missing visibility value counts as
			// visible.
			if (!shopConfig.groups[i].visible.GetValueOrDefault(true))
				continue;
			
			for (int j = 0; j < shopConfig.groups[i].itemRefs.Count; ++j)
			{	
				WeaponShopItem item = shopConfig.groups[i].itemRefs[j].item as WeaponShopItem;
				if (item == null || !shopConfig.groups[i].itemRefs[j].visible.GetValueOrDefault(true) || item.IsBought() || item.tier != playerStoryTier)
					continue;
				
				// The price is taken from whichever of the two currency slots is "soft", checking
				// the first slot first; 0 means no soft price, and such an item is skipped.
				int itemPrice = item.currency == "soft" ? item.price : (item.currency2 == "soft" ? item.price2 : 0);
					
				// Keeps only the most expensive affordable items; the price must be strictly below
				// the player's soft currency. With 500 soft currency and prices 100, 300 and 300,
				// the 100 item is dropped when the first 300 arrives and the two 300 items remain.
				// With exactly 300 currency, only the 100 item qualifies.
				if (itemPrice > 0 && itemPrice >= maxPrice && itemPrice < Singleton.playerInfo.stats.softCurrency)
				{					
					if (itemPrice > maxPrice)
						availableShopItems.Clear();
					
					maxPrice = itemPrice;
					availableShopItems.Add(item);
				}
			}
		}
		
		if (availableShopItems.Count > 0)
			return Util.RandomFrom(availableShopItems);
		
		return null;
	}

	void RecalculateSummaryParameters()
	{
		// Count break-through upgrade nodes and cache weapon maximum stats
		Singleton.data.weaponsBTNodesCount = 0;
		foreach (ShopConfigItem shopItem in shopConfig.items)
		{
			WeaponShopItem weaponItem = shopItem as WeaponShopItem;
			if (weaponItem == null)
				continue;
			
			WeaponData weaponData = weaponItem.GetWeaponData();
			UpgradeTreeData treeData = Singleton.data.upgradeTrees[weaponItem.GetUpgradeTreeId()];
			
			UpgradeTreeData.WeaponNodeData totalUpgradesData = new UpgradeTreeData.WeaponNodeData();
			// Adds every node of the tree into one total, so the maxima assume every upgrade is
			// bought; break-through nodes are counted for every weapon.
			foreach (UpgradeTreeData.NodeData upgrade in treeData.GetAllNodes())
			{
				totalUpgradesData.Sum(upgrade);
				if (upgrade.GetUpgradeType() == UpgradeTreeData.UpgradeType.BreakThrough)
				{
					++Singleton.data.weaponsBTNodesCount;
				}
			}
			
			weaponItem.damageMax = WeaponShopItem.GetDamage(
				weaponData.damageToHumansBase  + totalUpgradesData.damageToHumansAdd,
				weaponData.damageToRobotsBase  + totalUpgradesData.damageToRobotsAdd,
				weaponData.damageToCoversBase  + totalUpgradesData.damageToCoversAdd,
				weaponItem.magicDamageCoeff);
			
			weaponItem.accuracyMax = WeaponShopItem.GetAccuracy(
					weaponData.accuracyBase + totalUpgradesData.accuracyAdd);
			
			weaponItem.rateOfFireMax = WeaponShopItem.GetRateOfFire(
					weaponData.rateOfFireBase + totalUpgradesData.rateOfFireAdd);
			
			weaponItem.overheatTimeMax = WeaponShopItem.GetOverheatTime(
					weaponData.heatPerShotBase + totalUpgradesData.heatPerShotAdd,
					weaponData.rateOfFireBase + totalUpgradesData.rateOfFireAdd,
					weaponData.heatReduceSpeedUsualBase + totalUpgradesData.heatReduceSpeedAdd);
			
			weaponItem.powerMax = weaponData.powerBase + totalUpgradesData.powerAdd;
			
			// Update type max parameters
			WeaponData.Type type = weaponData.type;
			
			WeaponShopStats maxStatsByType;
			// Creates the entry for a type the first time it is seen, then raises each stat to
			// this weapon's value if that is larger.
			if (!maxShopWeaponStatsByType.TryGetValue(type, out maxStatsByType))
			{
				maxStatsByType = new WeaponShopStats();
				maxShopWeaponStatsByType[type] = maxStatsByType;
			}
			
			maxStatsByType.damage = Mathf.Max(maxStatsByType.damage, weaponItem.damageMax);
			maxStatsByType.accuracy = Mathf.Max(maxStatsByType.accuracy, weaponItem.accuracyMax);
			maxStatsByType.rateOfFire = Mathf.Max(maxStatsByType.rateOfFire, weaponItem.rateOfFireMax);
			// Overheat time is fixed at 3.0 instead of being a maximum over weapons.
			maxStatsByType.overheatTime  = 3.0f;
			maxStatsByType.power  = Mathf.Max(maxStatsByType.power, weaponItem.powerMax);
		}
	}
	
	#endregion
}
