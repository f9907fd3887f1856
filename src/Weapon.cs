using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenmetor.SoundManager;

/// <summary>
/// Base of firearms and launchers: the stats of its WeaponData as the attached modifiers change
/// them, the ammunition in the clip and in the backpack, heat, sounds, and the model shown in the
/// owner's hands. A negative clip size means the clip never runs out; a max ammo of -1 means the
/// backpack never does.
/// </summary>
public class Weapon : MonoBehaviourExt
{
    List<WeaponModifier> _modifiers = new List<WeaponModifier>();
    Dictionary<string, CustomModifier> _customModifiers = new Dictionary<string, CustomModifier>();
    ISoundEffect _shotEffect;
    int _ammoInClip;
    int _ammoInBackpack;
    float _heat;
    bool _overheat;
    float _lastShotTime = float.MinValue;
    GameObject[] _models = new GameObject[0];

    public IShooter owner { get; private set; }
    public WeaponData weaponData { get; private set; }
    public WeaponData data { get { return weaponData; } }
    public ISoundEffect reloadEffect { get; private set; }

    // A modifier's shot sound replaces the weapon's own.
    public ISoundEffect shotEffect
    {
        get
        {
            ISoundEffect effect = _modifiers.Select(m => m.GetShotEffect()).FirstOrDefault(e => e != null);
            return effect ?? _shotEffect;
        }
    }

    #region Stats
    public WeaponData.CartridgeType cartridge { get { return weaponData.cartridge; } }
    public WeaponData.OperationType operation { get { return weaponData.operation; } }
    public bool isAutomatic { get { return weaponData.isAutomatic; } }
    public float maxAutofireDistance { get { return weaponData.maxAutofireDistance; } }

    // The last modifier that offers an ammunition and may replace the current one sets it.
    public WeaponData.AmmoType ammunition
    {
        get
        {
            WeaponData.AmmoType ammo = weaponData.ammunition;
            foreach (WeaponModifier modifier in _modifiers)
            {
                WeaponData.AmmoType? other = modifier.GetAmmunitionModifier();
                if (other.HasValue && modifier.CanOverrideAmmunition(ammo))
                    ammo = other.Value;
            }
            return ammo;
        }
    }

    public float reloadingTime { get { return weaponData.reloadingTime * Modifier(m => m.GetReloadingTimeModifier()); } }
    public float criticalMultiplier { get { return weaponData.criticalMultiplier * Modifier(m => m.GetCriticalMultiplierModifier()); } }
    public float accuracy { get { return weaponData.accuracy * Modifier(m => m.GetAccuracyModifier()); } }
    public int numPellets { get { return Mathf.RoundToInt(weaponData.numPellets * Modifier(m => m.GetNumPelletsModifier())); } }
    public float muzzleVelocity { get { return weaponData.muzzleVelocity * Modifier(m => m.GetMuzzleVelocityModifier()); } }
    public float damageToHumans { get { return weaponData.damageToHumans * Modifier(m => m.GetDamageToHumansModifier()); } }
    public float damageToCovers { get { return weaponData.damageToCovers * Modifier(m => m.GetDamageToCoversModifier()); } }
    public float damageToRobots { get { return weaponData.damageToRobots * Modifier(m => m.GetDamageToRobotsModifier()); } }
    public float shockChance { get { return weaponData.shockChance * Modifier(m => m.GetShockChanceModifier()); } }
    public float shockDPS { get { return weaponData.shockDPS * Modifier(m => m.GetShockDPSModifier()); } }
    public float shockDuration { get { return weaponData.shockDuration * Modifier(m => m.GetShockDurationModifier()); } }
    public float rateOfFire { get { return weaponData.rateOfFire * Modifier(m => m.GetRateOfFireModifier()); } }
    public int burstNumShots { get { return Mathf.RoundToInt(weaponData.burstNumShots * Modifier(m => m.GetBurstNumShotsModifier())); } }
    public float burstRateOfFire { get { return weaponData.burstRateOfFire * Modifier(m => m.GetBurstRateOfFireModifier()); } }
    public float heatPerShot { get { return weaponData.heatPerShot * Modifier(m => m.GetHeatPerShotModifier()); } }

    float Modifier(Func<WeaponModifier, float> get)
    {
        float product = 1f;
        foreach (WeaponModifier modifier in _modifiers)
            product *= get(modifier);
        return product;
    }
    #endregion

    public virtual Weapon Init(WeaponData data)
    {
        LogTo("Weapon");

        weaponData = data;
        _ammoInClip = Mathf.Max(GetAmmoClipSize(), 0);
        _ammoInBackpack = Mathf.Max(GetMaxAmmo(), 0);
        _shotEffect = SoundManager.Instance.GetEffect(data.shotSound);
        reloadEffect = SoundManager.Instance.GetEffect(data.reloadingSound);
        return this;
    }

    public void SetOwner(IShooter owner)
    {
        this.owner = owner;
    }

    // Heat cools down all the time, faster once overheated and faster in cover; an overheated
    // weapon fires again only when it has cooled down completely.
    protected virtual void Update()
    {
        float cooling = (_overheat ? weaponData.heatReduceSpeedOverheat : weaponData.heatReduceSpeedUsual) * Modifier(m => m.GetHeatReduceSpeedModifier());
        if (owner != null && owner.IsInCover())
            cooling *= weaponData.heatReduceSpeedInCoverMultiplier;

        _heat = Mathf.Max(0, _heat - cooling * Time.deltaTime);
        if (_heat <= 0)
            _overheat = false;
    }

    protected virtual void OnDestroy()
    {
        if (_shotEffect != null)
            _shotEffect.Dispose();
        if (reloadEffect != null)
            reloadEffect.Dispose();
    }

