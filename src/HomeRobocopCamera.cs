using UnityEngine;

public class HomeRobocopCamera : MonoBehaviour
{
    private Transform _anchor;
	private Transform _lookAt;
	
	public float positionDamping = 10.0f;
    public float rotationDamping = 10.0f;

    void Awake()
    {
        _camera = GetComponent<Camera>();
    }

    private Camera _camera;

    public void Toggle(bool show)
    {
        _camera.enabled = show;
    }

	public void SetAnchor(Transform anchor, Transform lookAt) {
        _anchor = anchor;
        _lookAt = lookAt;
    }
    
	/// <summary>
	/// Lerping with deltaTime times damping eases the camera toward the anchor; with damping 10 at
	/// 60 fps each frame covers about a sixth of the remaining gap. Requires SetAnchor to have been
	/// called first.
	/// </summary>
	void Update ()
	{
        // Damp the position of the camera towards the anchor
	    transform.position = Vector3.Lerp(transform.position, _anchor.position, Time.deltaTime * positionDamping);
	    
        // Damp the rotation of the camera towards the anchor
	    transform.rotation = Quaternion.Lerp(transform.rotation, _anchor.rotation , Time.deltaTime * rotationDamping);
	}
}
