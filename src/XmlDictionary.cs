/*
 * Lets a Dictionary be written and read by XmlSerializer. Each pair becomes an item element whose
 * key and value are written by static per-type serializers. Reading adds to what the dictionary
 * already holds.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

/// <summary>
/// A Dictionary that XmlSerializer can write and read: &lt;item&gt;&lt;key&gt;..&lt;/key&gt;&lt;value&gt;..&lt;/value&gt;&lt;/item&gt;
/// for each pair, keys and values in their own XML form.
/// </summary>
public class XmlDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
{
	static readonly XmlSerializer _keys = new XmlSerializer(typeof(TKey));
	static readonly XmlSerializer _values = new XmlSerializer(typeof(TValue));

	public XmlSchema GetSchema() { return null; }

	public void ReadXml(XmlReader reader)
	{
		// This must be checked before ReadStartElement, because an empty wrapper has no end tag
		// for the final ReadEndElement to consume.
		bool empty = reader.IsEmptyElement;
		reader.ReadStartElement();
		if (empty) return;
		reader.MoveToContent();
		while (reader.NodeType == XmlNodeType.Element)
		{
			reader.ReadStartElement("item");
			reader.ReadStartElement("key");
			var key = (TKey)_keys.Deserialize(reader);
			reader.ReadEndElement();
			reader.ReadStartElement("value");
			var value = (TValue)_values.Deserialize(reader);
			reader.ReadEndElement();
			reader.ReadEndElement();
			// The indexer lets a repeated key keep its last value where Add would throw.
			this[key] = value;
			reader.MoveToContent();
		}
		reader.ReadEndElement();
	}

	public void WriteXml(XmlWriter writer)
	{
		var noNamespaces = new XmlSerializerNamespaces();
		// Mapping the empty prefix to the empty namespace keeps the xsi and xsd declarations off
		// every key and value.
		noNamespaces.Add("", "");
		foreach (var pair in this)
		{
			writer.WriteStartElement("item");
			writer.WriteStartElement("key");
			_keys.Serialize(writer, pair.Key, noNamespaces);
			writer.WriteEndElement();
			writer.WriteStartElement("value");
			_values.Serialize(writer, pair.Value, noNamespaces);
			writer.WriteEndElement();
			writer.WriteEndElement();
		}
	}
}
