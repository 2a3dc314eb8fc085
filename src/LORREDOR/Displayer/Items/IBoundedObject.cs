/*
 * Bounds contract giving world and local center, extents, and an anchor readable in world or local
 * space and set through SetAnchor.
 */
using UnityEngine;

namespace LORREDOR.Displayer.Items
{
    public interface IBoundedObject
    {
        Vector3 GetCenter();

        Vector3 GetLocalCenter();

        Vector3 GetExtents();

        Vector3 GetAnchor();

        void SetAnchor(Vector3 position);

        Vector3 GetLocalAnchor();
    }
}
