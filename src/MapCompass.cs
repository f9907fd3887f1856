/*
 * Spins the object around its z axis at rotationSpeed degrees per second of game time, wrapped
 * into 0 to 360.
 */
using UnityEngine;

public class MapCompass : MonoBehaviour
{
	public float rotationSpeed = 1f;

	private void LateUpdate()
	{
		var euler = transform.eulerAngles;
		euler.z = Mathf.Repeat(Time.time * rotationSpeed, 360f);
		transform.eulerAngles = euler;
	}
}
