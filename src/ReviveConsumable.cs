/*
 * Data read from the XML element "revive" that creates a ReviveConsumable. That class adds no
 * consume behaviour of its own and is kept out of the active-pause display.
 */
using System.Xml.Serialization;
using UnityEngine;

[XmlType("revive")]
public class ReviveConsumableData : ConsumableData
{
	public ReviveConsumableData()
		: base()
	{}
	
	public override Consumable Create()
	{
		return new ReviveConsumable(this);
	}
}

public class ReviveConsumable : Consumable
{
	public ReviveConsumable(ReviveConsumableData data)
		: base(data)
	{
		_data = data;
	}
	
	public override bool IsShownInActivePause()
	{
		return false;
	}
	
	private ReviveConsumableData _data;
}
