/*
 * Describes one weapon type: identity, model and texture paths, sound names, shop screen placement
 * strings and a set of base stats. Each effective stat property combines its Base field with the
 * matching bonus on upgradeSumNode. Only RefreshUpgrades (the player's summed upgrades for this
 * weapon's name) or SetupFullUpgradedWeapon (the tree's maximum) assign that node, so one of them
 * must run before stats are read. Texture paths may hold a comma-separated list, and one entry is
 * picked by index when loaded. Subclasses supply Create to build the runtime Weapon.
 */
using UnityEngine;

public abstract class WeaponData : BaseDataWithDLC
{
    public enum Type
    {
        Stunner,
        Pistol,
        Shotgun,
        Smg,
        Assault,
        Machinegun,
        Sniper,
        Plasma,
        Railgun
    }

    public enum CartridgeType
    {
        NoCartridge,
        PistolCartridge,
        SMGCartridge,
        AssaultRifleCartridge,
        SniperRifleCartridge,
        MGCartridge,
        ShotgunShell
    }

    public enum AmmoType
    {
        Jacketed,
        ArmorPiercing,
        Incendiary,
        Electric,
        Cryo,
        Explosive,
        Plasma,
        Railgun,
        Cannon
    }

    public enum OperationType
    {
        OneHanded,
        TwoHanded,
        DualWield
    }

    public string name;
    public int tier;
    public Type type;
    public CartridgeType cartridge;
    public OperationType operation;
    public string modelPath;
    public string modelTexturePath;
    public string modelTextureNormalMapPath;
    public string modelTextureGlowMaskPath;
    public string modelGlowColor;
    public bool isAutomatic;

    public UnityEngine.Texture2D GetModelTexture(int num){
        return GetTextureByPath (modelTexturePath, num);
    }

    public UnityEngine.Texture2D GetModelTextureNormalMap(int num){
        return GetTextureByPath (modelTextureNormalMapPath, num);
    }

    public UnityEngine.Texture2D GetModelTextureGlowMask(int num){
        return GetTextureByPath (modelTextureGlowMaskPath, num);
    }
    /// <summary>
    /// True whenever a glow mask path is set, even if it is a list whose entries are blank.
    /// </summary>
    public bool isModelWithGlowMask{
        get{
            return !string.IsNullOrEmpty (modelTextureGlowMaskPath);
        }
    }
    /// <summary>
    /// Defaults to positive infinity, so every finite distance compares below it.
    /// </summary>
    public float maxAutofireDistance = float.PositiveInfinity;
    public string shotSound = string.Empty;
    public string reloadingSound = string.Empty;

	//Some 'copy-pasted' properties. I cannot figure out how to write properties in inherited classes without repeating them :(

    public AmmoType ammunition
    {
        // An ammo type from the upgrades replaces ammunitionBase; with none, the base is used.
        get {
            AmmoType? ammo = upgradeSumNode.GetAmmoType();
            return ammo.HasValue ? ammo.Value : ammunitionBase; }
    }
    /// <summary>
    /// Each stat below is its Base field plus the upgrade bonus, recomputed on every read, e.g.
    /// reloadingTimeBase 1 with reloadingTimeAdd -0.25 gives 0.75.
    /// </summary>
    public float reloadingTime { get { return reloadingTimeBase + upgradeSumNode.reloadingTimeAdd; } }
    public float criticalMultiplier { get { return criticalMultiplierBase + upgradeSumNode.criticalMultiplierAdd; } }
    /// <summary>
    /// Clamped at 0: accuracyBase 3 with accuracyAdd -5 gives 0, not -2.
    /// </summary>
    public float accuracy { get { return Mathf.Max(0, accuracyBase + upgradeSumNode.accuracyAdd); } }
    public float rateOfFire { get { return rateOfFireBase + upgradeSumNode.rateOfFireAdd; } }
    public int numPellets { get { return numPelletsBase + upgradeSumNode.numPelletsAdd; } }
    public float muzzleVelocity { get { return muzzleVelocityBase + upgradeSumNode.muzzleVelocityAdd; } }
    public float damageToHumans { get { return damageToHumansBase + upgradeSumNode.damageToHumansAdd; } }
    public float damageToCovers { get { return damageToCoversBase + upgradeSumNode.damageToCoversAdd; } }
    public float damageToRobots { get { return damageToRobotsBase + upgradeSumNode.damageToRobotsAdd; } }
    public float shockChance { get { return shockChanceBase + upgradeSumNode.shockChanceAdd; } }
    public float shockDPS { get { return shockDPSBase + upgradeSumNode.shockDPSAdd; } }
    public float shockDuration { get { return shockDurationBase + upgradeSumNode.shockDurationAdd; } }
    public int power { get { return powerBase + upgradeSumNode.powerAdd; } }
    public int burstNumShots { get { return burstNumShotsBase + upgradeSumNode.burstNumShotsAdd; } }
    public float burstRateOfFire { get { return burstRateOfFireBase + upgradeSumNode.burstRateOfFireAdd; } }
    public int maxAmmo { get { return maxAmmoBase + upgradeSumNode.maxAmmoAdd; } }
    public int ammoClip { get { return ammoClipBase + upgradeSumNode.ammoClipAdd; } }
    public float heatPerShot { get { return heatPerShotBase + upgradeSumNode.heatPerShotAdd; } }
    /// <summary>
    /// The usual cooling speed ignores upgrades; only the overheat speed takes heatReduceSpeedAdd.
    /// </summary>
    public float heatReduceSpeedUsual { get { return heatReduceSpeedUsualBase; } }
    public float heatReduceSpeedOverheat { get { return heatReduceSpeedOverheatBase + upgradeSumNode.heatReduceSpeedAdd; } }
    /// <summary>
    /// These three add node fields that lack the Add suffix.
    /// </summary>
    public float stunChance { get { return stunChanceBase + upgradeSumNode.stunChance; } }
    public float stunTime { get { return stunTimeBase + upgradeSumNode.stunTime; } }
    public float painChance { get { return painChanceBase + upgradeSumNode.painChance; } }

