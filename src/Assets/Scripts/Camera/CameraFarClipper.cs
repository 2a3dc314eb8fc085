using UnityEngine;

/// <summary>
/// Screen covering object child of the camera, kept just beyond the near clip plane:
/// it hides the scene behind it until it is deactivated (end of the scene loading).
/// </summary>
public class CameraFarClipper : MonoBehaviour
{
    public float m_nearClipPlaneOffset = 0.001f;
    public float m_thickness = 0.001f;

    private Camera m_camera;

    private void Awake()
    {
        m_camera = GetComponentInParent<Camera>();
    }

    private void LateUpdate()
    {
        if (m_camera == null)
            return;

        float distance = m_camera.nearClipPlane + m_nearClipPlaneOffset;
        // Frame height at the clip distance. Perspective uses 2·d·tan(fov/2), e.g. near 0.3 +
        // offset 0.001 = 0.301 at 60° gives 2 · 0.301 · 0.577 ≈ 0.348. Orthographic ignores
        // distance.
        float height = m_camera.orthographic
            ? 2.0f * m_camera.orthographicSize
            : 2.0f * distance * Mathf.Tan(0.5f * m_camera.fieldOfView * Mathf.Deg2Rad);

        transform.position = m_camera.transform.position + distance * m_camera.transform.forward;
        transform.rotation = m_camera.transform.rotation;
        // Width is height times aspect, so the quad exactly fills the view at that depth.
        transform.localScale = new Vector3(height * m_camera.aspect, height, m_thickness);
    }
}
