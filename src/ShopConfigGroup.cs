using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

/// <summary>
/// A shop page: an ordered list of references to items by id. The references are bound to the
/// items once the config is complete; an id no item has leaves its reference's item null.
/// </summary>
public class ShopConfigGroup
{
	[XmlAttribute("id")]
	public string id;
	[XmlAttribute("order")]
	public int? _order;
	[XmlAttribute("visible")]
	public bool? visible;

	public List<Reference> rawItemRefs = new List<Reference>();

	// Groups without an order of their own keep their place in the config.
	internal int defaultOrder;

	public int order { get { return _order ?? defaultOrder; } }

	public List<Reference> itemRefs { get { return rawItemRefs.FindAll(r => r.item != null); } }

	// Orders the references by their order; references without one keep their place.
	public void Sort()
	{
		rawItemRefs = rawItemRefs.Select((r, i) => new { r, key = r.order ?? i }).OrderBy(x => x.key).Select(x => x.r).ToList();
	}

	// Adds this group's settings and references to dest: a reference to an item dest already
	// lists changes that reference, any other is added at the end.
	public void Supplement(ShopConfigGroup dest)
	{
		if (_order != null) dest._order = _order;
		if (visible != null) dest.visible = visible;
		foreach (Reference r in rawItemRefs)
		{
			Reference destRef = dest.rawItemRefs.Find(x => x.itemId == r.itemId);
			if (destRef == null)
			{
				dest.rawItemRefs.Add(r.CloneUnbound());
				continue;
			}
			if (r.visible != null) destRef.visible = r.visible;
			if (r.order != null) destRef.order = r.order;
		}
	}

	public ShopConfigGroup CloneUnbound()
	{
		ShopConfigGroup group = new ShopConfigGroup { id = id, _order = _order, visible = visible };
		group.rawItemRefs = rawItemRefs.Select(r => r.CloneUnbound()).ToList();
		return group;
	}

	public class Reference
	{
		[XmlAttribute("id")]
		public string itemId;
		[XmlAttribute("visible")]
		public bool? visible;
		[XmlAttribute("order")]
		public int? order;

		public ShopConfigItem item;
		public ShopConfigGroup group;

		public Reference CloneUnbound()
		{
			return new Reference { itemId = itemId, visible = visible, order = order };
		}
	}
}
