/*
 * Defines a shop entry for one weapon, keyed by the weapon string, that reads static stats from
 * Singleton.data.weapons and ownership, equipping and summed upgrades from Singleton.playerInfo.
 * Ownership drives visibility, which buy, equip and upgrade actions are allowed, and how
 * SetupShopPlate fills the status, price and upgrade labels. The second-price purchase in soft
 * currency is refused until the player's story tier reaches the weapon's tier. The remaining
 * members turn WeaponData plus upgrade deltas into display figures (DPS, firepower, damage,
 * accuracy percentage, overheat time, power), with With/Without variants adding or removing one
 * upgrade node's deltas.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using Zenmetor.Localization;

[XmlType("weaponItem")]
public class WeaponShopItem : CommonShopItem
{
	/// <summary>
	/// Key used both for the static weapon table and for the player's weapon inventory; every
	/// WeaponData-based member assumes the key is present in Singleton.data.weapons.
	/// </summary>
	[XmlAttribute("weapon")]
	public string weapon;
	[XmlAttribute("lockedTextId")]
	public string lockedTextId;

	public override string GetShopPrefabPath() { return "WeaponShopItemPlate"; }

	/// <summary>
	/// The argument must be a WeaponShopItem; the two weapon fields are passed to OverrideValue
	/// after the base fields are handled.
	/// </summary>
	public override void Override(ShopConfigItem other)
	{
		base.Override(other);

		WeaponShopItem s = other as WeaponShopItem;
		OverrideValue(ref s.lockedTextId, this.lockedTextId);
		OverrideValue(ref s.weapon, this.weapon);
	}

	/// <summary>
	/// A fresh instance is filled from this one through Override.
	/// </summary>
	public override ShopConfigItem Clone()
	{
		WeaponShopItem newObject = new WeaponShopItem();
		Override(newObject);
		return newObject;
	}

	public int tier { get { return GetWeaponData().tier; } }

	/// <summary>
	/// The equipped weapon ranks 10 and every other weapon ranks 1.
	/// </summary>
	public override int selectionPriority
	{
		get
		{
			return IsEquipped()
				? 10
				: 1;
		}
	}

	/// <summary>
	/// An owned weapon is always shown, whatever the base conditions say.
	/// </summary>
	public override bool readyToShow { get
		{
			if( IsBought() )
				return true;

			return base.readyToShow;
		}
	}

	/// <summary>
	/// The ownership check avoids adding the weapon twice; the weapon is then equipped in either
	/// case, so giving always switches the active weapon.
	/// </summary>
	public override void Give()
	{
		if (!Singleton.playerInfo.weapons.HasWeapon(weapon))
			Singleton.playerInfo.weapons.AddWeapon(weapon);
		Equip ();
	}
	/// <summary>
	/// Accuracy is shown as the raw upgraded value, while DPS and firepower show the base figure
	/// plus the upgrade gain; baseDPS 120 and upgradedDPS 150 give "DPS: 120 (+30)".
	/// </summary>
	public override string GetShopDescription()
	{
		string result = string.Empty;
		result += "\nAccuracy: " + GetUpgradedAttributeValue("accuracy", "accuracyAdd");
		result += "\nDPS: " + baseDPS + " (+" + (upgradedDPS - baseDPS) + ")";
		result += "\nFirepower: " + baseFirepower + " (+" + (upgradedFirepower - baseFirepower) + ")";
		return result;
	}

	public override void Equip()
	{
		Singleton.playerInfo.weapons.EquipWeapon (weapon);
	}

	public override bool IsEquipped()
	{
		return Singleton.playerInfo.weapons.IsEquipped(weapon);
	}

	public override bool IsBought()
	{
		return Singleton.playerInfo.weapons.HasWeapon(weapon);
	}

	/// <summary>
	/// Buying needs the weapon unowned, equipping needs it owned and not yet equipped, and
	/// upgrading only needs it owned.
	/// </summary>
	public override bool CanBeBought() { return !IsBought() && base.CanBeBought(); }

	public override bool CanBeEquipped() { return IsBought() && !IsEquipped(); }

	public override bool CanBeUpgraded() { return IsBought() && true; }

	public override void PurchaseForSecondPrice()
	{
		// Example: a tier 3 weapon with storyTier 2 shows the popup and is not bought; once
		// storyTier reaches 3 the base purchase runs. Non-soft second prices always go to the base
		// purchase.
		if ( currency2 == "soft" && tier > Singleton.playerInfo.missions.storyTier )
		{
			// Each currency symbol is wrapped in its colour tag, followed by a tag that switches
			// back to white for the rest of the text.
			string softStr = UIUtil.ToNGUIString(UIUtil.ScColor) + UIUtil.ScSymbol + UIUtil.ToNGUIString(Color.white);
			string hardStr = UIUtil.ToNGUIString(UIUtil.HcColor) + UIUtil.HcSymbol + UIUtil.ToNGUIString(Color.white);

			Singleton.nui.ShowInfoPopup (Zenmetor.Localization.Strings.GetString ("OOPS!"), Zenmetor.Localization.Strings.GetStringFormat ("You must reach Tier {0} to buy this weapon with {1}. You can buy Tier {0} weapons with {2} at this time.", tier, softStr, hardStr));
		}
		else
		{
			base.PurchaseForSecondPrice();
		}
	}

	// this is a read-only object
	public WeaponData GetWeaponData() { WeaponData data; Singleton.data.weapons.TryGetValue(weapon, out data); return data; }

	/// <summary>
	/// DLC lock, download and state are delegated to the weapon's static data; DownloadDLC also
	/// runs the base download afterwards.
	/// </summary>
	public override bool IsLockedByDLC ()
	{
		return GetWeaponData().IsLockedByDLC();
	}

	public override void DownloadDLC()
	{
		GetWeaponData().DownloadDLC();

		base.DownloadDLC();


	}

	public override DLCHandler.PacksState GetDLCPacksState(out float size, out float loadedSize)
	{
		return GetWeaponData().GetDLCPacksState(out size, out loadedSize);
	}

	/// <summary>
	/// The tree id comes from the weapon data, while the entity passed to the upgrade system is the
	/// weapon key itself.
	/// </summary>
	public override string GetUpgradeTreeId()
	{
		return GetWeaponData().upgradeTreeId;
	}
	
	public override string GetUpgradeTreeEntity()
	{
		return weapon;
	}
	
	public override void Check () {}
	
	public override void SetupShopPlate(BaseShopItemPlate plate_)
	{
		base.SetupShopPlate(plate_);
		
		CommonShopItemPlate plate = plate_ as CommonShopItemPlate;

		bool equipped = IsEquipped();
		bool bought = IsBought();
		
		// Equipped takes precedence over Bought, and only the equipped status uses the blue
		// background.
		if(equipped)
		{
			plate.statusLabel.text = Strings.GetString("Equipped");
			plate.SetStatusBackBlue(true);
		}
		else if(bought)
		{
			plate.statusLabel.text = Strings.GetString("Bought");
			plate.SetStatusBackBlue( false );		
		}
		else 
		{
			plate.statusLabel.text = Strings.GetString("FOR SALE");
			plate.SetStatusBackBlue( false );		
		}
		
		// Owned weapons show upgrade progress such as "3/10" in place of prices; unowned ones show
		// the soft price only when a second price exists and no sale is running.
		if(bought)
		{
			plate.alternativeLabel.text = Strings.GetStringFormat("UPGRADES:\n{0}", formattedUpgrades);
			plate.priceHardLabel.text = string.Empty;
			plate.priceSoftLabel.text = string.Empty;
		}
		else
		{
			plate.priceSoftLabel.text = IsSecondPriceAvailable() && !IsOnSale() ? UIUtil.FormatCurrencyString (this.price2, this.currency2, true) : string.Empty ;
		}


		// The extra block appears for two-handed or "rp"-priced weapons and is hidden during a
		// sale; its label reads EXPERIMENTAL for "rp" and ALL TIERS otherwise.
		bool isTwoHanded = GetWeaponData().operation == WeaponData.OperationType.TwoHanded;
		bool isExperimental = currency == "rp";
		plate.tempBlock.SetActive ((isTwoHanded || isExperimental) && !IsOnSale() );
		
		plate.tempLabel.text = isExperimental
			? Strings.GetString("EXPERIMENTAL")
			: Strings.GetString ("ALL TIERS");

		plate.UpdateColor (isExperimental);

		plate.SetTier (tier);

		// Power is compared with the equipped weapon in this item's shop group, or else with the
		// owned weapon of highest powerBase in the group, or else with itself; the chosen weapon's
		// current power, not its powerBase, is the reference. With no weapons owned it is compared
		// with itself.
		if( Singleton.playerInfo.weapons.EnumerateWeapons().Length > 0 )
		{
			ShopConfigGroup group = GetShopGroup();
			ShopConfigGroup.Reference eqRef = group.rawItemRefs.Find(r => r.item is WeaponShopItem && (r.item as WeaponShopItem).IsEquipped());
			WeaponShopItem eqItem = eqRef == null ? null : eqRef.item as WeaponShopItem;
			var boughtRefs = group.rawItemRefs.Where(r => r.item is WeaponShopItem && (r.item as WeaponShopItem).IsBought());
			var boughtItems = boughtRefs.Select(i => i.item as WeaponShopItem);
			bool isSomeBoughtInCurrentGroup = boughtItems.Count() > 0;
			WeaponShopItem maxPowerItem = null;
			if (isSomeBoughtInCurrentGroup)
			{
				foreach(WeaponShopItem item in boughtItems)
				{
					if (maxPowerItem == null || item.powerBase > maxPowerItem.powerBase)
						maxPowerItem = item;
				}
			}
			int comparePower = eqItem != null 
				? eqItem.power 
					: isSomeBoughtInCurrentGroup 
					? maxPowerItem.power
						: this.power;
			plate.SetPower(true, this.power, comparePower);
		}
		else
		{
			plate.SetPower(true, this.power, this.power);
		}
	}

	// Dirty 
	public float GetBaseAttributeValue(string attributeName) {
		WeaponData data = GetWeaponData();
		// Reads a public field of the given name from WeaponData and converts it through its
		// string form; a missing field yields 0, so a misspelt name fails silently.
		System.Reflection.FieldInfo fi = data.GetType ().GetField (attributeName);
		return ( fi != null ) ? (float) Convert.ToDouble(fi.GetValue (data).ToString()) : 0;
	}

	// Dirty 
	public float GetUpgradedAttributeValue(string attributeName, string attributeUpgradeName) {

		WeaponData data = GetWeaponData();
		UpgradeTreeData.WeaponNodeData upgrade = Singleton.playerInfo.upgrades.GetSummaryWeaponUpgrade (weapon); 						 
		// Adds the same-named field of the summed upgrade, or 0 if absent, so ("accuracy",
		// "accuracyAdd") gives data.accuracy + accuracyAdd.
		System.Reflection.FieldInfo f = upgrade.GetType ().GetField (attributeUpgradeName);
		return GetBaseAttributeValue (attributeName) + ((f != null) ? float.Parse (f.GetValue (upgrade).ToString ()) : 0);
	}


	// dps calculation
	//-------------------------
	public int baseDPS { get {
			
			// Average of the three damage values times shots per second, counting a burst size of
			// 0 or less as one shot, truncated to int: damages 30, 60, 30 average 40, and rate 2
			// with bursts of 3 give 240.
			WeaponData data = GetWeaponData();
			
			float damage = (data.damageToHumans 
			                + data.damageToRobots 
			                + data.damageToCovers) / 3;
			
			float dps = data.rateOfFire * (data.burstNumShots > 0 ? data.burstNumShots : 1);
			
			return (int) (damage * dps);
		} }

	/// <summary>
	/// Same formula as baseDPS using upgraded values; the burst fallback tests the upgraded burst
	/// count.
	/// </summary>
	public int upgradedDPS { get {
			WeaponData data = GetWeaponData();
			UpgradeTreeData.WeaponNodeData upgrade = Singleton.playerInfo.upgrades.GetSummaryWeaponUpgrade(weapon);
			
			float upgradedDamageToHumans = data.damageToHumans + upgrade.damageToHumansAdd;
			float upgradedDamageToRobots = data.damageToRobots + upgrade.damageToRobotsAdd;
			float upgradedDamageToCovers = data.damageToCovers + upgrade.damageToCoversAdd;
			
			float upgradedRateOfFire = data.rateOfFire + upgrade.rateOfFireAdd;
			float upgradedBurstNumShots = data.burstNumShots + upgrade.burstNumShotsAdd;
			
			float damage = (upgradedDamageToHumans 
			                + upgradedDamageToRobots 
			                + upgradedDamageToCovers) / 3;
			
			float dps = upgradedRateOfFire * (upgradedBurstNumShots > 0 ? upgradedBurstNumShots : 1);
			
			return (int) (damage * dps);
		} }


	/// <summary>
	/// Scales DPS by pellet count and by heat recovery per unit of heat per shot, then divides by
	/// accuracy + 1, so a larger accuracy value lowers the result: 40 × 6 × 1 pellet × 0.5 / (1 +
	/// 1) = 60.
	/// </summary>
	public int baseFirepower { get {

			WeaponData data = GetWeaponData();

			float damage = (data.damageToHumans 
			                + data.damageToRobots 
			                + data.damageToCovers) / 3;

			float dps = data.rateOfFire * (data.burstNumShots > 0 ? data.burstNumShots : 1);
			float heatCoef = data.heatReduceSpeedUsual / data.heatPerShot;

			return (int) (damage * dps * data.numPellets * heatCoef / (data.accuracy + 1));
		} }
	
	/// <summary>
	/// Same formula as baseFirepower with every input, including pellets and heat, raised by the
	/// summed upgrade.
	/// </summary>
	public int upgradedFirepower { get {
			WeaponData data = GetWeaponData();
			UpgradeTreeData.WeaponNodeData upgrade = Singleton.playerInfo.upgrades.GetSummaryWeaponUpgrade(weapon);

			float upgradedAccuracy = data.accuracy + upgrade.accuracyAdd;
			float upgradedDamageToHumans = data.damageToHumans + upgrade.damageToHumansAdd;
			float upgradedDamageToRobots = data.damageToRobots + upgrade.damageToRobotsAdd;
			float upgradedDamageToCovers = data.damageToCovers + upgrade.damageToCoversAdd;

			float upgradedRateOfFire = data.rateOfFire + upgrade.rateOfFireAdd;
			float upgradedBurstNumShots = data.burstNumShots + upgrade.burstNumShotsAdd;

			float upgradedHeatReduceSpeed = data.heatReduceSpeedUsual + upgrade.heatReduceSpeedAdd;
			float upgradedHeatPerShot = data.heatPerShot + upgrade.heatPerShotAdd;
			float upgradedNumPellets = data.numPellets + upgrade.numPelletsAdd;

			float damage = (upgradedDamageToHumans 
			                + upgradedDamageToRobots 
			                + upgradedDamageToCovers) / 3;

			float dps = upgradedRateOfFire * (upgradedBurstNumShots > 0 ? upgradedBurstNumShots : 1);
			float heatCoef = upgradedHeatReduceSpeed / upgradedHeatPerShot;

			return (int) (damage * dps * upgradedNumPellets * heatCoef / (upgradedAccuracy + 1));
		} }


	// damage calculation
	//-------------------
	public static float GetDamage(float damageToHumans, float damageToRobots, float damageToCovers, float coeff) { return (damageToHumans 
			+ damageToRobots 
			+ damageToCovers) / coeff; }

	/// <summary>
	/// Divisor for the summed damages: 3.0 when a second price exists, otherwise 2.4 for "hard"
	/// currency and 2.3 for anything else, so a sum of 120 shows 40, 50 or about 52.2.
	/// </summary>
	public float magicDamageCoeff { get { return ( price2 > 0 ) ? 3.0f : currency == "hard" ? 2.4f : 2.3f; }}
	public float damageBase { get { WeaponData data = GetWeaponData();
			return GetDamage ( data.damageToHumansBase
			                  , data.damageToRobotsBase
			                  , data.damageToCoversBase
			                  , magicDamageCoeff); } } 

	public float damage { get { WeaponData data = GetWeaponData();
			return GetDamage ( data.damageToHumans
			                  , data.damageToRobots
			                  , data.damageToCovers
			                  , magicDamageCoeff); } }

	public float damageMax { get; set; }

	/// <summary>
	/// These preview one node's effect by adding or subtracting its deltas from the current stats;
	/// the other With/Without pairs below follow the same pattern.
	/// </summary>
	public float GetDamageWithUpgrade(UpgradeTreeData.WeaponNodeData u) { WeaponData data = GetWeaponData();
		return GetDamage ( data.damageToHumans + u.damageToHumansAdd
		                  , data.damageToRobots + u.damageToRobotsAdd
		                  , data.damageToCovers + u.damageToCoversAdd
		                  , magicDamageCoeff); } 

	public float GetDamageWithoutUpgrade(UpgradeTreeData.WeaponNodeData u) { WeaponData data = GetWeaponData();
		return GetDamage ( data.damageToHumans - u.damageToHumansAdd
		                  , data.damageToRobots - u.damageToRobotsAdd
		                  , data.damageToCovers - u.damageToCoversAdd
		                  , magicDamageCoeff); } 

	// accuracy calculation
	//--------------
	public static int GetAccuracy(float accuracy) {
		// Turns the raw value into a 0–100 score where lower raw values score higher: with
		// maxWeaponAccuracy 2, a raw 0.5 gives (1 − 0.25) × 100 = 75; raw values at or above the
		// maximum give 0.
		return Mathf.RoundToInt((1 - Mathf.Clamp01(accuracy / ShopData.maxWeaponAccuracy)) * 100);}

	public float accuracyBase { get { return GetAccuracy( GetWeaponData().accuracyBase); }}

	public float accuracy { get { return GetAccuracy( GetWeaponData().accuracy); }}

	public int accuracyMax { get; set; }

	public float GetAccuracyWithUpgrade(UpgradeTreeData.WeaponNodeData u) { WeaponData data = GetWeaponData();
		return GetAccuracy( data.accuracy + u.accuracyAdd); } 

	public float GetAccuracyWithoutUpgrade(UpgradeTreeData.WeaponNodeData u) { WeaponData data = GetWeaponData();
		return GetAccuracy( data.accuracy - u.accuracyAdd); }

	// rate of fire calculation
	//-------------------------------
	public static float GetRateOfFire(float rateOfFire) { return rateOfFire;}

	/// <summary>
	/// GetRateOfFire returns its argument unchanged, so these are the raw WeaponData rates.
	/// </summary>
	public float rateOfFireBase { get { return GetRateOfFire ( GetWeaponData().rateOfFireBase); }} 
	
	public float rateOfFire { get { return GetRateOfFire ( GetWeaponData().rateOfFire); }} 

	public float rateOfFireMax { get; set; }

	public float GetRateOfFireWithUpgrade(UpgradeTreeData.WeaponNodeData u) { WeaponData data = GetWeaponData();
		return GetRateOfFire( data.rateOfFire + u.rateOfFireAdd); } 

	public float GetRateOfFireWithoutUpgrade(UpgradeTreeData.WeaponNodeData u) { WeaponData data = GetWeaponData();
		return GetRateOfFire( data.rateOfFire - u.rateOfFireAdd); }


	// overheat time calculation
	//-------------------------------
	public static float GetOverheatTime(float heatPerShot, float rateOfFire, float heatReduceSpeed) { return Mathf.Max(0f, 1f / (heatPerShot * rateOfFire - heatReduceSpeed));}

	/// <summary>
	/// Seconds until overheat is 1 / (heat gained per second − heat shed per second): heatPerShot
	/// 0.2, rate 5 and reduce 0.5 give 1 / 0.5 = 2. Equal rates give positive infinity, and faster
	/// cooling gives a negative value that the Max turns into 0.
	/// </summary>
	public float overheatTimeBase { get { WeaponData data = GetWeaponData();
			return GetOverheatTime ( data.heatPerShotBase
			                        , data.rateOfFireBase
			                        , data.heatReduceSpeedUsualBase); }} 
	
	public float overheatTime { get { WeaponData data = GetWeaponData();
			return GetOverheatTime ( data.heatPerShot
			                        , data.rateOfFire
			                        , data.heatReduceSpeedUsual); }} 
	
	public float overheatTimeMax { get; set; }
	
	public float GetOverheatTimeWithUpgrade(UpgradeTreeData.WeaponNodeData u) { WeaponData data = GetWeaponData();
		return GetOverheatTime ( data.heatPerShot + u.heatPerShotAdd
		                        , data.rateOfFire + u.rateOfFireAdd
		                        , data.heatReduceSpeedUsual + u.heatReduceSpeedAdd); } 
	
	public float GetOverheatTimeWithoutUpgrade(UpgradeTreeData.WeaponNodeData u) { WeaponData data = GetWeaponData();
		return GetOverheatTime ( data.heatPerShot - u.heatPerShotAdd
		                        , data.rateOfFire - u.rateOfFireAdd
		                        , data.heatReduceSpeedUsual - u.heatReduceSpeedAdd); }
	
	
	// power calculation
	//-------------------------------

	public int powerBase { get {WeaponData data = GetWeaponData();
			return data.powerBase;}} 
	
	public int power { get {WeaponData data = GetWeaponData();
			return data.power;}} 
	
	public int powerMax { get;set;}
	
	/// <summary>
	/// Adds or subtracts the node's power delta from current power, returned as float.
	/// </summary>
	public float GetPowerWithUpgrade(UpgradeTreeData.WeaponNodeData u) { return power + u.powerAdd;} 
	public float GetPowerWithoutUpgrade(UpgradeTreeData.WeaponNodeData u) { return power - u.powerAdd;}

	/// <summary>
	/// The empty first argument leaves a leading space before the grouped number, so 12345 formats
	/// as " 12,345" with the current culture's separator.
	/// </summary>
	public string formattedPower { get { return string.Format ("{0} {1:#,###0}", string.Empty, power); } }


	/// <summary>
	/// Shows summed against maximum upgrade nodes, for example "3/10".
	/// </summary>
	public string formattedUpgrades { get { UpgradeTreeData.WeaponNodeData up = Singleton.playerInfo.upgrades.GetSummaryWeaponUpgrade (weapon);
		return string.Format ("{0}/{1}", up.summedNodes, up.summedNodesMax);} }

	/// <summary>
	/// Fraction of upgrade nodes taken, clamped to 0–1: 3 of 10 gives 0.3.
	/// </summary>
	public float upgradeProgress {  get { UpgradeTreeData.WeaponNodeData up = Singleton.playerInfo.upgrades.GetSummaryWeaponUpgrade (weapon);
			return Mathf.Clamp01((float) up.summedNodes / (float) up.summedNodesMax); } }
}
