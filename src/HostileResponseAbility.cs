/*
 * Data read from the XML element "hostileResponse" that creates a HostileResponseAbility. It is
 * offered only while the equipped costume has hostile response enabled. The ability takes its
 * cooldown and effect values from that costume, not from this data.
 */
using System.Xml.Serialization;
using Zenmetor.Localization;
using UnityEngine;

[XmlType("hostileResponse")]
public class HostileResponseAbilityData : ConsumableData
{
	[XmlAttribute]
	public float duration;
	
	public HostileResponseAbilityData()
		: base()
	{}
	
	public override bool IsAvailbale()
	{
		return Singleton.Exists() && Singleton.playerInfo.costumes.GetEquippedCostumeData().hostileResponse;
	}
	
	public override Consumable Create()
	{
		return new HostileResponseAbility(this);
	}
}

/// <summary>
/// Activates the hostile response of the equipped costume on the player.
/// </summary>
public class HostileResponseAbility : ActiveAbility
{
	public HostileResponseAbility(HostileResponseAbilityData data)
		: base(data)
	{
		_data = data;
		
		CostumeData costumeData = Singleton.playerInfo.costumes.GetEquippedCostumeData();
		if (costumeData.hostileResponse)
		{
			_cooldown = costumeData.hostileResponseCooldown;
			// Places the last use one full cooldown in the past. For example, a cooldown of 30 at
			// time 100 gives 70, so the time since last use already equals the cooldown.
			_lastConsumeTime = Time.time - _cooldown;
		}
		else
		{
			_cooldown = 0;
		}
	}
	
	public override bool IsShownInActivePause()
	{
		return false;
	}
	
	/// <summary>
	/// Upgrades have no effect on this ability.
	/// </summary>
	public override void ApplyUpgrade(UpgradeTreeData.StatNodeData upgrade)
	{}
	
	protected override void OnConsume()
	{
		// The costume is read again at consume time, so the effect values follow the current
		// costume, while the cooldown stays as it was fixed in the constructor.
		CostumeData costumeData = Singleton.playerInfo.costumes.GetEquippedCostumeData();
		Scene.Player.ActivateHostileResponse(costumeData.hostileResponseDuration, costumeData.hostileResponseDamageVsEnemies, costumeData.hostileResponseDamageVsCovers);
		Debug.Log("HostileResponseAbility.OnConsume(" +
			costumeData.hostileResponseDuration + ", " +
			costumeData.hostileResponseDamageVsEnemies + ", " +
			costumeData.hostileResponseDamageVsCovers + ")");
	}
	
	private HostileResponseAbilityData _data;
}
