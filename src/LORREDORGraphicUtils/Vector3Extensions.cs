/*
 * Divides one vector by another, component by component.
 */
using UnityEngine;

namespace LORREDORGraphicUtils
{
    public static class Vector3Extensions
    {
        /// <summary>
        /// Component-wise division.
        /// </summary>
        public static Vector3 Divide(this Vector3 dividend, Vector3 divisor)
        {
            // A zero divisor component yields infinity or NaN in that component rather than an
            // exception.
            return new Vector3(dividend.x / divisor.x, dividend.y / divisor.y, dividend.z / divisor.z);
        }
    }
}
