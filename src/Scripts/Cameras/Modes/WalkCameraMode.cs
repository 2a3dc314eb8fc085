/// <summary>
/// First-person walk control, run every frame. While the left mouse button is held, mouse motion
/// turns the camera. Arrow or WASD keys move it across the ground plane at m_walkSpeed units per
/// second. Yaw turns about the world up axis and pitch about the camera's own right axis, with
/// pitch clamped so the view stays within the angle bounds.
/// </summary>
[UnityEngine.AddComponentMenu("LORREDOR/Camera/Modes/Walk camera mode")]
public class WalkCameraMode : CameraMode
{
    public float m_walkSpeed = 2.0f;
    public float m_lookSensitivity = 1.0f;

    /// <summary>
    /// Both bounds are angles between the camera's forward vector and world up, in degrees. 10 is
    /// near straight up and 170 near straight down, so the "lower" bound holds the larger number.
    /// </summary>
    public float m_pitchAngleLowerBound = 170.0f;
    public float m_pitchAngleUpperBound = 10.0f;

    protected override void Update()
    {
        //look around while the left mouse button is held
        if (UnityEngine.Input.GetMouseButton(0))
        {
            float yaw = m_lookSensitivity * UnityEngine.Input.GetAxis("Mouse X");
            float pitch = -m_lookSensitivity * UnityEngine.Input.GetAxis("Mouse Y");

            float camAngleDeg = UnityEngine.Vector3.Angle(m_transform.forward, UnityEngine.Vector3.up);
            // Clamps the resulting angle, then turns it back into a delta. Example: at 15 degrees
            // with pitch -8, the target of 7 clamps to 10, so only -5 is applied.
            pitch = UnityEngine.Mathf.Clamp(camAngleDeg + pitch, m_pitchAngleUpperBound, m_pitchAngleLowerBound) - camAngleDeg;

            m_transform.Rotate(UnityEngine.Vector3.up, yaw, UnityEngine.Space.World);
            m_transform.Rotate(UnityEngine.Vector3.right, pitch, UnityEngine.Space.Self);
        }

        //walk on the horizontal plane with the arrow keys or WASD
        float forwardMove = 0.0f;
        float rightMove = 0.0f;

        if (UnityEngine.Input.GetKey(UnityEngine.KeyCode.UpArrow) || UnityEngine.Input.GetKey(UnityEngine.KeyCode.W))
            forwardMove += 1.0f;
        if (UnityEngine.Input.GetKey(UnityEngine.KeyCode.DownArrow) || UnityEngine.Input.GetKey(UnityEngine.KeyCode.S))
            forwardMove -= 1.0f;
        if (UnityEngine.Input.GetKey(UnityEngine.KeyCode.RightArrow) || UnityEngine.Input.GetKey(UnityEngine.KeyCode.D))
            rightMove += 1.0f;
        if (UnityEngine.Input.GetKey(UnityEngine.KeyCode.LeftArrow) || UnityEngine.Input.GetKey(UnityEngine.KeyCode.A))
            rightMove -= 1.0f;

        if (forwardMove == 0.0f && rightMove == 0.0f)
        {
            return;
        }

        UnityEngine.Vector3 forward = m_transform.forward;
        forward.y = 0.0f;
        forward.Normalize();

        UnityEngine.Vector3 right = m_transform.right;
        right.y = 0.0f;
        right.Normalize();

        UnityEngine.Vector3 move = forwardMove * forward + rightMove * right;
        // Normalizing the summed direction keeps diagonal movement at the same speed as straight
        // movement.
        m_transform.Translate(m_walkSpeed * UnityEngine.Time.deltaTime * move.normalized, UnityEngine.Space.World);
    }
}
