/*
 * Data read from the XML element "scan" that creates a ScanAbility. The ability copies six scan
 * values, lets upgrades add to them, and passes them to the HUD's scan when consumed.
 */
using System.Xml.Serialization;
using UnityEngine;

[XmlType("scan")]
public class ScanAbilityData : ConsumableData
{
	[XmlAttribute]
	public float accuracyModifier;
	
	[XmlAttribute]
	public float timeSpeed;
	
	[XmlAttribute]
	public float damageModifier;
	
	[XmlAttribute]
	public float weakSpotDamageModifier;
	
	[XmlAttribute]
	public float scanDuration;
	
	[XmlAttribute]
	public float modifierDuration;
	
	public ScanAbilityData()
		: base()
	{}
	
	public override bool IsAvailbale()
	{
		if (Singleton.Exists())
		{
			CostumeData costumeData = Singleton.playerInfo.costumes.GetEquippedCostumeData();
			// Available unless the costume already autoscans with both weak points and surrender
			// points. For example, autoscan and weak points on with surrender points off still
			// leaves the ability available.
			return (!costumeData.autoscan || !costumeData.autoscanWeakPoints || !costumeData.autoscanSurrenderPoints);
		}
		else
			return false;
	}
	
	public override Consumable Create()
	{
		return new ScanAbility(this);
	}
}

/// <summary>
/// Activates the scan on the HUD.
/// </summary>
public class ScanAbility : ActiveAbility
{
	public ScanAbility(ScanAbilityData data)
		: base(data)
	{
		_data = data;
		
		_accuracyModifier = _data.accuracyModifier;
		_timeSpeed = _data.timeSpeed;
		_damageModifier = _data.damageModifier;
		_weakSpotDamageModifier = _data.weakSpotDamageModifier;
		_scanDuration = _data.scanDuration;
		_modifierDuration = _data.modifierDuration;
	}
	
	public override bool IsShownInActivePause()
	{
		return false;
	}
	
	public override void ApplyUpgrade(UpgradeTreeData.StatNodeData upgrade)
	{
		// Upgrades add to the values with no clamping, so negative upgrades can take any of these
		// values below zero.
		_cooldown += upgrade.scanCooldown;
		_accuracyModifier += upgrade.scanAccuracyModifier;
		_timeSpeed += upgrade.scanTimeSpeed;
		_damageModifier += upgrade.scanDamageModifier;
		_weakSpotDamageModifier += upgrade.scanWeakSpotDamageModifier;
		_scanDuration += upgrade.scanDuration;
		_modifierDuration += upgrade.scanModifierDuration;
	}
	
	protected override void OnConsume()
	{
		Singleton.nui.hud.ActivateScan(_accuracyModifier, _timeSpeed, _damageModifier, _weakSpotDamageModifier, _scanDuration, _modifierDuration);
	}
	
	private float _accuracyModifier;
	private float _timeSpeed;
	private float _damageModifier;
	private float _weakSpotDamageModifier;
	private float _scanDuration;
	private float _modifierDuration;
	private ScanAbilityData _data;
}
