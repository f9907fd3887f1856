using UnityEngine;

/// <summary>
/// Draws a widget with another material's shader, e.g. the top menu's backgrounds with the
/// distortion effect.
/// </summary>
public static class NUIChangeShader
{
	public static void Apply(UIWidget widget, Material material)
	{
		if (material != null) widget.material = material;
	}
}
