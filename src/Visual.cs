/*
 * Visual helper component. Awake loads outline and force-field materials, a dissolve shader and a
 * noise texture once from Resources. Outlines are added as extra material instances on every
 * renderer in an object's hierarchy and are later found and removed by material name. A global
 * colour-correction effect is switched through shader keywords and a _CCFactor that Update fades
 * by real time, and the player's grid colour follows the same factor. Static helpers create,
 * update and destroy laser sights built from a LineRenderer and an optional LensFlare.
 */
using UnityEngine;
using System.Collections.Generic;

public class Visual : MonoBehaviourExt
{
	/// <summary>
	/// Components of one laser sight; CreateLaser leaves barrel unset, so it must be assigned
	/// before UpdateLaser is called with show set to true.
	/// </summary>
	public class Laser
	{
		public LineRenderer		renderer;
		public LensFlare		flare;
		public Color			color;
		public Transform		barrel;
	};

    const float                 CCFadeInTime = 1f;
    const float                 CCFadeOutTime = 0.5f;
    /// <summary>
    /// The powers reshape the linear factor: at 0.5 the shader gets 0.5^1.5 ≈ 0.35 and the grid
    /// gets 0.5^6 ≈ 0.016, so the grid colour shifts mostly near the end.
    /// </summary>
    const float                 CCFactorPower = 1.5f;
    const float                 GridFactorPower = 6f;
    readonly Color              GridColor0 = Color.black;
    readonly Color              GridColor1 = Util.ColorFromBytes(255, 144, 0, 255);

    /// <summary>
    /// Templates for outline instances; their names are what HasMaterial and ForEachMaterial match
    /// against.
    /// </summary>
    Material                    _outlineZAlways = null;
    Material                    _outlineZGreater = null;
    Material                    _blueForceField = null;
    Material                    _redForceField = null;
    Shader                      _characterDissolveShader = null;
    Texture2D                   _noiseTexture = null;

    /// <summary>
    /// _ccEnabled picks the fade direction, _ccFactor runs from 0 to 1, and _ccRealTime0 is the
    /// real time at which the factor was last advanced.
    /// </summary>
    bool                        _ccEnabled = false;
    float                       _ccFactor = 0;
    float                       _ccRealTime0 = -1;
    /// <summary>
    /// Ramps are cached per name, including a null from a failed load, so a bad name is not loaded
    /// again.
    /// </summary>
    Dictionary<string, Texture2D> _ccRampCache = new Dictionary<string, Texture2D>();

	void Awake()
	{
        LogTo("Other.Visual");

        _outlineZAlways = Resources.Load("RedOutline", typeof(UnityEngine.Material)) as UnityEngine.Material;
        _outlineZGreater = Resources.Load("YellowOutline", typeof(UnityEngine.Material)) as UnityEngine.Material;
        _blueForceField = Resources.Load("BlueForceField", typeof(UnityEngine.Material)) as UnityEngine.Material;
        _redForceField = Resources.Load("RedForceField", typeof(UnityEngine.Material)) as UnityEngine.Material;
        _characterDissolveShader = Resources.Load("Shaders/CKZ2-Bump-Specular-BRDF-ColorMask-TransparentNoise-CG-Android", typeof(UnityEngine.Shader)) as UnityEngine.Shader;
        _noiseTexture = Resources.Load("Noise01", typeof(Texture2D)) as Texture2D;

        // A non-fading disable runs a forced update that switches the keywords to off, so the
        // object starts without colour correction.
        DisableColorCorrection(false);
    }

	void Start()
	{
	}
	
	void Update()
	{
        // Without the force flag this does nothing once correction is disabled and the factor has
        // reached 0.
        UpdateColorCorrection(false);
    }
	
    void OnDestroy()
    {
        // Global keywords outlive this component, so they are reset when it is destroyed.
        DisableColorCorrection(false);
    }

    public Material blueForceField
    {
        get { return _blueForceField; }
    }
    public Material redForceField
    {
        get { return _redForceField; }
    }
    public Shader characterDissolveShader
    {
        get { return _characterDissolveShader; }
    }
    public Texture2D noiseTexture
    {
        get { return _noiseTexture; }
    }

    /// <summary>
    /// Matches by name, not by reference, because ShowOutline adds renamed copies of the templates.
    /// </summary>
    public bool HasMaterial(Renderer r, Material m)
    {
        for (int i = 0; i < r.sharedMaterials.Length; i++)
            if (r.sharedMaterials[i] != null && r.sharedMaterials[i].name == m.name)
                return true;
        return false;
    }

    public void ForEachMaterial(Renderer r, Material m, System.Action<Material> callback)
    {
        // Like HasMaterial, this skips null slots.
        for (int i = 0; i < r.sharedMaterials.Length; i++)
            if (r.sharedMaterials[i] != null && r.sharedMaterials[i].name == m.name)
                callback(r.sharedMaterials[i]);
    }