    #region Shooting
    public virtual bool CanShoot()
    {
        return gameObject.activeSelf && !IsOverheat() && (GetAmmoClipSize() < 0 || GetAmmoInClip() > 0);
    }

    public virtual bool IsTriggered()
    {
        return owner != null && owner.IsActuallyShooting(this);
    }

    public virtual Transform GetMuzzle(int barrel)
    {
        return owner.GetMuzzle(this, barrel);
    }

    public virtual float GetSpreadAngle()
    {
        return accuracy;
    }

    public virtual float GetTimeToNextShot()
    {
        return 0;
    }

    // True while the last shot is not longer ago than the time between two shots.
    public bool IsShooting()
    {
        return Time.time - _lastShotTime <= 1f / Mathf.Max(rateOfFire, 1f);
    }

    public bool IsExplosive()
    {
        return weaponData is LauncherData || ammunition == WeaponData.AmmoType.Explosive;
    }

    // A launcher's blast radius, or the one meter an explosive bullet's shock reaches.
    public float GetExplosionRadius()
    {
        LauncherData launcher = weaponData as LauncherData;
        if (launcher != null)
            return launcher.radius;
        return ammunition == WeaponData.AmmoType.Explosive ? 1f : 0f;
    }
    #endregion

    #region Ammunition
    public int GetAmmoClipSize()
    {
        int clip = weaponData.ammoClip;
        return clip < 0 ? clip : Mathf.RoundToInt(clip * Modifier(m => m.GetAmmoClipModifier()));
    }

    public int GetMaxAmmo()
    {
        int max = weaponData.maxAmmo;
        return max < 0 ? max : Mathf.RoundToInt(max * Modifier(m => m.GetMaxAmmoModifier()));
    }

    public int GetAmmoInClip()
    {
        return _ammoInClip;
    }

    public int GetAmmoInBackpack()
    {
        return _ammoInBackpack;
    }

    protected void SpentAmmo(int amount)
    {
        _lastShotTime = Time.time;
        if (GetAmmoClipSize() > 0)
            _ammoInClip = Mathf.Max(0, _ammoInClip - amount);
    }

    public virtual void OnReloadBegins()
    {
    }

    public virtual void OnReloadCycle()
    {
    }

    // Fills the clip from the backpack, or from nothing when the backpack is endless.
    public void OnReloadCompleted()
    {
        int clip = GetAmmoClipSize();
        if (clip <= 0)
            return;

        int needed = clip - _ammoInClip;
        if (GetMaxAmmo() < 0)
        {
            _ammoInClip = clip;
            return;
        }

        int taken = Mathf.Min(needed, _ammoInBackpack);
        _ammoInBackpack -= taken;
        _ammoInClip += taken;
    }
    #endregion

    #region Heat
    protected void AddHeat(float shots)
    {
        _heat += shots * heatPerShot;
        if (_heat >= 1)
        {
            _heat = 1;
            _overheat = true;
        }
    }

    protected bool IsOverheat()
    {
        return _overheat;
    }
    #endregion

    #region Model
    public GameObject InstantiateModel()
    {
        return Instantiate(Util.LoadFromResourcesOrBundles("Assets/Weapons/Models/Bundles", weaponData.modelPath)) as GameObject;
    }

    // Dresses the models in the hands (one, or two for dual wield) with the weapon's textures and
    // glow.
    public void SetupModel(GameObject model1, GameObject model2)
    {
        _models = new[] { model1, model2 }.Where(m => m != null).ToArray();
        for (int i = 0; i < _models.Length; i++)
        {
            Texture2D texture = string.IsNullOrEmpty(weaponData.modelTexturePath) ? null : weaponData.GetModelTexture(i);
            Texture2D normalMap = string.IsNullOrEmpty(weaponData.modelTextureNormalMapPath) ? null : weaponData.GetModelTextureNormalMap(i);
            Texture2D glowMask = weaponData.isModelWithGlowMask ? weaponData.GetModelTextureGlowMask(i) : null;
            foreach (Renderer renderer in _models[i].GetComponentsInChildren<Renderer>())
            {
                if (texture != null)
                    renderer.material.mainTexture = texture;
                if (normalMap != null)
                    renderer.material.SetTexture("_BumpMap", normalMap);
                if (glowMask != null)
                    renderer.material.SetTexture("_GlowMask", glowMask);
                if (glowMask != null && !string.IsNullOrEmpty(weaponData.modelGlowColor))
                    renderer.material.SetColor("_GlowColor", Util.RGBAFromString(weaponData.modelGlowColor));
            }
        }
    }

    // Shows the models in the hands when the weapon is taken; OnHide hides them when it is put
    // away.
    public void OnDraw()
    {
        foreach (GameObject model in _models)
            if (model)
                model.SetActive(true);
    }

    public void OnHide()
    {
        foreach (GameObject model in _models)
            if (model)
                model.SetActive(false);
    }
    #endregion

    #region Modifiers
    public void OnModifierAdd(WeaponModifier modifier)
    {
        _modifiers.Add(modifier);
    }

    public void OnModifierDestroy(WeaponModifier modifier)
    {
        _modifiers.Remove(modifier);
    }

    // Puts the named custom modifier on the weapon or takes it off; asking for the state it is in
    // changes nothing.
    public void SwitchCustomModifier(string modifierName, bool on)
    {
        CustomModifier current;
        _customModifiers.TryGetValue(modifierName, out current);

        if (on && !current)
        {
            current = gameObject.AddComponent<CustomModifier>();
            current.Init(modifierName);
            _customModifiers[modifierName] = current;
        }
        else if (!on && current)
        {
            current.Release();
            _customModifiers.Remove(modifierName);
        }
    }
    #endregion
}
