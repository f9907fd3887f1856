/*
 * Temporarily takes over the scene camera's object to look at a given character. Run adds this
 * component there, Init disables Scene.Camera, and each LateUpdate aims at the character's eyes.
 * It destroys itself once Scene.Camera is re-enabled, the character is gone or dead, or Finish is
 * called. OnDestroy then re-enables Scene.Camera and resets its post-enable damping so control
 * eases back.
 */
using UnityEngine;

public class KillCamera : MonoBehaviour
{
	private Camera _camera;
	private Character _character;

	private float _dt;

	public void Init(Character character)
	{
		_character = character;
		_camera = GetComponent<Camera>();
		Scene.Camera.enabled = false;
		camera.fieldOfView = 55;
	}

	void Update()
	{
		_dt = Time.unscaledDeltaTime;
	}
	
	void LateUpdate()
	{
		if(Scene.Camera.enabled || _character == null || _character.IsNotAlive())
		{
			Destroy(this);
			return;
		}

		Vector3 enemyToPlayer = (Scene.Player.transform.position - _character.transform.position).normalized;

		transform.position = Vector3.Lerp(transform.position, _character.transform.position + enemyToPlayer*0f + Vector3.up*0, _dt*0f);
		transform.LookAt(_character.Eyes());
	}

	void OnDestroy()
	{
		if(Scene.Exists())
		{
			Scene.Camera.enabled = true;
			Scene.Camera.ResetOnEnableDamping();
		}
	}

	public void Finish(float time)
	{
		gameObject.AddComponent<RTMiniScript>().Charge(time, null, null, null, s => Finish());
	}

	public void Finish()
	{
		Destroy(this);
	}

	public static KillCamera Run(Character character)
	{
		if(character == null)
		{
			return null;
		}

		KillCamera killCamera = Scene.Camera.gameObject.AddComponent<KillCamera>();
		killCamera.Init(character);
		return killCamera;
	}
}