    public void AddMaterial(Renderer r, Material m)
    {
        // The shared array is read, copied into an array one slot longer and assigned back, so two
        // slots become three with m last.
        Material[] materials = r.sharedMaterials;
        Material[] materials2 = new Material[materials.Length + 1];

        for (int i = 0; i < materials.Length; i++)
            materials2[i] = materials[i];
        materials2[materials2.Length - 1] = m;
        r.sharedMaterials = materials2;
    }

    /// <summary>
    /// Removes only the first slot whose name matches: [A, Outline, B, Outline] becomes [A, B,
    /// Outline]; the HasMaterial check ensures a match, so the shorter array fills exactly.
    /// </summary>
    public void RemoveMaterial(Renderer r, Material m)
    {
        if (!HasMaterial(r, m))
            return;
        Material[] materials = r.sharedMaterials;
		if(materials.Length > 0)
		{
        	Material[] materials2 = new Material[materials.Length - 1];
			int j = 0;
			bool found = false;
        	for (int i = 0; i < materials.Length; i++)
            	if (materials[i] == null || materials[i].name != m.name || found)				
				{
					materials2[j] = materials[i];
					j ++;
				}
				else if (found == false)
                	found = true; 
				
        	r.sharedMaterials = materials2;	
		}	
    }

    /// <summary>
    /// Each pass rescans and removes one copy, so n matching slots take n passes.
    /// </summary>
    public void RemoveMaterials(Renderer r, Material m)
    {
        while (HasMaterial(r, m))
            RemoveMaterial(r, m);
    }

    public void SetColorRamp(GameObject obj, Texture2D colorRamp)
    {
    }

    /// <summary>
    /// Always restarts the fade-in from 0, even in the middle of a fade, and resets the animation
    /// and distance uniforms.
    /// </summary>
    public void EnableColorCorrection(string colorRampName)
    {
        _ccEnabled = true;
        _ccFactor = 0;
        _ccRealTime0 = TimeControl.realTime;

        Shader.EnableKeyword("COLOR_CORRECTION_ON");
        Shader.DisableKeyword("COLOR_CORRECTION_OFF");
        Shader.SetGlobalFloat("_CCFactor", _ccFactor);
        Shader.SetGlobalFloat("_CCAnimation", 0.0f);
        Shader.SetGlobalFloat("_CCDistance", 0.0f);
      
        Texture2D colorRamp = null;
        if (!_ccRampCache.TryGetValue(colorRampName, out colorRamp))
        {
            colorRamp = Resources.Load(colorRampName, typeof(Texture2D)) as Texture2D;
            _ccRampCache.Add(colorRampName, colorRamp);
        }

        // A null ramp leaves the previously set global _ColorRamp in place.
        if (colorRamp != null)
            Shader.SetGlobalTexture("_ColorRamp", colorRamp);
        if (Scene.Exists() && Scene.Player)
        {
            Scene.Player.IsGridEnabled = true;
            // Black equals GridColor0, the grid colour at factor 0, so the grid fade starts from
            // it.
            Scene.Player.GridColor = Color.black;
        }
    }

    /// <summary>
    /// Fading out always starts from 1 and lets Update bring the factor to 0 over 0.5 seconds; the
    /// immediate path sets 0 and forces one update so the keywords switch off now.
    /// </summary>
    public void DisableColorCorrection(bool fadeOut)
    {
        if (fadeOut)
        {
            _ccEnabled = false;
            _ccFactor = 1.0f;
            _ccRealTime0 = TimeControl.realTime;
        }
        else
        {
            _ccEnabled = false;
            _ccFactor = 0.0f;
            _ccRealTime0 = TimeControl.realTime;
            UpdateColorCorrection(true);
        }
    }

    public void SetColorCorrectionAnimation(float animation)
    {
        Shader.SetGlobalFloat("_CCAnimation", animation);
    }

    public void SetColorCorrectionDistance(float distance)
    {
        Shader.SetGlobalFloat("_CCDistance", distance);
    }

