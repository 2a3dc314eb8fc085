/// <summary>
/// Camera mode whose per-frame update does nothing.
/// </summary>
[UnityEngine.AddComponentMenu("LORREDOR/Camera/Modes/Free camera mode")]
public class FreeCameraMode : CameraMode
{
    protected override void Update()
    {

    }
}