    /// <summary>
    /// Keeps its default value until RefreshUpgrades or SetupFullUpgradedWeapon assigns it; the
    /// setter is private.
    /// </summary>
    public UpgradeTreeData.WeaponNodeData upgradeSumNode { get; private set; }
    UnityEngine.Texture2D GetTextureByPath(string path, int num){
        string resultPath = path;
        // A single path ignores num; a list is split on commas and entry num is trimmed, e.g. "a,
        // b" with num 1 loads "b", while num 2 or -1 returns null.
        if (path.Contains (",")) {
            string[] paths = Util.Split (path, new[] { "," });
            if (0 <= num && num < paths.Length) {
                resultPath = paths [num].Trim ();
            } else {
                return null;
            }
        }
        // An empty chosen entry returns null instead of loading.
        return string.IsNullOrEmpty (resultPath) ? null : Util.LoadFromResourcesOrBundles<Texture2D> ("Assets/Weapons/Models/Bundles", resultPath);
     }

    void CheckTexturesPath(string path){
        // Unset paths are skipped; set ones are split on commas as GetTextureByPath does.
        if (string.IsNullOrEmpty (path)) {
            return; 
        }
        foreach (string p in Util.Split(path, new[] { "," })) {
        }
    }

    public override void Check(){
        // Model and texture paths are checked against the same bundle root the loader uses.
        CheckPathInResourcesOrBundles("Assets/Weapons/Models/Bundles", modelPath);
        CheckTexturesPath(modelTexturePath);
        CheckTexturesPath(modelTextureNormalMapPath);
        CheckTexturesPath(modelTextureGlowMaskPath);
    }

    public const AmmoType DefaultAmmunition = AmmoType.Jacketed;

    /// <summary>
    /// Key into Singleton.data.upgradeTrees used by SetupFullUpgradedWeapon.
    /// </summary>
    public string upgradeTreeId = "tree1";

    public string shopScreenOnListPos1 = string.Empty;
    public string shopScreenPos1 = string.Empty;
    public string shopScreenAngle1 = string.Empty;
    public string shopScreenOnListPos2 = string.Empty;
    public string shopScreenPos2 = string.Empty;
    public string shopScreenAngle2 = string.Empty;

    /// <summary>
    /// Each subclass builds its runtime Weapon here.
    /// </summary>
    public abstract Weapon Create ();

    public float reloadingTimeBase = 1;
    public float criticalMultiplierBase = 1;
    public float accuracyBase = 3;
    public float rateOfFireBase = 2;
    public int numPelletsBase = 1;
    public float muzzleVelocityBase = 150;
    public AmmoType ammunitionBase;
    public float damageToHumansBase;
    public float damageToCoversBase;
    public float damageToRobotsBase;
    public float shockChanceBase;
    public float shockDPSBase;
    public float shockDurationBase;
    public int powerBase;
    public int burstNumShotsBase = 1;
    public float burstRateOfFireBase = 1;
    public int maxAmmoBase = -1;
    public int ammoClipBase = -1;
    public float heatPerShotBase = 0.03f;
    public float heatReduceSpeedUsualBase = 0.3f;
    public float heatReduceSpeedOverheatBase = 0.3f;
    public float heatReduceSpeedInCoverMultiplier = 2.0f;
    public float bluedFactor;
    public float stunChanceBase;
    public float stunTimeBase;
    public float painChanceBase;
    public float weakSpotDistance = 0.09f;

    public void RefreshUpgrades()
    {
        // Upgrades are looked up by name and the summary is stored, not tracked, so this must be
        // called again for stat properties to reflect later upgrade changes.
        upgradeSumNode = Singleton.playerInfo.upgrades.GetSummaryWeaponUpgrade(name);
    }

    public void SetupFullUpgradedWeapon()
    {
        // Overrides any player upgrades with the maximum node of this weapon's tree, until
        // RefreshUpgrades is called again.
        upgradeSumNode = Singleton.data.upgradeTrees[upgradeTreeId].GetMaxUpgrade<UpgradeTreeData.WeaponNodeData>();
    }
}
