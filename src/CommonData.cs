using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Starting values and limits read from XML attributes.
/// </summary>
public class CommonData {
    [XmlAttribute] public float maxEnergy { get; private set; }
    [XmlAttribute] public float energyIncreasePerMin { get; private set; }

    [XmlAttribute] public int startHard { get; private set; }
    [XmlAttribute] public int startSoft { get; private set; }
    [XmlAttribute] public int startRp { get; private set; }
    [XmlAttribute] public string startWeapon { get; private set; }
    [XmlAttribute] public string startCostume { get; private set; }
    [XmlAttribute] public int startMedkits { get; private set; }
    [XmlAttribute] public int startDrones { get; private set; }
    [XmlAttribute] public int starsToBlackSuit { get; private set; }
    [XmlAttribute] public int tutorialSCReward { get; private set; }
    [XmlAttribute] public int energyRefillHard { get; private set; }

    [XmlAttribute] public int countBannerMissions { get; private set; }
    [XmlAttribute] public bool enabledWeaponRotation { get; private set; }
}