    /// <summary>
    /// Each call advances by the real time since the last one, so the fade does not depend on frame
    /// rate: fading in with 0.25 second gaps gives 0.25, 0.5, 0.75 and 1, and fading out from 1
    /// after 0.1 seconds gives 0.8.
    /// </summary>
    void UpdateColorCorrection(bool forceFadeOutUpdate)
    {
        if (_ccEnabled)
        {
            float realTime = TimeControl.realTime;
            float dt = realTime - _ccRealTime0;
            _ccFactor = Mathf.Clamp01(_ccFactor + dt / CCFadeInTime);
            Shader.SetGlobalFloat("_CCFactor", Mathf.Pow(_ccFactor, CCFactorPower));
            if (Scene.Exists() && Scene.Player)
            {
                float t = Mathf.Pow(_ccFactor, GridFactorPower);
                Scene.Player.GridColor = GridColor0 * (1 - t) + GridColor1 * t;
            }
            _ccRealTime0 = realTime;
        }
        else if (_ccFactor > 0f || forceFadeOutUpdate)
        {
            float realTime = TimeControl.realTime;
            float dt = realTime - _ccRealTime0;
            _ccFactor = Mathf.Clamp01(_ccFactor - dt / CCFadeOutTime);
            Shader.SetGlobalFloat("_CCFactor", Mathf.Pow(_ccFactor, CCFactorPower));
            if (Scene.Exists() && Scene.Player)
            {
                float t = Mathf.Pow(_ccFactor, GridFactorPower);
                Scene.Player.GridColor = GridColor0 * (1 - t) + GridColor1 * t;
            }
            // Clamp01 lands exactly on 0 at the end of a fade-out, which is when the keywords
            // switch and the grid turns off.
            if (_ccFactor <= float.Epsilon)
            {
                _ccFactor = 0;
                Shader.DisableKeyword("COLOR_CORRECTION_ON");
                Shader.EnableKeyword("COLOR_CORRECTION_OFF");
                if (Scene.Exists() && Scene.Player)
                    Scene.Player.IsGridEnabled = false;
            }
            // Stamping the time limits the next step to the new interval only.
            _ccRealTime0 = realTime;
        }
    }


    /// <summary>
    /// Each call adds another material instance per renderer, so outlines stack until HideOverlays
    /// removes all of them.
    /// </summary>
    public void ShowOutline(GameObject obj, Color color, bool zAlways)
    {
        log.Debug(obj, "showing outline for '{0}'", obj.name);
        ShowOutlineInternal(obj, color, zAlways);
    }

    public void SetOutlineColor(GameObject obj, Color color)
    {
        log.Debug(obj, "setting outline color for '{0}'", obj.name);
        SetOutlineColorInternal(obj, color);
    }

    public void HideOverlays(GameObject obj)
    {
        log.Debug(obj, "hiding outline for '{0}'", obj.name);
        HideOutlineInternal(obj);
    }

	void ShowOutlineInternal(GameObject obj, Color color, bool zAlways)
	{
		// Inactive children are included; mesh renderers on the TransparentFX and Gui3d layers are
		// skipped here, while skinned ones are filtered only for TransparentFX, inside
		// ShowOutline.
		SkinnedMeshRenderer[] skinnedMeshes = obj.GetComponentsInChildren<SkinnedMeshRenderer>(true);
		
		foreach(SkinnedMeshRenderer skinnedMesh in skinnedMeshes)
			ShowOutline(skinnedMesh, color, zAlways);

		MeshRenderer[] meshes = obj.GetComponentsInChildren<MeshRenderer>(true);
		foreach (MeshRenderer mesh in meshes)
            if (mesh.gameObject.layer != Const.LayerTransparentFX && mesh.gameObject.layer != Const.LayerGui3d)
                ShowOutline(mesh, color, zAlways);
	}

    void SetOutlineColorInternal(GameObject obj, Color color)
	{
		SkinnedMeshRenderer[] skinnedMeshes = obj.GetComponentsInChildren<SkinnedMeshRenderer>(true);
		
		foreach(SkinnedMeshRenderer skinnedMesh in skinnedMeshes)
			SetOutlineColor(skinnedMesh, color);

		MeshRenderer[] meshes = obj.GetComponentsInChildren<MeshRenderer>(true);
        foreach (MeshRenderer mesh in meshes)
            if (mesh.gameObject.layer != Const.LayerTransparentFX && mesh.gameObject.layer != Const.LayerGui3d)
                SetOutlineColor(mesh, color);
	}

    void HideOutlineInternal(GameObject obj)
    {
        SkinnedMeshRenderer[] skinnedMeshes = obj.GetComponentsInChildren<SkinnedMeshRenderer>(true);

        foreach (SkinnedMeshRenderer skinnedMesh in skinnedMeshes)
            HideOutline(skinnedMesh);

        MeshRenderer[] meshes = obj.GetComponentsInChildren<MeshRenderer>(true);
        foreach (MeshRenderer mesh in meshes)
            if (mesh.gameObject.layer != Const.LayerTransparentFX && mesh.gameObject.layer != Const.LayerGui3d)
                HideOutline(mesh);
    }

    void ShowOutline(Renderer mesh, Color color, bool zAlways)
    {
        if (mesh.gameObject.layer == Const.LayerTransparentFX)
            return;

        // A per-renderer copy lets each outline have its own colour; the name is reset because
        // Instantiate appends (Clone), which would break name matching.
        Material mat = Instantiate(zAlways ? _outlineZAlways : _outlineZGreater) as Material;
        mat.name = zAlways ? _outlineZAlways.name : _outlineZGreater.name;
        mat.SetColor("_OutlineColor", color);

        AddMaterial(mesh, mat);
    }

