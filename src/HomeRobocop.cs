/*
 * Drives the animated robot on the home screen. It exposes humanoid bones used as camera and
 * weapon anchors, fades lens-flare lamps by camera angle, and pulses a glow through
 * ShaderHelperAlphaAdditive. GiveWeapon can be called directly or through the weapon-equipped
 * event subscribed in Awake. It moves parts of the weapon model onto the hands, adds glow
 * materials, and writes a pose to the Animator's "state" integer. That pose is kept in _state so
 * that OnEnable can reapply it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

public class HomeRobocop : MonoBehaviour
{
    private Animator _animator;
    private HomeRobocopCamera _homeCamera;
    private ShaderHelperShopScreen _shaderHelperShopScreen;
    private ShaderHelperAlphaAdditive _shaderHelperAlphaAdditive;
    public Renderer[] renderersToSetMaterial;
    private List<Material> _glowMaterials = new List<Material>();
    /// <summary>
    /// Seconds accumulated in Update; they drive the glow pulse and its delayed fade-in.
    /// </summary>
    private float _glowTime = 0;

    public LensFlare[] lampGlows;
    /// <summary>
    /// Index-matched to lampGlows; Update skips every lamp when the two arrays differ in length.
    /// </summary>
    public float[] lampGlowsMaxBrightness;
    
    /// <summary>
    /// Animator pose: 0 by default, 1 for two-handed weapons, 2 for one-handed or dual-wield.
    /// </summary>
    private int _state = 0;

    /// <summary>
    /// These bone lookups rely on the Animator cached in Awake, so they must not run before it.
    /// </summary>
    public Transform GetHead()
    {
        return _animator.GetBoneTransform(HumanBodyBones.Head);
    }

    public Transform GetSpine()
    {
        return _animator.GetBoneTransform(HumanBodyBones.Spine);
    }

    public Transform GetLeftHand()
    {
        return _animator.GetBoneTransform(HumanBodyBones.LeftHand);
    }

    public Transform GetRightHand()
    {
        return _animator.GetBoneTransform(HumanBodyBones.RightHand);
    }
    
    void Awake()
    {
        _animator = GetComponent<Animator>();
        _shaderHelperAlphaAdditive = GetComponent<ShaderHelperAlphaAdditive>();
        _shaderHelperShopScreen = GetComponent<ShaderHelperShopScreen>();
        
        // Live re-arming on equip happens only in full-robot mode; OnDestroy unsubscribes under
        // the same condition.
        if (Singleton.Exists() && HomeRobocopView.enabledFullRobocop)
        {
            Singleton.playerInfo.weapons.onWeaponEquipped += GiveWeapon;
        }
    }

    void Update()
    {
        if (lampGlows != null && lampGlows.Length > 0 && lampGlowsMaxBrightness.Length == lampGlows.Length)
        {
            if (!_homeCamera)
            {
                _homeCamera = FindObjectOfType(typeof(HomeRobocopCamera)) as HomeRobocopCamera;
            }

            if (_homeCamera)
            {
                for (var i = 0; i < lampGlows.Length; i++)
                {
                    // Brightness scales with the squared alignment of the lamp's up axis and the
                    // camera's view, so both facings count equally: a dot of 0.5 gives a quarter
                    // of the maximum, a perpendicular lamp gives zero.
                    var dot = Vector3.Dot(lampGlows[i].transform.up, _homeCamera.transform.forward);
                
                    lampGlows[i].brightness = dot*dot*lampGlowsMaxBrightness[i];    
                }
            }
        }
        
        _glowTime += Time.deltaTime;

        // The pulse 0.5*(1+sin(cos t + 2t)) stays within 0..1. It is multiplied by a ramp that is
        // 0 until t = 1 and 1 from t = 2, so at t = 1.5 the glow is half the pulse. Alpha follows
        // the same ramp.
        _shaderHelperAlphaAdditive.glowIntensity = 0.5f*(1+Mathf.Sin(Mathf.Cos(_glowTime) + 2*_glowTime)) * Mathf.Clamp01(_glowTime-1);
        _shaderHelperAlphaAdditive.alphaIntensity = Mathf.Clamp01(_glowTime - 1);
    }
    
    void OnDestroy()
    {
        if (Singleton.Exists() && HomeRobocopView.enabledFullRobocop)
        {
            Singleton.playerInfo.weapons.onWeaponEquipped -= GiveWeapon;
        }
    }

    /// <summary>
    /// Does not store the value in _state, so only poses also saved there survive OnEnable.
    /// </summary>
    public void SetState(int state)
    {
        _animator.SetInteger("state", state);
    }

    /// <summary>
    /// An unknown key leaves the current weapon in place. A key mapped to null resets the pose to 0
    /// without spawning a model.
    /// </summary>
    public void GiveWeapon(string weapon)
    {
        if (!Singleton.data.weapons.ContainsKey(weapon))
        {
            return;
        }

        var weaponData = Singleton.data.weapons[weapon];

        // Makes one extra material per renderer. A glow mask, if present, becomes its texture.
        // modelGlowColor must hold four comma-separated numbers parsed with the invariant culture,
        // e.g. "1,0.5,0,1". That colour also tints the shop screen's light02. Any other count only
        // logs a warning, and the material is still added.
        System.Action<int, MeshRenderer, WeaponData> addMaterial = (id, r, d) =>
        {
            var glowMaterial = new Material(Resources.Load("Shaders/CKZ2-Alpha-Additive") as Shader);

            var glowMask = d.GetModelTextureGlowMask(id);

            if (glowMask)
            {
                glowMaterial.mainTexture = glowMask;
            }

            var glowColor = Util.Split(d.modelGlowColor, new[] {","});
            if (glowColor.Length == 4)
            {
                var color = new Color(
                    (float) System.Convert.ToDouble(glowColor[0], CultureInfo.InvariantCulture),
                    (float) System.Convert.ToDouble(glowColor[1], CultureInfo.InvariantCulture),
                    (float) System.Convert.ToDouble(glowColor[2], CultureInfo.InvariantCulture),
                    (float) System.Convert.ToDouble(glowColor[3], CultureInfo.InvariantCulture)
                );
                
                glowMaterial.SetColor("_Color", color);
                _shaderHelperShopScreen.light02.light.color = color;
                
            }
            else
            {
                Debug.LogWarning("Wrong color defined ("+d.modelGlowColor+") for weapon "+d.modelPath);
            }

            glowMaterial.SetFloat("_GlowIntensity", 0);
            glowMaterial.SetFloat("_AlphaIntensity", 0);

            Singleton.visual.AddMaterial(r, glowMaterial);
            _glowMaterials.Add(glowMaterial);
        };


        // Resetting first means any operation type other than the three handled ones ends in pose
        // 0.
        Clear();
        _state = 0;

        if (weaponData != null)
        {
            switch (weaponData.operation)
            {
                case WeaponData.OperationType.TwoHanded:
                    _state = 1;
                    break;
                case WeaponData.OperationType.OneHanded:
                case WeaponData.OperationType.DualWield:
                    _state = 2;
                    break;
            }

            // The model only supplies parts. Its weapon1 and weapon2 children are reparented
            // before DestroyObject below, so only the remaining shell is destroyed.
            var model = Util.CreateGameObjectFromResourcesOrBundles("Assets/Weapons/Models/Bundles",weaponData.modelPath);

            foreach (var component in model.GetComponentsInChildren<MeshRenderer>(true))
            {
                component.useLightProbes = true;
            }

            var weapon1 = Util.FindTransform(model.transform, "weapon1");
            var weapon2 = Util.FindTransform(model.transform, "weapon2");

                    
            foreach (var component in model.GetComponentsInChildren<MeshRenderer>(true))
            {
                component.useLightProbes = true;
            }
            
            // weapon1 goes to the right-hand anchor and weapon2 to the left. A weapon without a
            // weapon2 part leaves the cleared left anchor empty.
            var anchor1 = Util.FindTransform(GetRightHand(), "weapon1", true);
            var anchor2 = Util.FindTransform(GetLeftHand(), "weapon2", true);

            if (anchor1 != null)
            {
                // Removes the previously given weapon from this anchor.
                for (int i = 0; i < anchor1.childCount; i++)
                {
                    Destroy(anchor1.GetChild(i).gameObject);
                }

                if (weapon1 != null)
                {
                    Util.SetParentAndReset(weapon1.transform, anchor1); 
                    
                    foreach (var component in weapon1.GetComponentsInChildren<MeshRenderer>(true))
                    {
                        // Texture and glow-mask slot 0 belong to the right-hand part, and slot 1
                        // to the left. A missing texture keeps the model's own.
                        var weaponTexture = weaponData.GetModelTexture(0);
                        if (weaponTexture)
                        {
                            component.material.mainTexture = weaponTexture;
                        }
                    }
                    
                    if (weaponData.isModelWithGlowMask)
                    {
                        foreach (var component in weapon1.GetComponentsInChildren<MeshRenderer>(true))
                        {
                            addMaterial(0,component,weaponData);
                        }
                    }
                }
            }
            
            if (anchor2 != null)
            {
                for (int i = 0; i < anchor2.childCount; i++)
                {
                    Destroy(anchor2.GetChild(i).gameObject);
                }

                if (weapon2 != null)
                {
                    Util.SetParentAndReset(weapon2.transform, anchor2);

                    foreach (var component in weapon2.GetComponentsInChildren<MeshRenderer>(true))
                    {
                        var weaponTexture = weaponData.GetModelTexture(1);
                        if (weaponTexture)
                        {
                            component.material.mainTexture = weaponTexture;
                        }
                    }
                    
                    if (weaponData.isModelWithGlowMask)
                    {
                        foreach (var component in weapon2.GetComponentsInChildren<MeshRenderer>(true))
                        {
                            addMaterial(1,component,weaponData);
                        }
                    }
                }
            }

            DestroyObject(model);
        }

        SetState(_state);

        // Both helpers rescan their materials so the glow materials just added are included.
        _shaderHelperAlphaAdditive.RefreshMaterialsList();
        _shaderHelperShopScreen.RefreshMaterialsList();
        _shaderHelperAlphaAdditive.glowIntensity = 0;
        _shaderHelperAlphaAdditive.alphaIntensity = 0;
    }

    private void Clear()
    {
        _glowMaterials.Clear();
    }
    
    /// <summary>
    /// Re-sends the stored pose whenever the object is enabled again, e.g. after ShowRobocop(false)
    /// then true.
    /// </summary>
    void OnEnable()
    {
        SetState(_state);
    }
}
