/*
 * Each frame sets the glow and alpha intensity on every collected additive material, optionally
 * scaled per material.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShaderHelperAlphaAdditive : ShaderHelper
{
    public float glowIntensity;
    public float alphaIntensity;
    public List<float> glowCoefficient;
    public bool isDifferentGlow; 
	
	protected override string[] shaderNames {
        get { return new[] { "CKZ2/Alpha Additive" }; }
	}
	
	void LateUpdate () {
		foreach (Material m in _materials) {
            // With isDifferentGlow set, the factor is the glowCoefficient entry at the material's
            // list index, and 1 otherwise; for example, coefficients {0.5} halve only the first
            // material.
            float k = isDifferentGlow ? (glowCoefficient != null && (_materials.IndexOf(m) < glowCoefficient.Count) ? glowCoefficient[_materials.IndexOf(m)] : 1) : 1;
            m.SetFloat("_GlowIntensity", glowIntensity * k);
            m.SetFloat("_AlphaIntensity", alphaIntensity * k);
		}
	}
}
