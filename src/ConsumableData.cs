/*
 * Abstract XML data for a consumable: id, sound, icon path and a cooldown of one second unless the
 * attribute sets it; Create builds the runtime object and Check validates the icon path.
 */
using System.Xml.Serialization;

public abstract class ConsumableData : BaseData
{
    [XmlAttribute]
    public string id;
    [XmlAttribute]
    public string consumeSound;
    [XmlAttribute]
    public string hudIconTexturePath;
    [XmlAttribute]
    public float cooldown = 1.0f;

    public abstract Consumable Create();

    public virtual bool IsAvailbale()
    {
        return true;
    }

    public override void Check()
    {
        CheckResourcePath(hudIconTexturePath);
    }
}
