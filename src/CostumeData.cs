/*
 * Describes a playable costume: model and material asset paths for gameplay and home, localized
 * descriptions, and upgrade-driven abilities. Every ability property reads upgradeSumNode, which
 * is a summed upgrade node that RefreshUpgrades fetches from the player's upgrades for this id.
 * RefreshUpgrades must therefore run first for those properties to reflect the player's upgrades.
 * CreatePlayer and CreateHomeModel instantiate prefabs and apply the configured material. Check
 * verifies that all four asset paths resolve.
 */
using UnityEngine;

public class CostumeData : BaseDataWithDLC
{
    public UpgradeTreeData.CostumeNodeData upgradeSumNode { get; private set; }

    public string modelPath;
    public string modelMaterialPath;
    public string homeModelPath;
    public string homeModelMaterialPath;
    public string upgradeTreeId = "costume1_tree";
    public string description1;
    public string description2;

    public int statsSuitLevelToUnlock;
    public string shopScreenPos;
    public string shopScreenAngle;

    public string localizedDescription1 { get { return Zenmetor.Localization.Strings.GetString(description1); } }
    public string localizedDescription2 { get { return Zenmetor.Localization.Strings.GetString(description2); } }

    public bool IsUnlockedThroughStatsUpgrades()
    {
        // A value of zero or below means the costume is not unlocked through suit stat level.
        return statsSuitLevelToUnlock > 0;
    }

    // upgrades

    public bool autoscan { get { return upgradeSumNode.autoscan > 0; } }
    /// <summary>
    /// Each bool ability is on when its summed node value is above zero. The float and int values
    /// pass through unchanged.
    /// </summary>
    public bool autoscanWeakPoints { get { return upgradeSumNode.autoscanWeakPoints > 0; } }
    public bool autoscanSurrenderPoints { get { return upgradeSumNode.autoscanSurrenderPoints > 0; } }
    public bool autoscanDestructPoints { get { return upgradeSumNode.autoscanDestructPoints > 0; } }

    public bool hostileResponse { get { return upgradeSumNode.hostileResponse > 0; } }
    public float hostileResponseCooldown { get { return upgradeSumNode.hostileResponseCooldown; } }
    public float hostileResponseDuration { get { return upgradeSumNode.hostileResponseDuration; } }
    public float hostileResponseDamageVsCovers { get { return upgradeSumNode.hostileResponseDamageVsCovers; } }
    public float hostileResponseDamageVsEnemies { get { return upgradeSumNode.hostileResponseDamageVsEnemies; } }

    public bool defenseField { get { return upgradeSumNode.defenseField > 0; } }
    public float defenseFieldDuration { get { return upgradeSumNode.defenseFieldDuration; } }
    public float defenseFieldHP { get { return upgradeSumNode.defenseFieldHP; } }
    public float defenseFieldCooldown { get { return upgradeSumNode.defenseFieldCooldown; } }
    public int defenseFieldCapacity { get { return upgradeSumNode.defenseFieldCapacity; } }

    public bool chargeShot { get { return upgradeSumNode.chargeShot > 0; } }
    public bool chargeShotChainDamage { get { return upgradeSumNode.chargeShotChainDamage > 0; } }
    public float chargeShotProbability { get { return upgradeSumNode.chargeShotProbability; } }
    public float chargeShotDamage { get { return upgradeSumNode.chargeShotDamage; } }
    public float chargeShotRadius { get { return upgradeSumNode.chargeShotRadius; } }

    public bool HasUpgrades()
    {
        // This reads the node cached by RefreshUpgrades, so it reflects the last refresh.
        return upgradeSumNode.summedNodesMax > 0;
    }

    public GameObject CreatePlayer()
    {
        // The prefab is loaded from resources or bundles and must carry a Player component. That
        // component receives the material and a reference back to this costume.
        var prefab = Util.LoadFromResourcesOrBundles<GameObject>("Assets/Characters/Models/Bundles", modelPath);
        var player = Object.Instantiate(prefab) as GameObject;

        var script = player.GetComponent<Player>();
        ApplyMaterial(script.renderersToSetMaterial, modelMaterialPath);
        script.costumeData = this;

        return player;
    }

    public GameObject CreateHomeModel()
    {
        // Loading the prefab as its HomeRobocop component makes Instantiate return that component,
        // so its gameObject is returned.
        var obj = Object.Instantiate(Util.LoadFromResourcesOrBundles<HomeRobocop>("Assets/Characters/Models/Bundles", homeModelPath));
        ApplyMaterial(obj.renderersToSetMaterial, homeModelMaterialPath);
        return obj.gameObject;
    }

    void ApplyMaterial(Renderer[] renderers, string materialPath)
    {
        var mat = Util.LoadFromResourcesOrBundles<Material>("Assets/Characters/Models/Materials/Bundles", materialPath);
        // A material that fails to load leaves the prefab's own materials in place.
        if (mat != null)
        {
            foreach (var renderer in renderers)
            {
                renderer.material = mat;
            }
        }
    }

    public override void Check()
    {
        // Model paths and material paths are checked against the same folders that the create
        // methods load from.
        CheckPathInResourcesOrBundles("Assets/Characters/Models/Bundles", modelPath);
        CheckPathInResourcesOrBundles("Assets/Characters/Models/Bundles", homeModelPath);
        CheckPathInResourcesOrBundles("Assets/Characters/Models/Materials/Bundles", modelMaterialPath);
        CheckPathInResourcesOrBundles("Assets/Characters/Models/Materials/Bundles", homeModelMaterialPath);
    }

    public void RefreshUpgrades()
    {
        // This replaces the cached node. The ability properties keep returning old values until it
        // runs again.
        upgradeSumNode = Singleton.playerInfo.upgrades.GetSummaryCostumeUpgrade(id);
    }
}
