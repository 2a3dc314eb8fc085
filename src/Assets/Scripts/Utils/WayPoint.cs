/*
 * Holds a public position and rotation, both set by the constructor.
 */
using UnityEngine;

public class WayPoint
{
    public Vector3 position;
    public Quaternion rotation;

    public WayPoint(Vector3 position, Quaternion rotation)
    {
        this.position = position;
        this.rotation = rotation;
    }
}
