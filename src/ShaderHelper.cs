/*
 * Gathers the renderer materials on this object and its children, inactive ones included, whose
 * shader name is in the subclass's shaderNames, so that subclasses can update them each frame.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class ShaderHelper : MonoBehaviour {

	protected abstract string[] shaderNames { get; }

	protected List<Material> _materials = new List<Material>();
	
	protected virtual void Start() {
		RefreshMaterialsList();
	}

	public void RefreshMaterialsList() {
		_materials.Clear();
		Renderer[] rs = GetComponentsInChildren<Renderer>(true);
		foreach (Renderer r in rs) {
			foreach (Material m in r.materials) {
				if (shaderNames.Contains(m.shader.name)) {
					_materials.Add(m);
				}
			}
		}
	}
}
