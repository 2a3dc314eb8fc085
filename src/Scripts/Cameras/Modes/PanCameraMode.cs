/// <summary>
/// Pans the camera so the surface point grabbed on Enable stays under the cursor.
/// </summary>
[UnityEngine.AddComponentMenu("LORREDOR/Camera/Modes/Pan camera mode")]
public class PanCameraMode : CameraMode
{
    private UnityEngine.Vector3 m_pickedPointWorldPos;
    private float m_pickedPointToCameraPlaneDist;

    private UnityEngine.Vector3 m_onPickCameraWorldPos;

    public override void Enable()
    {
        PickInfo mouseHoveredPickInfo = ManipulationsManager.GetInstance().GetMouseHoverPickInfo();

        if (mouseHoveredPickInfo.collider != null)
        {
            base.Enable();

            m_pickedPointWorldPos = mouseHoveredPickInfo.pickPoint;

            // Depth of the grabbed point along the view direction. Update keeps the cursor ray
            // meeting the plane at this depth.
            m_pickedPointToCameraPlaneDist = UnityEngine.Vector3.Dot(
                m_pickedPointWorldPos - m_transform.position, m_transform.forward);

            m_onPickCameraWorldPos = m_transform.position;
        }
    }

    protected override void Update()
    {
        UnityEngine.Vector3 mousePos = LORREDOR.UI.Interface.UIMainController.Instance.Cursor.MousePosition;
        mousePos.z = 10.0f; //any positive value works

        // Resets to the grab position first, so ScreenToWorldPoint casts the cursor ray from where
        // the camera was at grab time.
        m_transform.position = m_onPickCameraWorldPos;

        UnityEngine.Vector3 moveVec = m_cameraController.Camera.ScreenToWorldPoint(mousePos) - m_onPickCameraWorldPos;
        moveVec.Normalize();

        float innerProduct = UnityEngine.Vector3.Dot(m_transform.forward, moveVec);

        // Lengthens the ray until its forward part equals the stored depth, reaching the cursor's
        // point on that plane. Moving the camera back by that point's offset from the grabbed
        // point puts the grabbed point under the cursor.
        moveVec *= m_pickedPointToCameraPlaneDist / innerProduct;

        UnityEngine.Vector3 camOscilation = m_onPickCameraWorldPos + moveVec - m_pickedPointWorldPos;

        m_transform.position = m_onPickCameraWorldPos - camOscilation;
    }
}
