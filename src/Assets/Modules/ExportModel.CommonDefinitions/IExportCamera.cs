using UnityEngine;

/// <summary>
/// Wrapper class for location/settings of virtual camera in scene.
/// </summary>
public interface IExportCamera
{
    /// <summary>
    /// PNGExportModel serializes an instance of this as its mainCamera entry.
    /// </summary>
    Vector3 Translate { get; }
    Vector3 Rotate { get; }
    float HFov { get; }
    float NearClipPlane { get; }
}
