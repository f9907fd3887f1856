using UnityEngine;

/// <summary>
/// The marker that floats above a mission's objective (see Task), bobbing up and down so that it
/// catches the eye.
/// </summary>
public class HintArrow : MonoBehaviour
{
	public float height = 2f;
	public float amplitude = 0.2f;
	public float period = 1f;

	public static HintArrow Create(GameObject target)
	{
		GameObject go = Util.CreateGameObject("HintArrow");
		Util.SetParentAndReset(go.transform, target.transform);
		return go.GetOrAddComponent<HintArrow>();
	}

	void Update()
	{
		float bob = amplitude * Mathf.Sin(2f * Mathf.PI * Time.time / period);
		transform.localPosition = Vector3.up * (height + bob);
	}
}
