/*
 * Result of a CollisionManager ray cast: distance, world point, facing normal and collider.
 */
using UnityEngine;

public struct CustomRaycastHit
{
    public float distance;
    public Vector3 point;
    public Vector3 normal;
    public Component collider;
}
