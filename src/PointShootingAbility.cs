/*
 * Data read from the XML element "pointShooting" that creates a PointShootingAbility. The ability
 * copies the damage modifier, taps and duration, lets upgrades add to them, and hands them to the
 * HUD when consumed. It can be used only while an enemy is alive.
 */
using System.Xml.Serialization;
using UnityEngine;

[XmlType("pointShooting")]
public class PointShootingAbilityData : ConsumableData
{
	[XmlAttribute]
	public float damageModifier;
	
	[XmlAttribute]
	public float damageModifierBoss;
	
	[XmlAttribute]
	public int taps;
	
	[XmlAttribute]
	public float duration;
	
	public PointShootingAbilityData()
		: base()
	{}
	
	public override Consumable Create()
	{
		return new PointShootingAbility(this);
	}
}

/// <summary>
/// Changes UI and allows to choose any point on screen with hits damage.
/// </summary>
public class PointShootingAbility : ActiveAbility
{
	public PointShootingAbility(PointShootingAbilityData data)
		: base(data)
	{
		_data = data;
		
		_damageModifier = _data.damageModifier;
		_taps = _data.taps;
		_duration = _data.duration;
	}
	
	public override void ApplyUpgrade(UpgradeTreeData.StatNodeData upgrade)
	{
		// Upgrades add to the values copied from the data in the constructor. Only the cooldown
		// and the duration are clamped at zero afterwards, so the damage modifier and the taps can
		// go negative. The boss modifier is always read straight from the data.
		_cooldown += upgrade.pointShootingCooldown;
		_damageModifier += upgrade.pointShootingDamageModifier;
		_taps += upgrade.pointShootingTaps;
		_duration += upgrade.pointShootingDuration;
		
		_cooldown = Mathf.Max(0, _cooldown);
		_duration = Mathf.Max(0, _duration);
	}
	
	protected override void OnConsume()
	{
		Singleton.nui.hud.ActivatePointShooting(_duration, _taps, _damageModifier, _data.damageModifierBoss);
	}
	
	public override bool IsReadyToConsume()
	{
		return base.IsReadyToConsume() && Scene.HasAnyAliveEnemy;
	}
	
	private float _damageModifier;
	private int   _taps;
	private float _duration;
	private PointShootingAbilityData _data;
}
