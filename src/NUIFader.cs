using UnityEngine;

/// <summary>
/// The screen fade after a level load: fadeProgress runs from 0 (black) to 1 (clear) in real time.
/// </summary>
public class NUIFader : MonoBehaviour
{
	public float fadeDuration = 0.5f;

	public float fadeProgress { get; private set; }

	public void FadeIn()
	{
		fadeProgress = 0f;
	}

	void Update()
	{
		if (fadeProgress < 1f) fadeProgress = Mathf.Min(1f, fadeProgress + Time.unscaledDeltaTime / fadeDuration);
	}
}
