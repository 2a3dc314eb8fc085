/// <summary>
/// Orbits the camera around the surface point that was under the cursor when the mode was enabled.
/// Enable stores that center, the center-to-camera offset and the camera rotation. Each Update adds
/// mouse movement to total pitch and yaw angles, reapplies them to the stored rotation, and rotates
/// the stored offset by the same amounts to place the camera. Pitch is clamped so the view angle,
/// measured from looking straight down, stays between the two bounds.
/// </summary>
[UnityEngine.AddComponentMenu("LORREDOR/Camera/Modes/Orbit camera mode")]
public class OrbitCameraMode : CameraMode
{
    public float m_pitchSensitivity = 1.0f;
    public float m_yawSensitivity = 1.0f;

    public float m_pitchAngleLowerBound = 120.0f;
    public float m_pitchAngleUpperBound = 2.0f;

    private UnityEngine.Vector3 m_orbitWorldCenter = UnityEngine.Vector3.zero;
    private UnityEngine.Vector3 m_orbitCenterToCameraBasePosition = UnityEngine.Vector3.one;
    private UnityEngine.Quaternion m_cameraBaseRotation = UnityEngine.Quaternion.identity;
    private float m_pitchRotAngle = 0.0f;
    private float m_yawRotAngle = 0.0f;

    public override void Enable()
    {
        PickInfo mouseHoveredPickInfo = ManipulationsManager.GetInstance().GetMouseHoverPickInfo();

        // With no surface under the cursor nothing is stored, and base.Enable is not called.
        if (mouseHoveredPickInfo.collider != null)
        {
            m_orbitWorldCenter = mouseHoveredPickInfo.pickPoint;

            //orbit center to camera position
            m_orbitCenterToCameraBasePosition = m_transform.position - m_orbitWorldCenter;
            m_pitchRotAngle = 0;
            m_yawRotAngle = 0;
            m_cameraBaseRotation = m_transform.rotation;

            base.Enable();
        }
    }

    public override void Disable()
    {
        base.Disable();
    }

    protected override void Update()
    {
        if (m_orbitCenterToCameraBasePosition.sqrMagnitude <= UnityEngine.Mathf.Epsilon)
        {
            return; //avoiding orbiting camera around the center and taking infinity value
        }

        // Angles are totals since Enable, applied to the stored base rotation each frame rather
        // than added to the current one.
        m_yawRotAngle += m_yawSensitivity * UnityEngine.Input.GetAxis("Mouse X");
        m_pitchRotAngle += m_pitchSensitivity * UnityEngine.Input.GetAxis("Mouse Y");
        m_transform.rotation = m_cameraBaseRotation;

        float camAngleDeg = UnityEngine.Vector3.Angle(-m_transform.forward, UnityEngine.Vector3.up);

        // With defaults this keeps camAngleDeg minus m_pitchRotAngle inside 2 to 120. Example:
        // camAngleDeg 60 and pitch 70 give -10, so pitch becomes 58.
        if (camAngleDeg - m_pitchRotAngle <= m_pitchAngleUpperBound)
        {
            m_pitchRotAngle = camAngleDeg - m_pitchAngleUpperBound;
        }

        if (camAngleDeg - m_pitchRotAngle >= m_pitchAngleLowerBound)
        {
            m_pitchRotAngle = camAngleDeg - m_pitchAngleLowerBound;
        }

        m_transform.Rotate(m_transform.right, m_pitchRotAngle, UnityEngine.Space.World);
        m_transform.Rotate(UnityEngine.Vector3.up, m_yawRotAngle, UnityEngine.Space.World);

        UnityEngine.Quaternion pitchQuat = UnityEngine.Quaternion.AngleAxis(m_pitchRotAngle, m_transform.right);
        UnityEngine.Quaternion yawQuat = UnityEngine.Quaternion.AngleAxis(m_yawRotAngle, UnityEngine.Vector3.up);

        UnityEngine.Quaternion rotQuat = pitchQuat * yawQuat;

        // Rotates the stored offset by pitch then yaw, using q times v times the inverse of q on
        // the pure quaternion (x, y, z, 0), then adds the center.
        UnityEngine.Quaternion localQuat = new UnityEngine.Quaternion(
            m_orbitCenterToCameraBasePosition.x, m_orbitCenterToCameraBasePosition.y, m_orbitCenterToCameraBasePosition.z, 0.0f);

        localQuat = rotQuat * localQuat * UnityEngine.Quaternion.Inverse(rotQuat);

        UnityEngine.Vector3 adjOrbitCenterToCameraBasePosition = new UnityEngine.Vector3(localQuat.x, localQuat.y, localQuat.z);

        m_transform.position = adjOrbitCenterToCameraBasePosition + m_orbitWorldCenter;

        // The axis gizmo at the center is sized by the center's depth in front of the camera.
        float cameraAxisScale = UnityEngine.Vector3.Dot(
            m_orbitWorldCenter - m_transform.position, m_transform.forward) * (0.001f / m_cameraController.Camera.nearClipPlane);

        LORREDOR.Utils.DrawUtils.DrawAxis(m_orbitWorldCenter, cameraAxisScale, true, 0f);
    }
}
