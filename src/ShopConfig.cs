using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

/// <summary>
/// The shop's items and groups, read from XML (Stores.xml, or the payload of a store override):
/// &lt;ShopConfig&gt;
///   &lt;items&gt; &lt;weaponItem id=".." nameId=".." image=".." currency="soft" price="1000" weapon=".."/&gt; ... &lt;/items&gt;
///   &lt;groups&gt; &lt;group id="Smg" order="0"&gt; &lt;item id=".."/&gt; ... &lt;/group&gt; ... &lt;/groups&gt;
/// &lt;/ShopConfig&gt;
/// An item's element is its type's XmlType name, its values the attributes its XmlAttribute fields
/// name. The config reads itself, since the serializer cannot read nullable attributes, which
/// leave the values an override does not set apart.
/// </summary>
public class ShopConfig : IXmlSerializable
{
	public static readonly Type[] shopConfigItemTypes =
	{
		typeof(WeaponShopItem), typeof(CostumeShopItem), typeof(ConsumableShopItem),
		typeof(BoxShopItem), typeof(PackShopItem), typeof(IAPShopItem)
	};

	public List<ShopConfigItem> items = new List<ShopConfigItem>();
	public List<ShopConfigGroup> groups = new List<ShopConfigGroup>();

	public static ShopConfig Load(Stream stream)
	{
		ShopConfig config = new ShopConfig();
		using (XmlReader reader = XmlReader.Create(stream))
		{
			reader.MoveToContent();
			config.ReadXml(reader);
		}
		config.Bind();
		return config;
	}

	public ShopConfigItem FindItemById(string id)
	{
		return items.Find(i => i.id == id);
	}

	public ShopConfigGroup FindGroup(string id)
	{
		return groups.Find(g => g.id == id);
	}

	public void SetDefaultGroupOrder()
	{
		for (int i = 0; i < groups.Count; i++)
			groups[i].defaultOrder = i;
	}

	// A deep copy: changing the clone's items or groups leaves this config as it is.
	public ShopConfig Clone()
	{
		ShopConfig config = new ShopConfig();
		config.items = items.Select(i => i.Clone()).ToList();
		config.groups = groups.Select(g => g.CloneUnbound()).ToList();
		config.Bind();
		return config;
	}

	// Groups in order, each group's references in order and pointing at their items.
	void Bind()
	{
		SetDefaultGroupOrder();
		groups = groups.OrderBy(g => g.order).ToList();
		foreach (ShopConfigGroup group in groups)
		{
			group.Sort();
			foreach (ShopConfigGroup.Reference r in group.rawItemRefs)
			{
				r.item = FindItemById(r.itemId);
				r.group = group;
			}
		}
	}

	public XmlSchema GetSchema() { return null; }

	public void ReadXml(XmlReader reader)
	{
		XElement root = (XElement)XNode.ReadFrom(reader);
		XElement itemsElement = root.Element("items");
		if (itemsElement != null)
		{
			foreach (XElement e in itemsElement.Elements())
			{
				Type type = Array.Find(shopConfigItemTypes, t => XmlName(t) == e.Name.LocalName);
				items.Add(ReadAttributes(e, (ShopConfigItem)Activator.CreateInstance(type)));
			}
		}
		XElement groupsElement = root.Element("groups");
		if (groupsElement != null)
		{
			foreach (XElement e in groupsElement.Elements())
			{
				ShopConfigGroup group = ReadAttributes(e, new ShopConfigGroup());
				foreach (XElement r in e.Elements())
					group.rawItemRefs.Add(ReadAttributes(r, new ShopConfigGroup.Reference()));
				groups.Add(group);
			}
		}
	}

	public void WriteXml(XmlWriter writer)
	{
		throw new NotSupportedException();
	}

	static string XmlName(Type type)
	{
		XmlTypeAttribute attribute = type.GetCustomAttribute<XmlTypeAttribute>();
		return attribute != null ? attribute.TypeName : type.Name;
	}

	// Sets each XmlAttribute field that the element has an attribute for.
	static T ReadAttributes<T>(XElement element, T target)
	{
		foreach (FieldInfo field in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			XmlAttributeAttribute attribute = field.GetCustomAttribute<XmlAttributeAttribute>();
			if (attribute == null) continue;
			XAttribute value = element.Attribute(string.IsNullOrEmpty(attribute.AttributeName) ? field.Name : attribute.AttributeName);
			if (value == null) continue;
			Type type = Nullable.GetUnderlyingType(field.FieldType) ?? field.FieldType;
			field.SetValue(target, ParseValue(value.Value, type));
		}
		return target;
	}

	static object ParseValue(string text, Type type)
	{
		if (type == typeof(string)) return text;
		if (type == typeof(bool)) return XmlConvert.ToBoolean(text);
		if (type.IsEnum) return Enum.Parse(type, text);
		return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
	}
}
