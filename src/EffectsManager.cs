using System.Collections.Generic;
using UnityEngine;
using Zenmetor.SoundManager;

/// <summary>
/// The level's hit effects and one-shot sounds (Scene.EffectsManager). Sounds are looked up once by
/// name and kept for the level; an effect is its prefab placed at the hit and removed when it has
/// played.
/// </summary>
public class EffectsManager : MonoBehaviourExt
{
	const float EffectLifetime = 1f;

	readonly Dictionary<string, ISoundEffect> _sounds = new Dictionary<string, ISoundEffect>();

	void Awake()
	{
		LogTo("Mission.Effects");
	}

	void OnDestroy()
	{
		foreach (ISoundEffect sound in _sounds.Values)
			if (sound != null)
				sound.Dispose();
		_sounds.Clear();
	}

	public void PlayCachedSound(string name, Vector3 position)
	{
		ISoundEffect sound;
		if (!_sounds.TryGetValue(name, out sound))
			_sounds[name] = sound = SoundManager.Instance.GetEffect(name);
		if (sound != null)
			sound.Play(position);
	}

	// A bullet's hit: blood and a body sound on a character, sparks and a ricochet elsewhere.
	public void OnHit(Character character, Collider collider, Vector3 point, Vector3 normal, Vector3 velocity, bool silent, HitInfo info, Weapon weapon)
	{
		bool body = character && !character.IsRobot();
		Spawn(body ? "Effects/HitBlood" : "Effects/HitSparks", point, normal);
		if (!silent)
			PlayCachedSound(body ? "hit_body" : "hit_surface", point);
	}

	public void OnChargedHit(Vector3 point, Vector3 normal)
	{
		Spawn("Effects/ChargedHit", point, normal);
	}

	// A body thrown off (e.g. a dropped weapon) stays for its lifetime, then goes.
	public void Kill(Rigidbody body, float lifetime)
	{
		Destroy(body.gameObject, lifetime);
	}

	void Spawn(string prefab, Vector3 point, Vector3 normal)
	{
		GameObject effect = Util.CreateGameObject(prefab);
		if (effect == null)
			return;
		effect.transform.position = point;
		effect.transform.rotation = Quaternion.LookRotation(normal);
		effect.transform.SetParent(transform, true);
		Destroy(effect, EffectLifetime);
	}
}
