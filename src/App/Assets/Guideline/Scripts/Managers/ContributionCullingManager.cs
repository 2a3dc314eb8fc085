/*
 * Disables each enabled renderer whose bounding sphere would cover fewer than
 * m_minScreenSizeInPixels pixels on the main camera's screen. LateUpdate compares the camera's
 * position, rotation and field of view with the values stored by the last RefreshCulling and
 * reruns it when any of them differs; RefreshCulling can also be called directly. The renderers it
 * disabled are kept in m_culledRenderers, so each refresh first restores exactly those before
 * testing again, and renderers disabled by other code are skipped and never re-enabled here.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hides the renderers whose size on screen is below a pixel threshold (contribution culling),
/// refreshed when the main camera moves or on demand.
/// </summary>
public class ContributionCullingManager : MonoBehaviour
{
    private static ContributionCullingManager m_instance;

    public float m_minScreenSizeInPixels = 2.0f;

    private readonly HashSet<Renderer> m_culledRenderers = new HashSet<Renderer>();
    private Vector3 m_lastCameraPosition;
    private Quaternion m_lastCameraRotation;
    private float m_lastCameraFov;

    public static ContributionCullingManager GetInstance()
    {
        return m_instance;
    }

    private void Awake()
    {
        if (m_instance != null)
        {
            Logger.LogError("Contribution culling manager must be a singleton!\n");
            Destroy(this);
            return;
        }
        m_instance = this;
    }

    private void OnDestroy()
    {
        if (m_instance == this)
        {
            m_instance = null;
        }
    }

    private void LateUpdate()
    {
        if (!CameraController.Exists() || CameraController.Main == null || CameraController.Main.Camera == null)
            return;

        Camera camera = CameraController.Main.Camera;
        Transform cameraTransform = camera.transform;
        if (cameraTransform.position != m_lastCameraPosition || cameraTransform.rotation != m_lastCameraRotation || camera.fieldOfView != m_lastCameraFov)
        {
            RefreshCulling();
        }
    }

    public void RefreshCulling()
    {
        if (!CameraController.Exists() || CameraController.Main == null || CameraController.Main.Camera == null)
            return;

        Camera camera = CameraController.Main.Camera;
        Transform cameraTransform = camera.transform;
        m_lastCameraPosition = cameraTransform.position;
        m_lastCameraRotation = cameraTransform.rotation;
        m_lastCameraFov = camera.fieldOfView;

        // give back the renderers culled by the last refresh, then cull again
        foreach (Renderer culledRenderer in m_culledRenderers)
        {
            if (culledRenderer != null)
                culledRenderer.enabled = true;
        }
        m_culledRenderers.Clear();

        // Pixels covered by one world unit at distance 1 (perspective) or at any distance
        // (orthographic). Example: pixelHeight 1080 and a 60 degree field of view give 1080 / (2 *
        // tan 30°) ≈ 935.
        float pixelsPerUnitAtUnitDistance = camera.orthographic
            ? camera.pixelHeight / (2.0f * camera.orthographicSize)
            : camera.pixelHeight / (2.0f * Mathf.Tan(0.5f * camera.fieldOfView * Mathf.Deg2Rad));

        Renderer[] renderers = FindObjectsOfType<Renderer>();
        for (int i = 0; i < renderers.Length; i++)
        {
            Renderer renderer = renderers[i];
            if (!renderer.enabled)
                continue;

            Bounds bounds = renderer.bounds;
            if (bounds.extents.sqrMagnitude <= Mathf.Epsilon)
                continue;

            // Diameter of the bounding sphere in pixels; for perspective it is then divided by the
            // depth along the view axis. Example: extents magnitude 0.01 at depth 10 with 935
            // gives 2 * 0.01 * 935 / 10 ≈ 1.87 px, under the default 2, so the renderer is
            // disabled.
            float screenSize = 2.0f * bounds.extents.magnitude * pixelsPerUnitAtUnitDistance;
            if (!camera.orthographic)
            {
                float distance = Vector3.Dot(bounds.center - cameraTransform.position, cameraTransform.forward);
                // Renderers behind the camera, or whose sphere reaches the camera, are never
                // culled, which also keeps the division away from zero or negative depth.
                if (distance <= bounds.extents.magnitude)
                    continue;

                screenSize /= distance;
            }

            if (screenSize < m_minScreenSizeInPixels)
            {
                renderer.enabled = false;
                m_culledRenderers.Add(renderer);
            }
        }
    }
}
