using UnityEngine;

/// <summary>
/// A cover of the player: the camera looks along its constraint direction and may turn only between
/// the yaw limits around it.
/// </summary>
public class PlayerCover : Cover
{
    public bool missionStartsHere;
    // Degrees the reference direction is turned from the outside's forward.
    public float angleConstraintDirection;
    public float angleYFrom = -60f;
    public float angleYTo = 60f;
    public float cameraMaxDistance = float.MaxValue;

    public Vector3 CameraForward()
    {
        return Quaternion.Euler(0, angleConstraintDirection, 0) * outside.forward;
    }

    // The yaw limits, relative to the camera's forward, or as world angles when absolute.
    public Vector2 GetAngleYConstraints(bool absolute = false)
    {
        Vector2 limits = new Vector2(angleYFrom, angleYTo);
        if (absolute)
        {
            float yaw = Quaternion.LookRotation(CameraForward()).eulerAngles.y;
            limits += new Vector2(yaw, yaw);
        }
        return limits;
    }
}