    void SetOutlineColor(Renderer mesh, Color color)
    {
        if (mesh.gameObject.layer == Const.LayerTransparentFX)
            return;

        // Either outline variant may be present, so both are recoloured.
        System.Action<Material> SetColor = (Material m) =>
            {                
                m.SetColor("_OutlineColor", color);                
            };

        ForEachMaterial(mesh, _outlineZAlways, SetColor);
        ForEachMaterial(mesh, _outlineZGreater, SetColor);
    }

    void HideOutline(Renderer mesh)
    {
        // Unlike ShowOutline there is no layer check, so outlines are removed from every renderer.
        RemoveMaterials(mesh, _outlineZAlways);
        RemoveMaterials(mesh, _outlineZGreater);
    }

    
    
	public void ChangeMaterials<RendererType>(GameObject obj, int layerMask, string resourceName) where RendererType : Renderer
	{
		// The material is loaded on every call, and only active renderers are considered, since
		// GetComponentsInChildren is called without including inactive ones.
		Material material = Resources.Load(resourceName) as Material;
		
		RendererType[] meshes = obj.GetComponentsInChildren<RendererType>();
		foreach(RendererType mesh in meshes)
		{
			// check if renderer is from an object that has a layer that is
			// contained in the provided layer mask
			if((layerMask & (1 << mesh.gameObject.layer)) != 0)
			{
				// A renderer on layer 8 passes when bit 256 is set in the mask.
				mesh.material = material;
			}
		}
	}
	

	public static Laser CreateLaser(GameObject parent)
	{
		return CreateLaser(parent, Color.white, true);
	}

	public static Laser CreateLaser(GameObject parent, Color color, bool needFlare)
	{
		Laser	laser = new Laser();

        // The colour is boosted by 1.5, so white becomes (1.5, 1.5, 1.5, 1.5) before progress
        // scales it.
        laser.color = color * 1.5f;
		GameObject obj = Resources.Load("LaserSight") as GameObject;
		obj = Instantiate(obj) as GameObject;
		Util.SetParent(obj, parent);
		laser.renderer = obj.GetComponent<LineRenderer>();
		// With no vertices the line stays hidden until UpdateLaser shows it.
		laser.renderer.SetVertexCount(0);
		
		if (needFlare)
		{
            laser.flare = obj.GetComponent<LensFlare>();
            laser.flare.brightness = 0f;
		}
        else
        {
            laser.flare = null;
        }
        
        return laser;
    }

	public static void UpdateLaser(Laser laser, bool show, float progress, Vector3 to)
	{
		if (show == true)
		{
            float k = Mathf.Clamp(1.0f, 0.001f, 1.0f);
            float intensity = Mathf.Pow(k, 4);
			Transform barrel = laser.barrel;
			// The beam starts 0.0125 units against the barrel's right and forward axes, and the
			// flare uses the same offset.
			Vector3 offset = barrel.right * -0.0125f + barrel.forward * -0.0125f;
			Vector3 from = barrel.position + offset;
			Vector3 from2 = barrel.position - barrel.up * (barrel.position - to).magnitude;
			Vector3 to3 = from2 * (1 - intensity) + to * intensity;
			
		
			laser.renderer.SetVertexCount(2);
			laser.renderer.SetPosition(0, from);
			laser.renderer.SetPosition(1, to3);
			// Progress scales the colour, so 0 gives black and 1 gives the boosted colour.
			laser.renderer.material.SetColor("_Color", laser.color * progress);		
			if (laser.flare)
			{				
				float cosAngle = Vector3.Dot((from - to).normalized, Scene.Camera.transform.forward);
				// Brightness grows as the beam points more directly at the camera: a cosine of 1
				// gives 10, and a cosine of 0.8 gives about 3.3.
				laser.flare.brightness = 10f * Mathf.Pow(cosAngle, 5);
				laser.flare.transform.position = barrel.transform.position + offset;
				laser.flare.color = laser.color * progress;
			}			
		}
		else
		{
			// Guarded because DestroyLaser sets renderer to null.
			if (laser.renderer)
			{
				laser.renderer.SetVertexCount(0);
			}
			if (laser.flare)
			{
				laser.flare.brightness = 0f;
			}
		}
	}
	
	/// <summary>
	/// Only the two components are destroyed, not the LaserSight object; renderer is set to null so
	/// that later hide calls skip it.
	/// </summary>
	public static void DestroyLaser(Laser laser)
	{
		if (laser.flare)
		{
			Destroy(laser.flare);
		}
		if (laser.renderer)
		{
			Destroy(laser.renderer);
			laser.renderer = null;
		}
	}
}
