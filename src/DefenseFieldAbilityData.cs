/*
 * XML element defenseField, available only when the singleton exists and the equipped costume has
 * a defense field without hostile response; Create builds a DefenseFieldAbility.
 */
using UnityEngine;
using System.Xml.Serialization;

[XmlType("defenseField")]
public class DefenseFieldAbilityData : ConsumableData
{
    public override bool IsAvailbale()
    {
        if (Singleton.Exists())
        {
            CostumeData cd = Singleton.playerInfo.costumes.GetEquippedCostumeData();
            return cd.defenseField && !cd.hostileResponse;
        }
        return false;
    }

    public override Consumable Create()
    {
        return new DefenseFieldAbility(this);
    }
}
