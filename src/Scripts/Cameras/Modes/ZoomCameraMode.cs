/// <summary>
/// Vertical mouse motion zooms the camera. If a point was hovered when the mode was enabled, the
/// camera moves toward that point. Otherwise it moves along the view direction by
/// m_noTargetZoomDistance per unit of motion. Toward a target, each step is a fraction of the
/// remaining distance, so movement slows as the camera gets close.
/// </summary>
[UnityEngine.AddComponentMenu("LORREDOR/Camera/Modes/Zoom camera mode")]
public class ZoomCameraMode : CameraMode
{
    public float m_zoomSensitivity = 0.1f;
    public float m_noTargetZoomDistance = 1.0f;

    private UnityEngine.Vector3 m_zoomTarget;
    private bool m_hasZoomTarget;

    public override void Enable()
    {
        base.Enable();

        PickInfo mouseHoveredPickInfo = ManipulationsManager.GetInstance().GetMouseHoverPickInfo();

        // The target is fixed when the mode is enabled; later hover changes do not move it.
        m_hasZoomTarget = mouseHoveredPickInfo.collider != null;

        if (m_hasZoomTarget)
        {
            m_zoomTarget = mouseHoveredPickInfo.pickPoint;
        }
    }

    protected override void Update()
    {
        float mouseDelta = UnityEngine.Input.GetAxis("Mouse Y");

        if (UnityEngine.Mathf.Abs(mouseDelta) <= UnityEngine.Mathf.Epsilon)
        {
            return;
        }

        UnityEngine.Vector3 cameraForward = m_transform.forward;

        if (!m_hasZoomTarget)
        {
            m_transform.Translate(mouseDelta * m_noTargetZoomDistance * cameraForward, UnityEngine.Space.World);
            return;
        }

        //drag up moves toward the zoom target, drag down moves away from it
        UnityEngine.Vector3 towardsTargetVector = m_zoomTarget - m_transform.position;
        UnityEngine.Vector3 zoomVector = mouseDelta * m_zoomSensitivity * towardsTargetVector;

        //never move past the near clip plane of the target
        if (UnityEngine.Vector3.Dot(towardsTargetVector - zoomVector - (m_cameraController.Camera.nearClipPlane * cameraForward), cameraForward) > 0.0f || mouseDelta < 0)
        {
            // Moving away (a negative delta) is allowed even when the near-plane test fails.
            m_transform.Translate(zoomVector, UnityEngine.Space.World);
        }
    }
}
