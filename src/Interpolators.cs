using UnityEngine;

/// <summary>
/// Easing curves. Ease maps progress 0..1 to eased progress; the named functions take Penner's
/// arguments: time, start value, change and duration.
/// </summary>
public static class Interpolators
{
	public enum EasingType
	{
		Linear,
		SinusoidalOut,
		QuinticOut,
		ExponentialIn,
		ExponentialOut,
		BackIn
	}

	public static float Ease(EasingType type, float t)
	{
		t = Mathf.Clamp01(t);
		switch (type)
		{
			case EasingType.SinusoidalOut: return Mathf.Sin(t * Mathf.PI / 2f);
			case EasingType.QuinticOut: { float u = t - 1f; return u * u * u * u * u + 1f; }
			case EasingType.ExponentialIn: return t == 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
			case EasingType.ExponentialOut: return t == 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
			case EasingType.BackIn: { const float s = 1.70158f; return t * t * ((s + 1f) * t - s); }
			default: return t;
		}
	}

	public static float cubicOut(float t, float b, float c, float d)
	{
		t = t / d - 1f;
		return c * (t * t * t + 1f) + b;
	}
}
