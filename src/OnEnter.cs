/*
 * Reports Human colliders entering or leaving this trigger to components up the hierarchy, as
 * OnEnterArea and OnLeaveArea messages that carry the visitor and this area.
 */
using UnityEngine;

public class AreaVisitInfo
{
	public Character visitor;
	public GameObject area;

	public AreaVisitInfo(Character visitor_, GameObject area_)
	{
		visitor = visitor_;
		area = area_;
	}
}

public class OnEnter : MonoBehaviour
{
	void OnTriggerEnter(Collider collider)
	{
		Character visitor = collider.GetComponent<Human>();
		if(visitor)
			SendMessageUpwards("OnEnterArea", new AreaVisitInfo(visitor, gameObject));
	}

	void OnTriggerExit(Collider collider)
	{
		Character visitor = collider.GetComponent<Human>();
		if(visitor)
			SendMessageUpwards("OnLeaveArea", new AreaVisitInfo(visitor, gameObject), SendMessageOptions.DontRequireReceiver);
	}

	void OnActivate()
	{
	}
}
