using UnityEngine;

/// <summary>
/// Brings its object in from an offset to its own place: the local position it had when first set
/// up, so replaying it mid-way still ends there.
/// </summary>
public class UIAnimationMoveHere : UIAnimation
{
	public Vector2 offset;

	Vector3 _here;
	bool _hasHere;

	public UIAnimationMoveHere Setup(float x, float y, float delay, float duration, Interpolators.EasingType easing)
	{
		if (!_hasHere)
		{
			_here = transform.localPosition;
			_hasHere = true;
		}
		offset = new Vector2(x, y);
		SetTiming(delay, duration, easing);
		return this;
	}

	protected override void Sample(float t)
	{
		transform.localPosition = _here + (Vector3)(offset * (1f - t));
	}
}
