/*
 * Builds one look setting for every UpgradeType value when constructed and serves them by type
 * through GetSetting, while the public fields carry the lock and breakthrough colours. A shared
 * static palette feeds both the field defaults and the per-type settings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UpgradeType = UpgradeTreeData.UpgradeType;

/// <summary>
/// How the upgrade trees look, set on the upgrade screen and handed to each node plate: the colour,
/// size and icon of a node by its upgrade type, and the colours of the breakthrough nodes.
/// </summary>
[Serializable]
public class UpgradeNodesSettings
{
    /// <summary>
    /// Starts as a white back with scale and icon scale 1; CreateSetting changes only backColor,
    /// scale and iconName.
    /// </summary>
    [Serializable]
    public class UpgradeTypeSetting
    {
        public Color backColor = Color.white;
        public float scale = 1f;
        // Empty for the nodes that show the item's own picture (weapon icon, suit) or a lock.
        public string iconName;
        public float iconScale = 1f;
    }

    /// <summary>
    /// HealthColor, for one, colours the StatsHealth node back, btFailedColor and iconHealthColor
    /// alike.
    /// </summary>
    static readonly Color WeaponColor = new Color(0.27f, 0.66f, 1f);
    static readonly Color CostumeColor = new Color(0.7f, 0.45f, 1f);
    static readonly Color HealthColor = new Color(0.94f, 0.25f, 0.2f);
    static readonly Color TapToFireColor = new Color(1f, 0.6f, 0.1f);
    static readonly Color ScanColor = new Color(0.35f, 0.85f, 1f);
    static readonly Color GoldColor = new Color(1f, 0.8f, 0.2f);

    public Color upgradeLockedBackColor = new Color(0.3f, 0.3f, 0.3f);
    public Color btLockedColor = new Color(0.25f, 0.25f, 0.25f);
    /// <summary>
    /// Color is a struct, so each field gets its own copy and changing it leaves the palette and
    /// other fields as they are.
    /// </summary>
    public Color btUpgradedColor = GoldColor;
    public Color btFailedColor = HealthColor;
    public Color btAvailableOutlineColor = new Color(0.6f, 0.6f, 0.6f);
    public Color btUpgradedOutlineColor = GoldColor;
    public Color iconHealthColor = HealthColor;
    public Color iconTap2FireColor = TapToFireColor;

    readonly Dictionary<UpgradeType, UpgradeTypeSetting> _settings = new Dictionary<UpgradeType, UpgradeTypeSetting>();

    public UpgradeNodesSettings()
    {
        foreach (UpgradeType type in Enum.GetValues(typeof(UpgradeType))) {
            _settings[type] = CreateSetting(type);
        }
    }

    public UpgradeTypeSetting GetSetting(UpgradeType type)
    {
        // Every defined enum value has an entry, so only an undefined value, such as a cast int,
        // throws KeyNotFoundException.
        return _settings[type];
    }

    static UpgradeTypeSetting CreateSetting(UpgradeType type)
    {
        string name = type.ToString();
        // The icon defaults to "Upgrade" plus the type's name, e.g. StatsHealth gives
        // "UpgradeStatsHealth".
        UpgradeTypeSetting setting = new UpgradeTypeSetting { iconName = "Upgrade" + name };
        switch (type) {
            case UpgradeType.WeaponIcon:
            case UpgradeType.StatsSuit:
                setting.iconName = null;
                setting.scale = 1.3f;
                break;
            case UpgradeType.BreakThrough:
                setting.iconName = null;
                setting.scale = 1.2f;
                setting.backColor = GoldColor;
                break;
            case UpgradeType.StatsHealth:
                setting.backColor = HealthColor;
                break;
            case UpgradeType.StatsTapToFire:
                setting.backColor = TapToFireColor;
                break;
            case UpgradeType.StatsScan:
                setting.backColor = ScanColor;
                break;
            default:
                // Types not listed above keep that icon and scale 1; a name beginning "Costume"
                // picks CostumeColor, any other WeaponColor.
                setting.backColor = name.StartsWith("Costume") ? CostumeColor : WeaponColor;
                break;
        }
        return setting;
    }
}
