using UnityEngine;

/// <summary>
/// The company logo of the shop's welcome block: a small model seen by its own camera, with smoke
/// behind it. PlayRotation spins it rotatesCount full turns at rotateAnimSpeed turns a second, easing
/// out at the end, and starts over while rotaionLoop is set.
/// </summary>
public class LogoOCP : MonoBehaviour
{
	public Camera logoCamera;
	public Transform logo;
	public GameObject smoke;

	public float rotateAnimSpeed = 1f;
	public int rotatesCount = 1;
	public bool rotaionLoop;

	Quaternion _baseRotation;
	bool _rotating;
	float _time;

	void Awake()
	{
		_baseRotation = logo.localRotation;
	}

	// Puts the logo in front of its camera: x and y across the view, z away from it.
	public void SetLogoPos(float x, float y, float z)
	{
		logo.position = logoCamera.transform.TransformPoint(new Vector3(x, y, z));
	}

	public void ToggleSmoke(bool on)
	{
		smoke.SetActive(on);
	}

	public void PlayRotation()
	{
		_time = 0f;
		_rotating = true;
	}

	void Update()
	{
		if (!_rotating) return;

		_time += Time.unscaledDeltaTime;
		float duration = rotateAnimSpeed > 0f ? rotatesCount / rotateAnimSpeed : 0f;
		float t = duration > 0f ? Mathf.Clamp01(_time / duration) : 1f;
		float angle = 360f * rotatesCount * Interpolators.Ease(Interpolators.EasingType.SinusoidalOut, t);
		logo.localRotation = _baseRotation * Quaternion.AngleAxis(angle, Vector3.up);

		if (t >= 1f)
		{
			_time = 0f;
			_rotating = rotaionLoop;
		}
	}
}
