/*
 * Read-only camera position, rotation, horizontal field of view and near clip.
 */
using UnityEngine;

public interface ICameraBase
{
    public Vector3 Translate { get; }
    public Vector3 Rotate { get; }
    public float HFov { get; }
    public float NearClipPlane { get; }
}
