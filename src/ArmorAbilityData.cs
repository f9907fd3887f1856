/*
 * XML element armor, whose health attribute seeds the ArmorAbility that Create builds.
 */
using System.Xml.Serialization;

[XmlType("armor")]
public class ArmorAbilityData : ConsumableData
{
    [XmlAttribute]
    public float                health;

    public override Consumable Create()
    {
        return new ArmorAbility(this);
    }
}
