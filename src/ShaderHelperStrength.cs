/*
 * Each late frame, writes the inspector values into each material in the inherited _materials
 * list. The diffuse value also drives _ProbeStrength and the rim strength also drives _RimPower,
 * and both time properties are fixed at 1.
 */
using UnityEngine;

public class ShaderHelperStrength : ShaderHelper {
 protected override string[] shaderNames => new string[] {
  "CKZ2/Shop Screen Weapon",
  "CKZ2/Shop Screen Consumable",
  "CKZ2/Bumped Specular with LightProbes - CG - ver2",
  "CKZ2/Bumped Specular with LightProbes - CG - ver3 (full rim)"
 };
 public float diffuseStrenght = 1.5f;
 public float rimStrenght = 4f;
 public float rimIntensity = 0.2f;
 /// <summary>
 /// Returns zero while _materials is null.
 /// </summary>
 public int activeMaterials {
  get { return _materials != null ? _materials.Count : 0; }
 }
 private void LateUpdate() {
  foreach (Material material in _materials) {
   material.SetFloat("_DiffuseStrenght", this.diffuseStrenght);
   material.SetFloat("_RimStrenght", this.rimStrenght);
   material.SetFloat("_ProbeStrength", this.diffuseStrenght);
   material.SetFloat("_RimPower", this.rimStrenght);
   material.SetFloat("_RimIntensity", this.rimIntensity);
   material.SetFloat("_Time0", 1f);
   material.SetFloat("_Time1", 1f);
  }
 }
}
