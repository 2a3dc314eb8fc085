/*
 * Geometry and length formatting helpers: simple segment and frustum types, the closest point on a
 * segment, ray and triangle intersection, and metric and imperial length strings. Every formatter
 * uses the invariant culture, so the decimal sign does not follow the user's locale.
 */
using System.Globalization;
using UnityEngine;

namespace LORREDOR.Utils
{
    public static class MathUtils
    {
        public static float dotEpsilon = 1e-4f;

        /// <summary>
        /// Millimeters is the only format, and FormatLengthMetric uses it for any value.
        /// </summary>
        public enum MetricLengthFormat
        {
            Millimeters
        }

        public struct Triangle3InterInfo
        {
            public float distance;
            public Vector3 point;
            public Vector3 normal;
        }

        /// <summary>
        /// The direction is normalized once at construction; a zero-length segment gets a zero
        /// direction.
        /// </summary>
        public class Segment3
        {
            public Vector3 P0 { get; private set; }
            public Vector3 P1 { get; private set; }
            public Vector3 direction;

            public Segment3(Vector3 p0, Vector3 p1)
            {
                P0 = p0;
                P1 = p1;
                direction = (p1 - p0).normalized;
            }
        }

        /// <summary>
        /// Plain immutable data: a camera position, its three axes, half the near-plane size and
        /// the two clip distances.
        /// </summary>
        public class Frustum3
        {
            public readonly Vector3 position;
            public readonly Vector3 forward;
            public readonly Vector3 right;
            public readonly Vector3 up;
            public readonly Vector2 halfNearSize;
            public readonly float near;
            public readonly float far;

            public Frustum3(Vector3 position, Vector3 forward, Vector3 right, Vector3 up, Vector2 halfNearSize, float near, float far)
            {
                this.position = position;
                this.forward = forward;
                this.right = right;
                this.up = up;
                this.halfNearSize = halfNearSize;
                this.near = near;
                this.far = far;
            }
        }

        /// <summary>
        /// Projects the point onto the segment's line and clamps the parameter to the segment. For
        /// the segment (0,0,0) to (2,0,0) and the point (3,1,0): the dot product is 6 and the
        /// squared length 4, so t = 1.5, clamped to 1, giving (2,0,0).
        /// </summary>
        public static void GetPoint3ClosestPointOnSegment3(Vector3 point, Segment3 segment, out Vector3 closestPoint)
        {
            Vector3 segmentVector = segment.P1 - segment.P0;
            float sqrLength = segmentVector.sqrMagnitude;
            // A degenerate segment would divide by zero, so its first point is returned.
            if (sqrLength < Mathf.Epsilon)
            {
                closestPoint = segment.P0;
                return;
            }

            float t = Mathf.Clamp01(Vector3.Dot(point - segment.P0, segmentVector) / sqrLength);
            closestPoint = segment.P0 + t * segmentVector;
        }

        /// <summary>
        /// Intersection of a ray with a triangle (Moller-Trumbore), distance in ray direction units.
        /// </summary>
        public static bool RayTriangleIntersection(Vector3 origin, Vector3 direction, Vector3 v0, Vector3 v1, Vector3 v2, bool cullBackFaces, out float distance)
        {
            distance = 0f;
            Vector3 edge1 = v1 - v0;
            Vector3 edge2 = v2 - v0;
            Vector3 p = Vector3.Cross(direction, edge2);
            float det = Vector3.Dot(edge1, p);
            // With culling, a determinant at or below the threshold (a triangle seen from behind,
            // or edge-on) is rejected; without culling, only a near-zero one is, that is, a ray
            // parallel to the plane.
            if (cullBackFaces ? det < 1e-12f : Mathf.Abs(det) < 1e-12f)
            {
                return false;
            }

            float invDet = 1f / det;
            Vector3 s = origin - v0;
            float u = Vector3.Dot(s, p) * invDet;
            // u and v are barycentric coordinates; the point is inside only when both are
            // non-negative and their sum stays at most 1.
            if (u < 0f || u > 1f)
            {
                return false;
            }

            Vector3 q = Vector3.Cross(s, edge1);
            float v = Vector3.Dot(direction, q) * invDet;
            if (v < 0f || u + v > 1f)
            {
                return false;
            }

            // The distance is in multiples of the direction's length; a negative value means the
            // triangle lies behind the origin and counts as no hit.
            distance = Vector3.Dot(edge2, q) * invDet;
            return distance >= 0f;
        }

        public static string FormatLengthMetric(float lengthInMeters, MetricLengthFormat format)
        {
            switch (format)
            {
                default:
                    // Rounds to whole millimeters: 0.25 m gives "250 mm".
                    return Mathf.RoundToInt(lengthInMeters * 1000f).ToString(CultureInfo.InvariantCulture) + " mm";
            }
        }

        public static string FormatLengthImperial(float lengthInMeters)
        {
            // There are 0.0254 m in an inch. For 1 m: 39.37 inches, 3 feet, 3.37 inches left,
            // shown as "3' 3.4\"".
            float totalInches = lengthInMeters / 0.0254f;
            int feet = Mathf.FloorToInt(totalInches / 12f);
            float inches = totalInches - feet * 12f;
            string inchesText = inches.ToString("0.#", CultureInfo.InvariantCulture);
            // Rounding to one decimal can reach a whole foot: 0.3038 m is 11.96 inches, shown as
            // "12", which becomes "1' 0\"".
            if (inchesText == "12")
            {
                feet++;
                inchesText = "0";
            }
            // Lengths under a foot show only inches.
            return feet > 0 ? feet + "' " + inchesText + "\"" : inchesText + "\"";
        }
    }
}
