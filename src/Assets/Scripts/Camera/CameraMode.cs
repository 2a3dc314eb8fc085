using UnityEngine;

/// <summary>
/// Abstract base class used by CameraController.
/// Inherit from this class to add new modes to camera controllers
/// </summary>
public abstract class CameraMode : MonoBehaviour
{
    protected CameraController m_cameraController;

    protected Transform m_transform;

    public virtual void Enable()
    {
        // Unity calls Update only while enabled, so this switches the mode on.
        enabled = true;
    }
    public virtual void Disable()
    {
        enabled = false;
    }


    protected abstract void Update();
    protected virtual void Awake()
    {
        // CameraController must be on this GameObject; if missing, only an error is logged and the
        // field stays null.
        m_cameraController = GetComponent<CameraController>();

        if (m_cameraController == null) {
            Logger.LogError("Unable to find camera controller!\n");
        }

        m_transform = transform;
    }
}
