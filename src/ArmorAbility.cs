/*
 * Passive ability that adds a health bonus to its owner: the bonus starts at the data's health,
 * grows with each upgrade, and Init adds it to both total and current health.
 */
using UnityEngine;

public class ArmorAbility : PassiveAbility
{
    ArmorAbilityData    _data;
    float               _health;

    public ArmorAbility(ArmorAbilityData data) : base(data)
    {
        _data = data;
        _health = _data.health;
    }

    public override void ApplyUpgrade(UpgradeTreeData.StatNodeData upgrade)
    {
        _health += upgrade.playerHealth;
    }

    public override void Init(Player player)
    {
        base.Init(player);
        owner.healthTotal += _health;
        owner.health += _health;
    }
}
