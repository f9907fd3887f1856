/*
 * XML element drone, whose Create returns a new DroneConsumable.
 */
using System.Xml.Serialization;

[XmlType("drone")]
public class DroneConsumableData : ConsumableData
{
    public override Consumable Create()
    {
        return new DroneConsumable(this);
    }
}
