using UnityEngine;

/// <summary>
/// Materials for the interface's shader effects, loaded once and shared by every window.
/// </summary>
public class NUIEffectsManager
{
	public Material fontDistortion { get; private set; }

	public NUIEffectsManager()
	{
		fontDistortion = Resources.Load("UI/FontDistortion", typeof(Material)) as Material;
	}
}
