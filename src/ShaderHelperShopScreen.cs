/*
 * Drives the weapon and consumable shop-screen materials. Each LateUpdate copies the inspector
 * strength and power values, plus the direction, color and intensity of two scene lights, into
 * every collected material. SetTime and SetColor push their values on demand.
 */
using UnityEngine;

public class ShaderHelperShopScreen : ShaderHelper
{
	public Light light01;
	public Light light02;

	public float diffuseStrenght = 1.5f;
	
	public float rimStrenght = 4f;
	public float rimPower = 10f;
	
	public float specularStrenght = 2f;
	public float specularPower = 30f;
	
	public float environmentStrenght = 2f;
	
	protected override string[] shaderNames {
		get { return new[] { "CKZ2/Shop Screen Weapon",  "CKZ2/Shop Screen Consumable" }; }
	}
	
	void LateUpdate () {
		// Light values are read once before the loop, so every material gets the same frame's
		// lighting; both light fields must be assigned.
		Vector3 dir1 = light01.transform.forward;
		Color light1Color = light01.light.color;
		float light1Intensity = light01.intensity;
		
		Vector3 dir2 = light02.transform.forward;
		Color light2Color = light02.light.color;
		float light2Intensity = light02.intensity;

		foreach (Material m in _materials) {
			m.SetFloat("_DiffuseStrenght", diffuseStrenght);
			
			m.SetFloat("_RimStrenght", rimStrenght);
			m.SetFloat("_RimPower", rimPower);

			m.SetFloat("_SpecularStrenght", specularStrenght);
			m.SetFloat("_SpecularPower", specularPower);
			
			m.SetFloat("_EnvStrenght", environmentStrenght);
				
			// w is 0, so the shader receives the light's forward axis as a direction rather than a
			// position.
			m.SetVector("_LightDir1", new Vector4(dir1.x, dir1.y, dir1.z, 0f));
			m.SetColor("_LightColor1", light1Color);
			m.SetFloat("_LightIntensity1", light1Intensity);
				
			m.SetVector("_LightDir2", new Vector4(dir2.x, dir2.y, dir2.z, 0f));
			m.SetColor("_LightColor2", light2Color);
			m.SetFloat("_LightIntensity2", light2Intensity);
		}
	}

	public void SetTime(float time0, float time1) {
		foreach (Material m in _materials) {
			m.SetFloat("_Time0", time0);
			m.SetFloat("_Time1", time1);
		}
	}

	public void SetColor(Color c) {
		_materials.ForEach(m => m.SetColor("_Color", c));
	}
}
