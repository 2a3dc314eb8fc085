/*
 * Converts half extents given along a transform's local axes into the half extents of the world
 * axis-aligned box that encloses them.
 */
using UnityEngine;

namespace LORREDOR.Utils
{
    public static class VectorExtensions
    {
        /// <summary>
        /// Half extents given in the transform's local frame, expressed as world axis-aligned half extents.
        /// </summary>
        public static void TransformExtents(this Vector3 localExtents, Transform transform, out Vector3 worldExtents)
        {
            Vector3 x = transform.TransformVector(new Vector3(localExtents.x, 0f, 0f));
            Vector3 y = transform.TransformVector(new Vector3(0f, localExtents.y, 0f));
            Vector3 z = transform.TransformVector(new Vector3(0f, 0f, localExtents.z));
            // Each world half extent sums the absolute projections of the three transformed local
            // axes. With local extents (1,2,0) rotated 45 degrees about z, x maps to (0.71,0.71,0)
            // and y to (-1.41,1.41,0), giving (2.12,2.12,0).
            worldExtents = new Vector3(
                Mathf.Abs(x.x) + Mathf.Abs(y.x) + Mathf.Abs(z.x),
                Mathf.Abs(x.y) + Mathf.Abs(y.y) + Mathf.Abs(z.y),
                Mathf.Abs(x.z) + Mathf.Abs(y.z) + Mathf.Abs(z.z));
        }
    }
}
