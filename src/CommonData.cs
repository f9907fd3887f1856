/*
 * Global tuning values deserialized from XML attributes: the energy cap and its gain per minute,
 * starting amounts for startHard, startSoft, startRp, medkits and drones, starting weapon and
 * costume ids, and settings for rewards, energy refill, banner missions and weapon rotation.
 */
using System.Xml.Serialization;
using UnityEngine;

public class CommonData {
    [XmlAttribute] public float maxEnergy { get; set; }
    [XmlAttribute] public float energyIncreasePerMin { get; set; }

    [XmlAttribute] public int startHard { get; set; }
    [XmlAttribute] public int startSoft { get; set; }
    [XmlAttribute] public int startRp { get; set; }
    [XmlAttribute] public string startWeapon { get; set; }
    [XmlAttribute] public string startCostume { get; set; }
    [XmlAttribute] public int startMedkits { get; set; }
    [XmlAttribute] public int startDrones { get; set; }
    [XmlAttribute] public int starsToBlackSuit { get; set; }
    [XmlAttribute] public int tutorialSCReward { get; set; }
    [XmlAttribute] public int energyRefillHard { get; set; }

    [XmlAttribute] public int countBannerMissions { get; set; }
    [XmlAttribute] public bool enabledWeaponRotation { get; set; }
}
