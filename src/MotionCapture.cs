using UnityEngine;

/// <summary>
/// Measures how its object moved over the last frame, so a hand-held thing can be let go with the
/// speed and spin the animation gave it.
/// </summary>
public class MotionCapture : MonoBehaviour
{
    Vector3 _lastPosition;
    Quaternion _lastRotation;
    Vector3 _velocity;
    Vector3 _angularVelocity;

    void Start()
    {
        _lastPosition = transform.position;
        _lastRotation = transform.rotation;
    }

    void LateUpdate()
    {
        float dt = Time.deltaTime;
        if (dt <= 0)
            return;

        _velocity = (transform.position - _lastPosition) / dt;

        // The turn since the last frame as axis and angle, in radians per second as a rigidbody
        // takes it.
        Quaternion delta = transform.rotation * Quaternion.Inverse(_lastRotation);
        if (delta.w < 0)
            delta = new Quaternion(-delta.x, -delta.y, -delta.z, -delta.w);
        float angle = 2 * Mathf.Acos(Mathf.Clamp(delta.w, -1, 1));
        float sin = Mathf.Sqrt(1 - delta.w * delta.w);
        _angularVelocity = sin > 0.0001f ? new Vector3(delta.x, delta.y, delta.z) / sin * angle / dt : Vector3.zero;

        _lastPosition = transform.position;
        _lastRotation = transform.rotation;
    }

    public Vector3 Velocity()
    {
        return _velocity;
    }

    public Vector3 AngularVelocity()
    {
        return _angularVelocity;
    }
}
