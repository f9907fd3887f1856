using UnityEngine;

/// <summary>
/// Drives the fill threshold of the breakthrough lock's shader, on its texture's material.
/// </summary>
public class UIAnimationShaderBTFill : UIAnimation
{
	public float thresholdFrom;
	public float thresholdTo = 1f;

	public float threshold { get; private set; }

	protected override void Sample(float t)
	{
		threshold = thresholdFrom + (thresholdTo - thresholdFrom) * t;
		UITexture texture = GetComponent<UITexture>();
		if (texture != null && texture.material != null) texture.material.SetFloat("_Threshold", threshold);
	}
}
