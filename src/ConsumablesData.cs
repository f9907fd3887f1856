/*
 * XML root whose consumables list Data reads with subclass overrides.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

public class ConsumablesData
{
    [XmlArray("consumables"), XmlArrayItem("ConsumableData")]
    public List<ConsumableData> consumables;
}
