/*
 * Active ability whose cooldown comes from the equipped costume rather than the data; it can be
 * used only in cover and activates the player's defense field.
 */
using UnityEngine;

public class DefenseFieldAbility : ActiveAbility
{
    DefenseFieldAbilityData _data;

    public DefenseFieldAbility(DefenseFieldAbilityData data) : base(data)
    {
        _data = data;
        CostumeData cd = Singleton.playerInfo.costumes.GetEquippedCostumeData();
        if (cd.defenseField)
        {
            // Backdating restarts it ready; with no defense field the cooldown is zero and the
            // base backdating stays.
            _cooldown = cd.defenseFieldCooldown;
            _lastConsumeTime = Time.time - _cooldown;
        }
        else
        {
            _cooldown = 0.0f;
        }
    }

    public override bool IsShownInActivePause()
    {
        return false;
    }

    public override bool IsReadyToConsume()
    {
        // With no scene the cover test is skipped and only the base checks apply.
        if (Scene.Exists() && !Scene.Player.IsInCoverAny())
        {
            return false;
        }

        return base.IsReadyToConsume();
    }

    public override void ApplyUpgrade(UpgradeTreeData.StatNodeData upgrade)
    {
    }

    protected override void OnConsume()
    {
        CostumeData cd = Singleton.playerInfo.costumes.GetEquippedCostumeData();

        Debug.Log("DefenseFieldAbility.OnConsume(" + cd.defenseFieldDuration + ", " + cd.defenseFieldHP + ")");
        Scene.Player.ActivateDefenseField(cd.defenseFieldDuration, cd.defenseFieldHP);
    }
}
