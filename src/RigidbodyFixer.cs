using UnityEngine;


// Fixes some problems with our overlapping physical colliders.
// Body parts, bullets and corpses fighting with each other produce sporadic jumps 
// because of Physics engine precission problems. 
public class RigidbodyFixer : MonoBehaviour {
	
	Rigidbody _rigidbody;
	float _originalDrag;
	float _originalAngularDrag;
	
	void Awake()
	{
		_rigidbody = GetComponent<Rigidbody>();
		_originalDrag = _rigidbody.drag;
		_originalAngularDrag = _rigidbody.angularDrag;
	}
	
	void OnCollisionEnter(Collision collisionInfo)
	{
		// Each contact doubles drag, so repeated contacts compound: 1, then 2, then 4.
		_rigidbody.angularDrag = _rigidbody.angularDrag * 2;
		_rigidbody.drag = _rigidbody.drag * 2;
	}
	
	private float AdvanceValue(float x, float dXdT, float xMin)
	{
		float xWithChanges = x + dXdT*Time.deltaTime;
		return (xWithChanges > xMin) ? xWithChanges : xMin;
	}
	
	void Update()
	{
		if(_rigidbody) 
		{
			// Drag decays by 2 per second and is clamped so it never falls below the values
			// captured in Awake.
			_rigidbody.drag = AdvanceValue(_rigidbody.drag, -2.0f, _originalDrag);
			_rigidbody.angularDrag  = AdvanceValue(_rigidbody.angularDrag, -2.0f, _originalAngularDrag);
		}
		else
		{
			// Only this component is removed. The GameObject stays.
			Destroy(this);
		}
	}
}
