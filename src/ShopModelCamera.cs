/*
 * Shows one shop item model (a weapon, a costume or a prefab loaded from a resource path) under
 * `place` for this camera, and lets the player spin it by dragging. Each public Set call first
 * runs Clear to drop the previous model, then builds the new one, and ends by deciding whether
 * dragging is allowed and whether the collider is on. Weapon and costume models are put under a
 * pivot transform, and dragging rotates that pivot. Update fades the glow in, sways each model
 * around its stored rotation, and eases the pivot back to identity whenever no press is active.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class ShopModelCamera : MonoBehaviour
{
  public Camera camera { get; private set; }

  public Transform place;
  public GameObject smokeEffect;

  /// <summary>
  /// Set by the press listener; while true, Update stops the sway and the pivot's return to
  /// identity.
  /// </summary>
  private bool _inRotation;
  /// <summary>
  /// Gates the collider in EnableCollider; it must be assigned before EnableCollider is called, as
  /// both SetModel overloads do.
  /// </summary>
  private bool _enabledRotationModelCamera;

  public float rotationDamping;

  GameObject _model1, _model2;
  /// <summary>
  /// Local rotations captured after placement; Update adds the sway to these each frame, so the
  /// sway never accumulates.
  /// </summary>
  Quaternion _model1LR, _model2LR;

  /// <summary>
  /// Lazily creates a "WeaponsCenter" child of this transform, so reading this property always
  /// returns a live transform.
  /// </summary>
  Transform _modelsCenter { get { if(_modelsC == null) {_modelsC = new GameObject("WeaponsCenter").transform; Util.SetParentAndReset(_modelsC, transform);} return _modelsC; } }
  /// <summary>
  /// Backing field for the pivot; Clear reads this instead of the property so that clearing does
  /// not create the pivot.
  /// </summary>
  Transform _modelsC;

  /// <summary>
  /// Seconds since the last Clear; drives the glow and alpha fade in Update.
  /// </summary>
  float _glowTime;
  List<Material> _glowMaterials = new List<Material>();

  ShaderHelperAlphaAdditive _shaderHelperAlphaAdditive;
  ShaderHelperShopScreen _shaderHelperShopScreen;

  /// <summary>
  /// Upper bound, in degrees, on the rotation applied by one drag event.
  /// </summary>
  public float maxDragAngleForDeltaTime = 100f;
  public float dragSpeed = 0.01f;

  void Awake()
  {
    camera = GetComponent<Camera>();

    _shaderHelperAlphaAdditive = GetComponent<ShaderHelperAlphaAdditive>();
    _shaderHelperShopScreen = GetComponent<ShaderHelperShopScreen>();

    // Press and drag on this object drive manual rotation; EnableCollider controls whether these
    // events can arrive.
    UIEventListener.Get(gameObject).onPress += OnPressFunc;
    UIEventListener.Get(gameObject).onDrag += OnDragFunc;
  }

  public void SetModelFromResource(string resourcePath, Vector3 pos, Vector3 rot, Color color)
  {
    Clear();

    // An empty path creates nothing, but the method still turns rotation off and disables the
    // collider below.
    if(resourcePath != string.Empty)
    {
      GameObject weaponPrefab = Util.CreateGameObject(resourcePath);

      foreach(var r in weaponPrefab.GetComponentsInChildren<MeshRenderer>(true))
      {
        r.useLightProbes = true;
      }

      _model1 = weaponPrefab;
      _model2 = null;

      var localPos = pos;
      var angle = rot;

      Util.SetParentAndReset(_model1.transform, place);
      Util.SetAngle(_model1.transform, angle.x, angle.y, angle.z);
      Util.SetLocalX(_model1.transform, localPos.x);
      Util.SetLocalY(_model1.transform, localPos.y);
      Util.SetLocalZ(_model1.transform, localPos.z);
      // Captured only after the angle and position are set, so the sway in Update starts from the
      // final pose.
      _model1LR = _model1.transform.localRotation;

      _shaderHelperAlphaAdditive.RefreshMaterialsList();
      _shaderHelperShopScreen.RefreshMaterialsList();
      _shaderHelperAlphaAdditive.glowIntensity = 0;
      _shaderHelperAlphaAdditive.alphaIntensity = 0;

      // With advanced UI animations, the shop-screen shader's time window starts 0.125 s from now
      // and ends 0.5 s later; otherwise start and end are the same moment.
      if(Singleton.quality.AdvancedUIAnimations)
      {
        _shaderHelperShopScreen.SetTime(Time.timeSinceLevelLoad + 0.125f, Time.timeSinceLevelLoad + 0.125f + 0.5f);
      }
      else
      {
        _shaderHelperShopScreen.SetTime(Time.timeSinceLevelLoad, Time.timeSinceLevelLoad);
      }
      _shaderHelperShopScreen.SetColor(color);
    }


    // Rotation is never allowed for resource models, so the following EnableCollider(true)
    // switches the collider off.
    _enabledRotationModelCamera = false;
    EnableCollider(true);
  }

  public void SetModel(WeaponData data)
  {
    // Swaps only materials that use the named lit shader for the shop-screen weapon shader, then
    // sets its normal map, decal, bluing factor and, with advanced animations, an animation window
    // relative to the current level time.
    System.Action<MeshRenderer, float, float> assignShader = (r, animStartTime, animDuration) =>
    {
      if(r.material.shader.name == "CKZ2/Bumped Specular with LightProbes - CG - ver2")
      {
        r.material.shader = Resources.Load("Shaders/CKZ2-ShopScreen-Weapon") as Shader;
        if(data.modelTextureNormalMapPath.Length > 0)
        {
          r.material.SetTexture("_BumpMap", Resources.Load(data.modelTextureNormalMapPath, typeof(Texture)) as Texture);
        }
        r.material.SetTexture("_DecalTex", Resources.Load("Textures/Rust", typeof(Texture)) as Texture);
        r.material.SetFloat("_BluedFactor", data.bluedFactor);
        if(Singleton.quality.AdvancedUIAnimations)
        {
          r.material.SetFloat("_Time0", Time.timeSinceLevelLoad + animStartTime);
          r.material.SetFloat("_Time1", Time.timeSinceLevelLoad + animStartTime + animDuration);
        }
      }
    };

    // Adds a per-renderer additive glow material, textured with mask `id` when one exists and
    // tinted from modelGlowColor, which must be four comma-separated invariant-culture numbers
    // such as "1,0.5,0,1"; any other count logs a warning and keeps the default colour.
    System.Action<int, MeshRenderer, WeaponData> initGlowMask = (id, r, d) =>
    {
      Material glowMaterial = new Material(Resources.Load("Shaders/CKZ2-Alpha-Additive") as Shader);

      Texture2D glowMask = d.GetModelTextureGlowMask(id);
      if(glowMask)
      {
        glowMaterial.mainTexture = glowMask;
      }

      string[] colorParams = Util.Split(d.modelGlowColor, ",");
      if(colorParams.Length == 4)
      {
        var glowColor = new Color((float)Convert.ToDouble(colorParams[0], CultureInfo.InvariantCulture), (float)Convert.ToDouble(colorParams[1], CultureInfo.InvariantCulture), (float)Convert.ToDouble(colorParams[2], CultureInfo.InvariantCulture), (float)Convert.ToDouble(colorParams[3], CultureInfo.InvariantCulture));

        glowMaterial.SetColor("_Color", glowColor);
        // The glow colour is also copied to the shop screen's second light, so the last renderer
        // processed decides that light's colour.
        _shaderHelperShopScreen.light02.light.color = glowColor;
      }
      else
      {
        Debug.LogWarning("Wrong color defined (" + d.modelGlowColor + ") for weapon " + d.modelPath);
      }

      glowMaterial.SetFloat("_GlowIntensity", 0f);
      glowMaterial.SetFloat("_AlphaIntensity", 0f);
      Singleton.visual.AddMaterial(r, glowMaterial);
      _glowMaterials.Add(glowMaterial);
    };

    Clear();

    // Weapon dragging needs both an item and the global weapon-rotation setting; it is assigned
    // before EnableCollider so the collider reflects it.
    _enabledRotationModelCamera = (data != null) && Singleton.data.common.enabledWeaponRotation;
    EnableCollider(true);

    if(data != null)
    {
      GameObject weaponPrefab = Util.CreateGameObjectFromResourcesOrBundles("Assets/Weapons/Models/Bundles", data.modelPath);

      foreach(var r in weaponPrefab.GetComponentsInChildren<MeshRenderer>(true))
      {
        r.useLightProbes = true;
      }

      // Either child may be missing; each one that is found is placed and textured separately with
      // its own pose and texture index.
      _model1 = Util.FindChildInHierarchy(weaponPrefab, "weapon1");
      _model2 = Util.FindChildInHierarchy(weaponPrefab, "weapon2");

      // An empty pose string falls back to the zero vector.
      var pos1 = data.shopScreenPos1 != string.Empty ? Util.StringToVector(data.shopScreenPos1) : Vector3.zero;
      var angle1 = data.shopScreenAngle1 != string.Empty ? Util.StringToVector(data.shopScreenAngle1) : Vector3.zero;
      var pos2 = data.shopScreenPos2 != string.Empty ? Util.StringToVector(data.shopScreenPos2) : Vector3.zero;
      var angle2 = data.shopScreenAngle2 != string.Empty ? Util.StringToVector(data.shopScreenAngle2) : Vector3.zero;

      if(_model1 != null)
      {
        Util.SetParentAndReset(_model1.transform, place);
        Util.SetAngle(_model1.transform, angle1.x, angle1.y, angle1.z);
        Util.SetLocalX(_model1.transform, pos1.x);
        Util.SetLocalY(_model1.transform, pos1.y);
        Util.SetLocalZ(_model1.transform, pos1.z);

        foreach(var modelRenderer in _model1.GetComponentsInChildren<MeshRenderer>())
        {
          // The second model's animation starts at 0.25 s instead of 0.125 s, so the two parts
          // appear one after the other.
          assignShader(modelRenderer, 0.125f, 0.5f);

          Texture2D modelTexture = data.GetModelTexture(0);
          if(modelTexture)
          {
            modelRenderer.material.mainTexture = modelTexture;
          }
        }

        if(data.isModelWithGlowMask)
        {
          foreach(var modelRenderer in _model1.GetComponentsInChildren<MeshRenderer>())
          {
            initGlowMask(0, modelRenderer, data);
          }
        }

        _model1LR = _model1.transform.localRotation;
      }

      if(_model2 != null)
      {
        Util.SetParentAndReset(_model2.transform, place);
        Util.SetAngle(_model2.transform, angle2.x, angle2.y, angle2.z);
        Util.SetLocalX(_model2.transform, pos2.x);
        Util.SetLocalY(_model2.transform, pos2.y);
        Util.SetLocalZ(_model2.transform, pos2.z);

        foreach(var modelRenderer in _model2.GetComponentsInChildren<MeshRenderer>())
        {
          assignShader(modelRenderer, 0.25f, 0.5f);

          Texture2D modelTexture = data.GetModelTexture(1);
          if(modelTexture)
          {
            modelRenderer.material.mainTexture = modelTexture;
          }
        }

        if(data.isModelWithGlowMask)
        {
          foreach(var modelRenderer in _model2.GetComponentsInChildren<MeshRenderer>())
          {
            initGlowMask(1, modelRenderer, data);
          }
        }

        _model2LR = _model2.transform.localRotation;
      }

      // By now weapon1 and weapon2 have been re-parented under `place`, so only the rest of the
      // loaded prefab is destroyed.
      GameObject.Destroy(weaponPrefab);

      Vector3 center = Vector3.zero;

      var renderers = place.GetComponentsInChildren<Renderer>();
      for(int i = 0; i < renderers.Length; i++)
      {
        // For each renderer, a BoxCollider is reused or added to get a local box centre; the pivot
        // is reset onto that object and moved by the centre scaled with the local scale, giving a
        // world point, and the collider is then destroyed.
        BoxCollider col = Util.GetOrAddComponent<BoxCollider>(renderers[i].gameObject);
        Util.SetParentAndReset(_modelsCenter, col.transform);
        _modelsCenter.Translate(new Vector3(col.center.x * col.transform.localScale.x, col.center.y * col.transform.localScale.y, col.center.z * col.transform.localScale.z), Space.World);
        GameObject.Destroy(col);

        // A running pairwise average, not an arithmetic mean: for centres at x = 0, 2 and 4 the
        // result is 1 after the second renderer and then 2.5.
        center = (center + _modelsCenter.position) / (i == 0 ? 1 : 2);
      }

      // The pivot is put back under `place` at the computed centre before the models are attached
      // to it, so rotating the pivot carries them with it.
      Util.SetParentAndReset(_modelsCenter, place);
      _modelsCenter.position = center;

      if(_model1 != null)
        Util.SetParent(_model1.transform, _modelsCenter);

      if(_model2 != null)
        Util.SetParent(_model2.transform, _modelsCenter);
    }

    // Lets both shader helpers pick up the renderers and materials just created or replaced.
    _shaderHelperAlphaAdditive.RefreshMaterialsList();
    _shaderHelperShopScreen.RefreshMaterialsList();

    smokeEffect.gameObject.SetActive((data != null) && Singleton.quality.smokeInMainMenu);

    // Passing null hides the view by disabling the camera and the smoke.
    camera.enabled = data != null;
  }

  public void SetModel(CostumeData data)
  {
    Clear();

    // Costumes can be dragged whenever an item is given; the weapon-rotation setting is not
    // consulted here.
    _enabledRotationModelCamera = data != null;
    EnableCollider(true);

    if(data != null)
    {
      Transform model = data.CreateHomeModel().transform;

      Util.SetParentAndReset(model, place);
      // Costumes use a fixed pose: turned 130 degrees about Y and lowered 1.5 units, with the
      // pivot at the `place` origin.
      Util.SetAngle(model, 0f, 130f, 0f);
      Util.SetLocal(model, 0f, -1.5f, 0f);
      Util.SetParentAndReset(_modelsCenter, place);
      Util.SetParent(model.transform, _modelsCenter);
    }

    smokeEffect.gameObject.SetActive((data != null) && Singleton.quality.smokeInMainMenu);

    camera.enabled = data != null;
  }

  void Clear()
  {
    if(_modelsC != null && _modelsC.childCount > 0)
      Util.DestroyChildsNow(_modelsC);

    if(_model1 != null) GameObject.Destroy(_model1);
    if(_model2 != null) GameObject.Destroy(_model2);

    _glowMaterials.Clear();

    // Resets the fade, so the next model's glow stays at zero for one second again.
    _glowTime = 0;
  }

  public void EnableCollider(bool enbl)
  {
    if(collider != null)
      collider.enabled = enbl && _enabledRotationModelCamera;
  }

  void OnDisable()
  {
    // Hiding the view destroys the current model.
    Clear();
  }

  void Update()
  {
    _glowTime += Time.deltaTime;

    // Both values stay zero for the first second; alpha then rises linearly to 1 at two seconds
    // (0.5 at 1.5 s), and the glow oscillates between 0 and that ramp.
    _shaderHelperAlphaAdditive.glowIntensity = 0.5f * (1f + Mathf.Sin(Mathf.Cos(_glowTime) + 2f * _glowTime)) * Mathf.Clamp01(_glowTime - 1f);
    _shaderHelperAlphaAdditive.alphaIntensity = Mathf.Clamp01(_glowTime - 1f);

    if(!_inRotation)
    {

      if (_model1)
      {
        var modelAngle = _model1LR.eulerAngles;
        // Sways plus or minus 4.5 degrees of yaw around the stored rotation, with a period of 4π
        // (about 12.6) seconds.
        modelAngle.y += Mathf.Sin(0.5f * Time.time) * 4.5f;

        _model1.transform.localRotation = Quaternion.Euler(modelAngle);
      }

      if(_model2)
      {
        var modelAngle = _model2LR.eulerAngles;
        modelAngle.y += Mathf.Sin(0.5f * Time.time) * 4.5f;

        _model2.transform.localRotation = Quaternion.Euler(modelAngle);
      }

      // Eases the pivot back to identity world rotation at a rate scaled by rotationDamping and
      // frame time.
      _modelsCenter.rotation = Quaternion.Lerp(_modelsCenter.rotation, Quaternion.identity, Time.deltaTime * rotationDamping);
    }
  }

  void OnPressFunc(GameObject go, bool isPressed)
  {
    _inRotation = isPressed;
  }

  void OnDragFunc(GameObject go, Vector2 drag)
  {
    if(_inRotation && _modelsCenter != null)
    {
      // Converts horizontal drag to degrees: with drag.x = 500 and dragSpeed 0.01, the angle is 5,
      // clamped to maxDragAngleForDeltaTime, and the sign is flipped so the pivot turns -5 degrees
      // about the up axis.
      float angle = Mathf.Clamp(Mathf.Abs(drag.x * dragSpeed), 0, maxDragAngleForDeltaTime);
      float shiftSign = -Mathf.Sign(drag.x);

      _modelsCenter.Rotate(Vector3.up, angle * shiftSign);
    }
  }
}
