/*
 * Extends a position and rotation waypoint with a name, field of view and near clip plane, and
 * exposes them through ICameraBase.
 */
using UnityEngine;

[System.Serializable]
public class CameraWayPoint : WayPoint, ICameraBase
{
    public string name;
    public float fov;
    public float nearClipPlane;
    private Vector3? _target;

    public CameraWayPoint(string name, Vector3 position, Quaternion rotation, float fov, float nearClipPlane) : base(position, rotation)
    {
        this.name = name;
        this.fov = fov;
        this.nearClipPlane = nearClipPlane;
    }

    public CameraWayPoint(string name, Vector3 position, Quaternion rotation, float fov, float nearClipPlane, Vector3 target) : this(name, position, rotation, fov, nearClipPlane)
    {
        _target = target;
    }

    public Vector3 Translate => position;

    public Vector3 Rotate => rotation.eulerAngles;

    public float HFov => fov;

    public float NearClipPlane => nearClipPlane;

    /// <summary>
    /// Without an explicit target, the point one unit ahead along the rotated forward axis is used;
    /// identity rotation at (0,0,0) gives (0,0,1).
    /// </summary>
    public Vector3 Target => _target.HasValue ? _target.Value : (position + rotation * Vector3.forward);
}
