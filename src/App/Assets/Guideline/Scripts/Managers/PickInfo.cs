using UnityEngine;

/// <summary>
/// What lies under a pick ray: the pickable or snap collider hit, the hit point and normal.
/// </summary>
public class PickInfo
{
    public Component collider;
    public Pickable pickable;
    public SnapCollider snapCollider;
    public Vector3 pickPoint;
    public Vector3 pickNormal;

    /// <summary>
    /// Copies every field. A null source resets instead, so a missed pick can be passed straight
    /// in.
    /// </summary>
    public void Set(PickInfo pickInfo)
    {
        if (pickInfo == null)
        {
            Reset();
            return;
        }
        collider = pickInfo.collider;
        pickable = pickInfo.pickable;
        snapCollider = pickInfo.snapCollider;
        pickPoint = pickInfo.pickPoint;
        pickNormal = pickInfo.pickNormal;
    }

    public void Reset()
    {
        collider = null;
        pickable = null;
        snapCollider = null;
        pickPoint = Vector3.zero;
        // The normal resets to up rather than zero, so it stays a unit direction.
        pickNormal = Vector3.up;
    }
}
