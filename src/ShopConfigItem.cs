using System;
using System.Xml.Serialization;

/// <summary>
/// One entry of the shop config, read from the XML element named by its type's XmlType. Fields
/// left out of an override's XML stay null, so Override copies only what the override sets.
/// </summary>
public abstract class ShopConfigItem
{
	[XmlAttribute("id")]
	public string id;
	[XmlAttribute("nameId")]
	public string nameId;

	// The end of the store override that last changed this item; null when none did.
	public DateTime? overrideEnd;

	public TimeSpan overrideTimeLeft
	{
		get
		{
			if (overrideEnd == null) return TimeSpan.Zero;
			TimeSpan left = overrideEnd.Value - DateTime.Now;
			return left > TimeSpan.Zero ? left : TimeSpan.Zero;
		}
	}

	public virtual bool readyToShow { get { return true; } }

	public abstract ShopConfigItem Clone();

	// Writes every value this item sets into other.
	public virtual void Override(ShopConfigItem other)
	{
		OverrideValue(ref other.id, id);
		OverrideValue(ref other.nameId, nameId);
		OverrideValue(ref other.overrideEnd, overrideEnd);
	}

	protected static void OverrideValue(ref string dest, string value)
	{
		if (value != null) dest = value;
	}

	protected static void OverrideValue<T>(ref T? dest, T? value) where T : struct
	{
		if (value != null) dest = value;
	}
}
