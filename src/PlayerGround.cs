/*
 * Sends trigger contacts from the assigned left or right foot collider to the Player found among
 * this object's parents; other colliders are ignored.
 */
using UnityEngine;

public class PlayerGround : MonoBehaviour
{
	public Collider LeftFoot;
	public Collider RightFoot;

	Player      _owner;

	void Start()
	{
		_owner = Util.FindComponentInParents<Player>(gameObject);
	}

	void OnTriggerEnter(Collider collider)
	{
		if (_owner)
		{
			if (collider == LeftFoot || collider == RightFoot)
			{
				_owner.OnFootstep(collider);
			}
		}
	}
}
