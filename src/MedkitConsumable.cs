/*
 * Data read from the XML element "medkit" that holds a heal amount and a duration. Consuming adds
 * a HumanHealer to the player with those values and no effect, then shows the amount on the HUD.
 * The medkit can be used only while the player is below 99% health.
 */
using System.Xml.Serialization;
using Zenmetor.Localization;
using UnityEngine;

[XmlType("medkit")]
public class MedkitConsumableData : ConsumableData
{
	[XmlAttribute]
	public float healthToHeal;
	
	[XmlAttribute]
	public float duration;
	
	public MedkitConsumableData()
		: base()
	{}
	
	public override Consumable Create()
	{
		return new MedkitConsumable(this);
	}
}

/// <summary>
/// Heals the player over time.
/// </summary>
public class MedkitConsumable : Consumable
{
	public MedkitConsumable(MedkitConsumableData data)
		: base(data)
	{
		_data = data;
	}
	
	protected override void OnConsume()
	{
		HumanHealer healer = Scene.Player.gameObject.AddComponent<HumanHealer>();
		healer.HealthToHeal = _data.healthToHeal;
		healer.Duration = _data.duration;
		healer.HealEffect = null;
		Singleton.nui.hud.ShowInfo(string.Format(Strings.GetString("Healing {0} hp"), _data.healthToHeal));
	}
	
	public override bool IsReadyToConsume()
	{
		bool hurt = false;
		// For example, with a healthTotal of 200, the medkit is ready only while health is below
		// 198.
		if (Scene.Player.health < Scene.Player.healthTotal * 0.99f)
			hurt = true;
		return base.IsReadyToConsume() && hurt;
	}
	
	private MedkitConsumableData _data;
}
