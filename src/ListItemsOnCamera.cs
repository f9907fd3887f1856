/*
 * Lays out shop items as 3D models in a horizontally scrollable, clipped strip and drives their
 * shader strengths by how near each is to the strip's centre. Awake sizes the clip panel to the
 * wider of the free screen width and one mask tile, then positions the parent. SetItemsToCamera
 * rebuilds the strip: one square extender per item at multiples of maskTextureSize, each holding a
 * weapon, costume or consumable model, with optional empty padding at both ends, then arms an
 * auto-scroll toward the last item. Each frame Update runs that scroll until the user drags or it
 * arrives. It then lerps diffuse, rim and glow by distance from centre, names the closest item and
 * pulses the additive glow.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class ListItemsOnCamera : NUIElement
{
    /// <summary>
    /// This is the glow coefficient given to materials of items at or beyond one world unit from
    /// the centre; maxAlphaAdditive is the value at the centre.
    /// </summary>
    public float minAlphaAdditive;
    UIDraggablePanel         _dragPanel;
    UIPanel                  _itemsClipPanel;
    /// <summary>
    /// This list holds every extender, padding ones included, so Clear can remove them all.
    /// </summary>
    List<NUIElement>         _showedElements;
    /// <summary>
    /// This list has one entry per real item in item order, so its index matches _listItemsNames
    /// and the centred-item id.
    /// </summary>
    List<ShaderHelperStrength> _shaderHelpers;
    ShaderHelperShopScreen   _shaderHelperShopScreen;
    ShaderHelperAlphaAdditive _shaderHelperAlphaAdditive;
    /// <summary>
    /// Accumulates frame time across the component's life and drives the glow pulse in Update.
    /// </summary>
    float                    _glowTime      = 0f;
    /// <summary>
    /// Set by SetItemsToCamera and cleared by Update when the auto-scroll arrives, hits the panel
    /// bounds or the user drags.
    /// </summary>
    bool _scrollToEndPlate;
    
    public float maxAlphaAdditive = 1f;
    public float maxDiffuseStrength = 2f;
    public float minDiffuseStrength = -1f;
    public float maxRimStrength = 2f;
    public float minRimStrength = -1f;
    public float maskTextureSize = 200f;
    public UILabel itemNameLabel;

    public float scrollSpeed = 300f;
    List<string> _listItemsNames;
    
    private List<Material> _glowMaterials = new List<Material>();

    Transform _shopGrid;
    /// <summary>
    /// This is the last real item's extender and the target of the auto-scroll.
    /// </summary>
    Transform _endPlate;

    private float _width = 1200f;

    /// <summary>
    /// The value -1 makes the next Update write the name label even if item 0 is centred.
    /// </summary>
    private int _lastCentredItemId = -1;
    
    /// <summary>
    /// This is the width of one tile in the parent's space: maskTextureSize times the grid's x
    /// scale, so 200 at scale 0.5 gives 100.
    /// </summary>
    private float realMaskTextureWidth
    {
        get
        {
            return maskTextureSize * _shopGrid.transform.localScale.x;
        }
    }

    private float realMaskTextureHeight
    {
        get
        {
            return maskTextureSize * _shopGrid.transform.localScale.y;
        }
    }

    void Awake()
    {
        GetComponent(ref _shopGrid, "Grid");
        _dragPanel         = transform.GetComponent<UIDraggablePanel>();
        _itemsClipPanel    = _dragPanel.GetComponent<UIPanel>();
        _showedElements    = new List<NUIElement>();
        _shaderHelpers     = new List<ShaderHelperStrength>();
        _shaderHelperAlphaAdditive = GetComponent<ShaderHelperAlphaAdditive>();
        _shaderHelperShopScreen    = GetComponent<ShaderHelperShopScreen>();

        // If items don`t fit size of mask texture - don`t extend clip panel more than screen
        _width = UIUtil.ScreenWidth() - Const.ShopCameraTextureX > realMaskTextureWidth ?
                 UIUtil.ScreenWidth()    - Const.ShopCameraTextureX :
                 realMaskTextureWidth;
        // For example, with a free width of 1000 and a tile width of 100, _width is 1000; with a
        // free width of 80, _width is 100, one tile.
        _itemsClipPanel.clipRange = new Vector4(0f, 0f, _width, realMaskTextureHeight);
        _listItemsNames = new List<string>();

        // Move by x so right part of clip panel doesn`t go out of screen
        transform.parent.SetLocalX(UIUtil.ScreenWidth()/2f - Const.ShopCameraTextureX - _width/2f + (UIUtil.ScreenWidth() - Const.ShopCameraTextureX > realMaskTextureWidth ? 0 : (realMaskTextureWidth - UIUtil.ScreenWidth() + Const.ShopCameraTextureX)/2f));
        
        // In both branches the parent x set above reduces to -Const.ShopCameraTextureX / 2, the
        // middle of the span from -ScreenWidth/2 to ScreenWidth/2 - Const.ShopCameraTextureX.
        itemNameLabel.transform.SetLocalX(0);
    }

    /// <summary>
    /// items and itemsStrings are paired by index; the name label shows itemsStrings[i] while item
    /// i is nearest the centre.
    /// </summary>
    public void SetItemsToCamera(List<CommonShopItem> items, List<string> itemsStrings)
    {
        Clear();

        for(int i = 0; i < items.Count; i++)
        {
            NUIElement extender = AttachElement<NUIElement>(null, _shopGrid);
            extender.name                       = "Extender";
            // The tiles sit side by side: with maskTextureSize 200, item i sits at local x 0, 200,
            // 400 and so on.
            extender.cachedTransform.localPosition = maskTextureSize * i * Vector3.right;

            UITexture extenderTexture = extender.gameObject.AddComponent<UITexture>();
            extenderTexture.SetSize(maskTextureSize, maskTextureSize);
            Util.SetScaleZ(extender.cachedTransform, maskTextureSize);

            // Anything that is neither a weapon nor a costume is cast with "as" to
            // ConsumableShopItem. Other types become null, and that AddModel overload then adds
            // nothing.
            if(items[i] is WeaponShopItem)
            {
                AddModel((items[i] as WeaponShopItem).GetWeaponData(), extender.transform);
            }
            else if(items[i] is CostumeShopItem)
            {
                AddModel((items[i] as CostumeShopItem).GetCostumeData(), extender.transform);
            }
            else
            {
                AddModel(items[i] as ConsumableShopItem, extender.transform);
            }

            Util.SetLayer(extender.gameObject, true, Const.LayerGui);
            // One strength helper is added per item, in order, which keeps Update's index aligned
            // with the names list.
            _shaderHelpers.Add(extender.AddTempComponent<ShaderHelperStrength>());

            _showedElements.Add(extender);
            // last element
            _endPlate = extender.transform;
        }

        _listItemsNames = itemsStrings;

        // Padding is added only when the clip is wider than one tile, so that the first and last
        // items can scroll to the centre.
        if(_showedElements.Count > 0 && _width > realMaskTextureWidth)
        {
            // that`s a length of zero extender
            Vector3 textureMarginLocal = new Vector3((_width/_shopGrid.transform.localScale.x - maskTextureSize)/4f + maskTextureSize/2f, 0, 0);
            
            // For example, with _width 1000, grid scale 0.5 and size 200, the local clip width is
            // 2000. The margin is (2000 - 200)/4 + 100 = 550 and the padding width is 900. The
            // padding then spans from the tile edge at 100 to 1000, half the clip, past the end
            // item's centre.
            AddZeroExtender(_showedElements[_showedElements.Count - 1].cachedTransform.localPosition + textureMarginLocal);
            AddZeroExtender(_showedElements[0].cachedTransform.localPosition - textureMarginLocal);
        }
        
        // The panel is reset and refreshed only after all extenders exist, so bounds and clipping
        // include the padding.
        _dragPanel.ResetPosition();
        _itemsClipPanel.Refresh();
        // The helpers rescan materials here because the models and glow materials were just
        // created.
        _shaderHelperAlphaAdditive.RefreshMaterialsList();
        _shaderHelperShopScreen.RefreshMaterialsList();
        _shaderHelperAlphaAdditive.glowIntensity = 0f;
        _shaderHelperAlphaAdditive.alphaIntensity = 0f;
        _shaderHelperAlphaAdditive.isDifferentGlow = true;
        // This arms the auto-scroll toward _endPlate and forces a label update on the next frame.
        _scrollToEndPlate = true;
        _lastCentredItemId = -1;
    }

    /// <summary>
    /// Creates a new additive material for one renderer. It uses the weapon's glow mask for model
    /// index id when one exists and the colour parsed from modelGlowColor. The material starts with
    /// glow and alpha at 0 so the ramp in Update controls it.
    /// </summary>
    private void AddGlowShader(int id, MeshRenderer r, WeaponData d)
    {
        Material m = new Material(Resources.Load("Shaders/CKZ2-Alpha-Additive") as Shader);

        Texture2D glowTexture = d.GetModelTextureGlowMask(id);
        if(glowTexture)
        {
            m.mainTexture = glowTexture;
        }

        // modelGlowColor is expected as four comma-separated floats parsed with the invariant
        // culture, so "1,0.5,0,1" gives Color(1, 0.5, 0, 1) regardless of device locale.
        string[] s = Util.Split(d.modelGlowColor, new[] { "," });
        if(s.Length == 4)
        {
            Color modelGlowColor = new Color((float)Convert.ToDouble(s[0], CultureInfo.InvariantCulture), (float)Convert.ToDouble(s[1], CultureInfo.InvariantCulture), (float)Convert.ToDouble(s[2], CultureInfo.InvariantCulture), (float)Convert.ToDouble(s[3], CultureInfo.InvariantCulture));
            m.SetColor("_Color", modelGlowColor);
            
            // The shop light takes the colour, so with several glowing renderers the last parsed
            // colour is the one that stays.
            _shaderHelperShopScreen.light02.light.color = modelGlowColor;
        }
        else
        {
            Debug.LogWarning("Wrong color defined (" + d.modelGlowColor + ") for weapon " + d.modelPath);
        }
        m.SetFloat("_GlowIntensity", 0f);
        m.SetFloat("_AlphaIntensity", 0f);
        Singleton.visual.AddMaterial(r, m);
        _glowMaterials.Add(m);
    }

    /// <summary>
    /// Loads the weapon model, moves its "weapon1" and "weapon2" children under the extender with
    /// their own shop position, angle, texture index 0 or 1 and optional glow, then destroys the
    /// loaded root.
    /// </summary>
    public void AddModel(WeaponData data, Transform extender) 
    {
        if(data != null) 
        {
            GameObject weaponModel = Util.CreateGameObjectFromResourcesOrBundles("Assets/Weapons/Models/Bundles", data.modelPath);
            foreach (var r in weaponModel.GetComponentsInChildren<MeshRenderer>(true))
            {
                r.useLightProbes = true;
            }
            
            GameObject weapon1 = Util.FindChildInHierarchy(weaponModel, "weapon1");
            GameObject weapon2 = Util.FindChildInHierarchy(weaponModel, "weapon2");

            // An empty position or angle string means a zero vector.
            Vector3 positionInShop1 = data.shopScreenOnListPos1 != string.Empty ? Util.StringToVector(data.shopScreenOnListPos1) : Vector3.zero;
            Vector3 rotationInShop1 = data.shopScreenAngle1  != string.Empty ? Util.StringToVector(data.shopScreenAngle1) : Vector3.zero;
            Vector3 positionInShop2 = data.shopScreenOnListPos2 != string.Empty ? Util.StringToVector(data.shopScreenOnListPos2) : Vector3.zero;
            Vector3 rotationInShop2 = data.shopScreenAngle2 != string.Empty ?  Util.StringToVector(data.shopScreenAngle2) : Vector3.zero;

            if(weapon1 != null) 
            {
                Util.SetParentAndReset(weapon1.transform, extender);
                Util.SetAngle(weapon1.transform, rotationInShop1.x, rotationInShop1.y, rotationInShop1.z);
                Util.SetLocalX(weapon1.transform, positionInShop1.x);
                Util.SetLocalY(weapon1.transform, positionInShop1.y);
                Util.SetLocalZ(weapon1.transform, positionInShop1.z);

                MeshRenderer[] renderers = weapon1.GetComponentsInChildren<MeshRenderer>();
                foreach(MeshRenderer r in renderers) 
                {
                    Texture2D mainTexure = data.GetModelTexture(0);
                    if(mainTexure)
                    {
                        r.material.mainTexture = mainTexure;
                    }
                }

                if(data.isModelWithGlowMask)
                {
                    foreach(MeshRenderer mr in weapon1.GetComponentsInChildren<MeshRenderer>())
                    {
                        AddGlowShader(0, mr, data);
                    }
                }
            }
            if(weapon2 != null) 
            {
                Util.SetParentAndReset(weapon2.transform, extender);
                Util.SetAngle(weapon2.transform, rotationInShop2.x, rotationInShop2.y, rotationInShop2.z);
                Util.SetLocalX(weapon2.transform, positionInShop2.x);
                Util.SetLocalY(weapon2.transform, positionInShop2.y);
                Util.SetLocalZ(weapon2.transform, positionInShop2.z);

                MeshRenderer[] renderers = weapon2.GetComponentsInChildren<MeshRenderer>();
                foreach(MeshRenderer r in renderers) 
                {
                    Texture2D mainTexure = data.GetModelTexture(1);
                    if(mainTexure)
                    {
                        r.material.mainTexture = mainTexure;
                    }
                }

                if(data.isModelWithGlowMask)
                {
                    foreach(MeshRenderer mr in weapon2.GetComponentsInChildren<MeshRenderer>())
                    {
                        AddGlowShader(1, mr, data);
                    }
                }
            }
            // Only the loaded root and whatever is still under it are destroyed; weapon1 and
            // weapon2 survive because they were reparented to the extender first.
            Destroy(weaponModel);
        }
    }

    /// <summary>
    /// Places the costume's home model under the extender at its shop position and angle, with glow
    /// and alpha zeroed on every renderer.
    /// </summary>
    public void AddModel(CostumeData data, Transform extender) 
    {
        if(data != null) 
        {
            Transform costumeModelTransform = data.CreateHomeModel().transform;

            Vector3 positionInShop = data.shopScreenPos != string.Empty ? Util.StringToVector(data.shopScreenPos) : Vector3.zero;
            Vector3 rotationInShop = data.shopScreenAngle  != string.Empty ? Util.StringToVector(data.shopScreenAngle) : Vector3.zero;

            costumeModelTransform.SetParentAndReset(extender);
            costumeModelTransform.transform.SetAngle(rotationInShop.x, rotationInShop.y, rotationInShop.z);
            costumeModelTransform.transform.SetLocalX(positionInShop.x);
            costumeModelTransform.transform.SetLocalY(positionInShop.y);
            costumeModelTransform.transform.SetLocalZ(positionInShop.z);
            foreach(MeshRenderer r in costumeModelTransform.GetComponentsInChildren<MeshRenderer>())
            {
                // Reading r.material gives each renderer its own material instance, so zeroing
                // here does not change shared materials.
                r.material.SetFloat("_GlowIntensity", 0);
                r.material.SetFloat("_AlphaIntensity", 0);
            }
        }
    }
    
    /// <summary>
    /// The rotation is always parsed from modelRot, while an empty position or scale falls back to
    /// zero or one.
    /// </summary>
    public void AddModel(ConsumableShopItem item, Transform extender)
    {
        if(item != null)
        {
            GameObject itemModel = Util.CreateGameObject(item.model);
            foreach(MeshRenderer r in itemModel.GetComponentsInChildren<MeshRenderer>(true))
            {
                r.useLightProbes = true;
            }

            Vector3 modelRot      = Util.StringToVector(item.modelRot);
            Vector3 modelPosInPack = !string.IsNullOrEmpty(item.modelPosInPack) ? Util.StringToVector(item.modelPosInPack) : Vector3.zero;
            Vector3 modelScaleInPack = !string.IsNullOrEmpty(item.modelScaleInPack) ? Util.StringToVector(item.modelScaleInPack) : Vector3.one;
            
            itemModel.transform.SetParentAndReset(extender);
            itemModel.transform.SetAngle(modelRot.x, modelRot.y, modelRot.z);
            itemModel.transform.localPosition = modelPosInPack;
            itemModel.transform.localScale = modelScaleInPack;
            
            if(!string.IsNullOrEmpty(item.modelColor))
            {
                foreach (Renderer renderer in itemModel.GetComponentsInChildren<Renderer>(true))
                {
                    foreach (Material material in renderer.materials)
                    {
                        // Only materials using this shop shader are tinted; other materials on the
                        // model keep their colour.
                        if (material.shader.name == "CKZ2/Shop Screen Consumable")
                        {
                            material.SetColor("_Color", Util.RGBAFromString(item.modelColor));
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds an empty tile only to widen the scroll bounds. It is not added to _shaderHelpers, so it
    /// never affects shading or the centred-item id.
    /// </summary>
    private void AddZeroExtender(Vector3 pos)
    {
        NUIElement extender = AttachElement<NUIElement>(null, _shopGrid);
        extender.name                       = "Extender";
        extender.cachedTransform.localPosition = pos;
        extender.gameObject.layer           = Const.LayerGui;

        UITexture extenderTexture = extender.gameObject.AddComponent<UITexture>();
        // The width is half of the local clip width minus one tile, for example (2000 - 200)/2 =
        // 900.
        extenderTexture.SetSize((_width/_shopGrid.transform.localScale.x - maskTextureSize)/2, maskTextureSize);
        
        _showedElements.Add(extender);
    }

    /// <summary>
    /// Removes every extender, padding included, and empties the item, helper, material and name
    /// lists.
    /// </summary>
    public void Clear()
    {
        _showedElements.ForEach(delegate(NUIElement e) { e.Remove(); });
        _showedElements.Clear();
        _shaderHelpers.Clear();
        _glowMaterials.Clear();
        _listItemsNames.Clear();
    }

    void Update()
    {
        // Autoscroll to last object if needed
        if(_endPlate != null && _scrollToEndPlate)
        {
            // Any drag momentum above 0.005 hands control to the user and stops the auto-scroll
            // for good.
            if (Mathf.Abs(_dragPanel.currentMomentum.x) > 0.005f)
            {
                _scrollToEndPlate = false;
            }
            else
            {
                // How far from end plate shader mask
                float screenPercentFromEnd = (_endPlate.localPosition.x*realMaskTextureWidth - _itemsClipPanel.clipRange.x)/_width;
                float curDistance = _endPlate.localPosition.x*realMaskTextureWidth;
                
                // Speed curve pivot 0 to 1
                float speedCurLambda = Interpolators.cubicOut(Mathf.Clamp01(Mathf.Abs(screenPercentFromEnd)*1.3f), 40f, scrollSpeed - 40f, 1);

                // The step direction is toward the end plate. deltaTime is capped at 0.1 s, so a
                // long frame at speed 300 moves at most 30, and the step is clamped to
                // ±curDistance.
                _dragPanel.MoveRelative(new Vector3(
                    Mathf.Clamp(-Mathf.Sign(screenPercentFromEnd) * Mathf.Min(Time.deltaTime, 0.1f) * speedCurLambda, - curDistance, curDistance),
                    0f, 0f));

                // Restrict object being pulled away by drag panel
                Vector3 movementOffset = _dragPanel.GetComponent<UIPanel>().CalculateConstrainOffset(_dragPanel.bounds.min, _dragPanel.bounds.max);
                // A nonzero constrain offset means the panel went past its bounds; that offset is
                // applied and the scroll stops.
                if (movementOffset.x != 0f)
                {
                    _dragPanel.MoveRelative(movementOffset);
                    _scrollToEndPlate = false;
                }

                // The scroll stops once the end plate is within 1% of the clip width.
                if (Mathf.Abs(screenPercentFromEnd) < 0.01f)
                {
                    _scrollToEndPlate = false;
                }
            }
        }
        
        
        // Shader changes

        int currentItemId = 0;
        // The item with the smallest clamped distance becomes centred; ties keep the earlier
        // index, and with all distances at 1 or more item 0 wins.
        float bestLerp = 1f;
        List<float> glows = new List<float>();

        for(int i = 0; i < _shaderHelpers.Count; ++i)
        {
            float distance = Mathf.Abs(transform.parent.position.x - _shaderHelpers[i].transform.position.x);
            // The distance is in world units and clamped to 0..1: 0 gives the max strengths and 1
            // or more gives the min. At 0.5 the default diffuse is Lerp(2, -1, 0.5) = 0.5.
            float lambda = Mathf.Clamp01(distance);
            _shaderHelpers[i].diffuseStrenght = Mathf.Lerp(maxDiffuseStrength, minDiffuseStrength, lambda);
            _shaderHelpers[i].rimStrenght = Mathf.Lerp(maxRimStrength, minRimStrength, lambda);
            
            if (bestLerp > lambda)
            {
                bestLerp = lambda;
                currentItemId = i;
            }
            // One glow value is added per active material, in helper order, building the flat list
            // given to glowCoefficient below.
            for(int j = 0; j < _shaderHelpers[i].activeMaterials; j++)
            {
                glows.Add(Mathf.Lerp(maxAlphaAdditive, minAlphaAdditive, lambda));
            }
        }

        // The label changes only when the centred item changes and has a name; the typing
        // animation replays on each change with non-empty text.
        if (itemNameLabel != null && currentItemId != _lastCentredItemId && currentItemId < _listItemsNames.Count)
        {
            _lastCentredItemId = currentItemId;
            
            itemNameLabel.text = _listItemsNames[_lastCentredItemId];

            if (!string.IsNullOrEmpty(itemNameLabel.text))
            {
                UIAnimation textAnim = itemNameLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(0.3f, 0.4f);
                textAnim.Play();
            }
        }

        _glowTime += Time.deltaTime;
        // sin(cos t + 2t) maps the pulse to 0..1. The Clamp01(t - 1) factor keeps it at zero for
        // the first second and fully on after two; at t = 1.5 the pulse is halved.
        _shaderHelperAlphaAdditive.glowIntensity = 0.5f * (1 + Mathf.Sin(
                                                    Mathf.Cos(_glowTime) + 2*_glowTime))
                                                    * Mathf.Clamp01(_glowTime - 1);
        _shaderHelperAlphaAdditive.alphaIntensity = Mathf.Clamp01(_glowTime - 1);
        _shaderHelperAlphaAdditive.glowCoefficient = glows;
    }
}
